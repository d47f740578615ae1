using UnityEngine;

/// <summary>
/// Lifts the card, raises its draw order and shows an outline while hovered; dragging freezes the
/// sorting state.
/// </summary>
public class CardHoverEffect : MonoBehaviour
{
    [Header("Hover Settings")]
    public float hoverHeight = 0.3f;
    public float hoverSpeed = 10f;
    public int hoverSortingBoost = 100;

    [Header("Outline")]
    public Transform outlineObject;

    private SpriteRenderer sr;
    private SpriteRenderer outlineSR;
    private CardDragAndDrop drag;
    private Vector3 baseLocalPos;
    private bool isHovered = false;
    private bool isDragging = false;
    private int baseSortingOrder;

    void Awake()
    {
        drag = GetComponent<CardDragAndDrop>();
        
        // ✅ Hitta korrekt SpriteRenderer
        sr = GetComponent<SpriteRenderer>();
        if (sr == null)
        {
            // Falls back to a child renderer when the card art sits below the root object.
            sr = GetComponentInChildren<SpriteRenderer>();
        }
        
        if (sr != null)
        {
            baseSortingOrder = sr.sortingOrder;
        }

        // ✅ Hitta outline SpriteRenderer - samma logik som huvudkortet
        if (outlineObject != null)
        {
            outlineSR = outlineObject.GetComponent<SpriteRenderer>();
            if (outlineSR == null)
            {
                outlineSR = outlineObject.GetComponentInChildren<SpriteRenderer>();
            }
        }
    }

    void Start()
    {
        // Read in Start so a card already placed in its slot uses that spot as its rest position.
        baseLocalPos = transform.localPosition;

        // ✅ Se till att outline är avstängd i start
        if (outlineObject != null)
        {
            outlineObject.gameObject.SetActive(false);
        }
    }

    void Update()
    {
        // Without a renderer nothing is animated, including the position lerp.
        if (sr == null) return;
        
        // ✅ Uppdatera drag-status och hover-effekt
        bool wasDragging = isDragging;
        isDragging = drag != null && drag.IsDragging;
        // Where a drag ends, snapped back or not, becomes the card's rest position.
        if (wasDragging && !isDragging)
        {
            baseLocalPos = transform.localPosition;
        }
        HandleHoverEffect();
    }

    void HandleHoverEffect()
    {
        Vector3 targetPos = baseLocalPos;

        if (isHovered && !isDragging)
        {
            // ✅ Höj kortet
            targetPos += Vector3.up * hoverHeight;
            
            // ✅ Slå på outline med hover-effekt VID HOVER
            if (outlineObject != null)
            {
                outlineObject.gameObject.SetActive(true);
            }
            
            // ✅ Hög sortering för hover
            sr.sortingOrder = baseSortingOrder + hoverSortingBoost;
            
            // ✅ Outline ska alltid vara precis bakom huvudkortet
            if (outlineSR != null)
            {
                // One below the card keeps the outline directly behind it at any sorting level.
                outlineSR.sortingOrder = sr.sortingOrder - 1;
            }
        }
        else if (!isDragging)
        {
            // ✅ Återställ till normal state
            sr.sortingOrder = baseSortingOrder;
            
            // ✅ Outline bakom kortet
            if (outlineSR != null)
            {
                outlineSR.sortingOrder = baseSortingOrder - 1;
            }
            
            // ✅ Stäng outline när ingen hover och ej dragging
            if (outlineObject != null)
            {
                outlineObject.gameObject.SetActive(false);
            }
        }

        // ✅ Animera position; a dragged card follows the mouse alone
        if (!isDragging)
        {
            transform.localPosition = Vector3.Lerp(transform.localPosition, targetPos, Time.deltaTime * hoverSpeed);
        }
    }

    // ✅ Metod för att avaktivera outline av hover-effekt
    public void DeactivateOutlineViaHoverEffect(Transform card)
    {
        // Acts on the given card's component, not necessarily this one.
        CardHoverEffect hoverEffect = card.GetComponent<CardHoverEffect>();
        if (hoverEffect != null && hoverEffect.outlineObject != null)
        {
            hoverEffect.outlineObject.gameObject.SetActive(false);
        }
    }

    void OnMouseEnter()
    {
        if (!isDragging && drag != null && drag.IsInteractable())
        {
            isHovered = true;
        }
        
        // The hover sound plays even for cards that cannot be hovered.
        SimpleSoundManager.Instance.PlaySound(SoundEvent.Cardhover);
    }

    void OnMouseExit()
    {
        isHovered = false;
    }
}
