/*
 * Lets a player drag a card with the mouse and drop it on a target. OnMouseDown records the grab
 * offset, but only when a camera exists, the card is interactable and SetDeckbuilder has supplied
 * a deckbuilder. OnMouseDrag moves the card and fades it while it is over a valid target.
 * OnMouseUp takes the first qualifying collider under the cursor and either sacrifices the card or
 * sends that target AssignAction and asks the deckbuilder to discard the card. SetInteractable
 * switches the collider and any CardHoverEffect together, so a non-interactable card receives no
 * mouse events.
 */
using UnityEngine;

[RequireComponent(typeof(Collider2D))]
public class CardDragAndDrop : MonoBehaviour
{
    [Header("Card Settings")]
    public CardActionType cardActionType;

    [Header("Options")]
    public string allowedTargetTag = "Selectable";
    /// <summary>
    /// When set, a drop with no target returns the card to its parent's origin.
    /// </summary>
    public bool snapBackIfNoTarget = true;
    /// <summary>
    /// Alpha applied while the card is over a valid target; the color channels are kept.
    /// </summary>
    public float hoverAlpha = 0.5f;
    
    // Whether this card can currently be interacted with (set false during initial deal)
    private bool isInteractable = true;

    private Camera cam;
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private bool isDragging = false;
    private Vector3 offset;
    private Vector3 startPosition;
    private GameObject lastHoveredObject = null;
    private Collider2D cardCollider;
    private Transform cardSlot;
    private DeckbuilderSystem deckbuilder;
    /// <summary>
    /// Mirrors isDragging for other components; CardHoverEffect reads it every frame and stops its
    /// position animation while it is true.
    /// </summary>
    public bool IsDragging = false; // Public flag to check if the card is being dragged

    void Awake()
    {
        cam = Camera.main;
        spriteRenderer = GetComponent<SpriteRenderer>();
        cardCollider = GetComponent<Collider2D>();
        
        if (spriteRenderer != null)
        {
            // Captured once, so ResetTransparency restores this color and overwrites any tint
            // applied later.
            originalColor = spriteRenderer.color;
        }
        
        if (cardCollider != null)
        {
            cardCollider.enabled = true; // Start enabled, will be controlled by SetInteractable
        }
    }

    void OnMouseDown()
    {
        // No drag can start until SetDeckbuilder has been called.
        if (cam == null || !isInteractable || deckbuilder == null) return;

        isDragging = true;
        IsDragging = true; // Update the public flag
        Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        // ScreenToWorldPoint returns a z taken from the camera, so copying the card's own z keeps
        // the offset, and therefore the card, on the card's plane.
        mousePos.z = transform.position.z;
        // Keeping the grab offset stops the card from jumping to the cursor: a card at (2,1)
        // grabbed at (1.5,0.5) gets offset (0.5,0.5), so moving the cursor to (3,3) places it at
        // (3.5,3.5).
        offset = transform.position - mousePos;
    }

    void OnMouseDrag()
    {
        if (!isDragging || cam == null || !isInteractable) return;

        Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        mousePos.z = transform.position.z;
        transform.position = mousePos + offset;

        DetectHoveredObject();
    }

    void OnMouseUp()
    {
        if (!isDragging || !isInteractable) return;

        isDragging = false;
        IsDragging = false; // Update the public flag

        Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        // Every collider at the cursor point is returned, including the card's own, which the loop
        // skips.
        Collider2D[] hits = Physics2D.OverlapPointAll(new Vector2(mousePos.x, mousePos.y));
        GameObject target = null;
        
        // Hits are taken in array order, and the first that is either sacrifice-tagged or a valid
        // target wins, so a sacrifice target listed after a valid target is never reached.
        foreach (var hit in hits)
        {
            if (hit.gameObject != gameObject)
            {
                // First check if it's a sacrifice target
                if (hit.CompareTag("SacrificeTarget"))
                {
                    HandleSacrifice(hit.gameObject);
                    // Returning here skips the AssignAction message and the discard below, leaving
                    // all handling to HandleSacrifice.
                    return;
                }
                
                // Then check other valid targets
                if (string.IsNullOrEmpty(allowedTargetTag) || hit.CompareTag(allowedTargetTag))
                {
                    // An empty allowedTargetTag accepts any collider other than the card itself.
                    target = hit.gameObject;
                    break;
                }
            }
        }

        if (target != null)
        {
            Debug.Log($"[Card] Dropped on: {target.name}");
            // The null-conditional call skips the sound when no SimpleSoundManager instance
            // exists.
            SimpleSoundManager.Instance?.PlaySound(SoundEvent.CardDropped);
            // DontRequireReceiver lets a target without an AssignAction method take the drop
            // silently; the card is still discarded.
            target.SendMessage("AssignAction", cardActionType, SendMessageOptions.DontRequireReceiver);
            
            if(deckbuilder != null)
            {
                deckbuilder.DiscardCard(this);
            }
        }
        else if (snapBackIfNoTarget)
        {
            // Resets the card to the origin of its current parent.
            transform.localPosition = Vector3.zero;
        }
    }

    void DetectHoveredObject()
    {
        // Only detect hover if the card is interactable
        if (!isInteractable) return;

        Vector3 mousePos = cam.ScreenToWorldPoint(Input.mousePosition);
        Collider2D[] hits = Physics2D.OverlapPointAll(new Vector2(mousePos.x, mousePos.y));

        GameObject hoveredObject = null;
        foreach (var hit in hits)
        {
            if (hit.gameObject != gameObject)
            {
                // Check if it's a valid target
                if (string.IsNullOrEmpty(allowedTargetTag) || hit.CompareTag(allowedTargetTag))
                {
                    hoveredObject = hit.gameObject;
                    break;
                }
            }
        }

        // With no valid target under the cursor, the color set in Awake is restored.
        if (hoveredObject != null)
        {
            SetTransparency(hoverAlpha);
        }
        else
        {
            ResetTransparency();
        }

        lastHoveredObject = hoveredObject;
    }

    void SetTransparency(float alpha)
    {
        if (spriteRenderer != null)
        {
            // Builds a new Color from the current channels with only the alpha replaced.
            spriteRenderer.color = new Color(
                spriteRenderer.color.r,
                spriteRenderer.color.g,
                spriteRenderer.color.b,
                alpha
            );
        }
    }

    public void ResetTransparency()
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
        }
    }

    // Methods to control interactability during initial deal
    public bool IsInteractable()
    {
        return isInteractable;
    }

    public void SetInteractable(bool interactable)
    {
        isInteractable = interactable;
        if (cardCollider != null)
        {
            // With the collider disabled, Unity sends no mouse events to this card, so neither a
            // drag nor a hover can begin.
            cardCollider.enabled = interactable;
        }
        
        // If we're disabling interactions, reset any hover effects
        if (!interactable)
        {
            ResetTransparency();
        }
        
        // Update hover effect script if it exists
        CardHoverEffect hoverEffect = GetComponent<CardHoverEffect>();
        if (hoverEffect != null)
        {
            // Disabling the component stops its Update, so the hover lift and outline stay as they
            // were.
            hoverEffect.enabled = interactable;
        }
    }

    public void SetCardSlot(Transform slot)
    {
        cardSlot = slot;
    }

    public void SetDeckbuilder(DeckbuilderSystem deckbuilder)
    {
        this.deckbuilder = deckbuilder;
    }

    public void SetAnimationComplete()
    {
        // Re-enables the collider, the hover effect and dragging through SetInteractable.
        SetInteractable(true);
    }
    
    // Handles dropping the card on a sacrifice target
    private void HandleSacrifice(GameObject sacrificeTarget)
    {
        // First, notify the sacrifice manager
        SacrificeManager sacManager = SacrificeManager.Instance;
        // Without a SacrificeManager, the card is discarded normally if a deckbuilder is set;
        // otherwise it is left where it is.
        if (sacManager == null)
        {
            Debug.LogError("No SacrificeManager found in scene!");
            // Fall back to normal discard
            if(deckbuilder != null)
            {
                deckbuilder.DiscardCard(this);
            }
            return;
        }
        
        Debug.Log($"Attempting to sacrifice card: {gameObject.name}");
        
        // Process the sacrifice
        int actionPoints = sacManager.SacrificeCard(this);
        
        // Only a positive point count counts as success; zero or a negative value leads to a
        // normal discard.
        if (actionPoints > 0)
        {
            Debug.Log($"Successfully sacrificed {gameObject.name} for {actionPoints} points");
        }
        else
        {
            Debug.LogWarning($"Failed to sacrifice {gameObject.name}, falling back to normal discard");
            // If sacrifice failed, just discard normally
            if(deckbuilder != null)
            {
                deckbuilder.DiscardCard(this);
            }
        }
    }
}
