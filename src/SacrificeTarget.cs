using UnityEngine;

public class SacrificeTarget : MonoBehaviour
{
    [Header("Sacrifice Value")]
    public int sacrificeValue = 1;
    
    [Header("Visual Feedback")]
    public float shakeAmount = 0.1f;       // Maximum shake distance
    public float shakeIncreaseRate = 2f;   // How quickly shake increases
    public float sacrificeTime = 2f;       // Time to complete sacrifice (set to 2 seconds)
    
    [Header("Mouse Over Settings")]
    public GameObject objectToActivateOnMouseOver;
    public bool activateOnMouseOver = true;
    public float activationDelay = 0.0f;   // No delay by default
    
    // Original state
    private bool isBeingSacrificed = false;
    private float sacrificeProgress = 0f;
    private float currentShakeAmount = 0f;
    private Vector3 initialWorldPosition;
    
    // Track mouse state
    private bool mouseIsOver = false;
    
    // Sacrifice state
    private AudioSource sacraficingAudioSource;
    
    void Start()
    {
        // Ensure the object to activate starts as disabled
        if (objectToActivateOnMouseOver != null)
        {
            objectToActivateOnMouseOver.SetActive(false);
        }
    }
    
    void OnMouseEnter()
    {
        // Don't show highlight if any card is being dragged or if a unit is selected
        if (IsAnyCardBeingDragged() || IsUnitSelected())
        {
            Debug.Log("Mouse enter ignored - card is being dragged or unit is selected");
            return;
        }

        if (!activateOnMouseOver || objectToActivateOnMouseOver == null)
        {
            return;
        }
        
        mouseIsOver = true;
        
        // Either activate immediately or after a delay
        if (activationDelay > 0)
        {
            StartCoroutine(ActivateAfterDelay());
        }
        else
        {
            objectToActivateOnMouseOver.SetActive(true);
        }
    }
    
    void OnMouseExit()
    {
        if (!activateOnMouseOver || objectToActivateOnMouseOver == null)
        {
            return;
        }
        
        mouseIsOver = false;
        objectToActivateOnMouseOver.SetActive(false);
        // This stops a pending ActivateAfterDelay so the highlight cannot turn on after the mouse
        // has left.
        StopAllCoroutines();
    }
    
    System.Collections.IEnumerator ActivateAfterDelay()
    {
        yield return new WaitForSeconds(activationDelay);
        // The state is checked again after the wait, since the mouse may have left or a drag or
        // selection may have begun.
        if (mouseIsOver && objectToActivateOnMouseOver != null && !IsAnyCardBeingDragged() && !IsUnitSelected())
        {
            objectToActivateOnMouseOver.SetActive(true);
        }
    }
    
    void OnMouseOver()
    {
        // If a card or unit starts being dragged while mouse is over this object, deactivate highlight
        if (IsAnyCardBeingDragged() || IsUnitSelected())
        {
            if (objectToActivateOnMouseOver != null && objectToActivateOnMouseOver.activeSelf)
            {
                objectToActivateOnMouseOver.SetActive(false);
            }
            return; // Don't allow sacrificing while dragging
        }

        // While mouse is over this object, listen for right-click to sacrifice
        if (Input.GetMouseButton(1) && !isBeingSacrificed)
        {
            StartSacrifice();
        }
        else if (!Input.GetMouseButton(1) && isBeingSacrificed)
        {
            CancelSacrifice();
        }
    }
    
    // Check if any card is currently being dragged
    private bool IsAnyCardBeingDragged()
    {
        // Scans every CardDragAndDrop in the scene each call, and this is called every frame while
        // hovered.
        CardDragAndDrop[] allCards = FindObjectsOfType<CardDragAndDrop>();
        foreach (CardDragAndDrop card in allCards)
        {
            if (card != null)
            {
                // Check if the card is in dragging state
                if (card.IsDragging || IsCardDragging(card))
                {
                    return true;
                }
            }
        }
        return false;
    }
    
    // Check if any unit is currently selected
    private bool IsUnitSelected()
    {
        return UnitController.CurrentlySelectedUnit != null;
    }
    
    // Check individual card dragging state
    private bool IsCardDragging(CardDragAndDrop card)
    {
        return card.IsDragging;
    }
    
    void Update()
    {
        // Additional check in Update to ensure highlight is hidden when cards are being dragged
        if (mouseIsOver && objectToActivateOnMouseOver != null && objectToActivateOnMouseOver.activeSelf)
        {
            if (IsAnyCardBeingDragged() || IsUnitSelected())
            {
                objectToActivateOnMouseOver.SetActive(false);
            }
        }

        // OnMouseOver stops once the cursor has left, so a release anywhere is caught here.
        if (isBeingSacrificed && !Input.GetMouseButton(1))
        {
            CancelSacrifice();
        }

        if (isBeingSacrificed)
        {
            // Update sacrifice progress
            sacrificeProgress += Time.deltaTime / sacrificeTime;
            
            // Apply shaking effect
            currentShakeAmount = Mathf.Lerp(0f, shakeAmount, sacrificeProgress * shakeIncreaseRate);
            
            // Apply shake to world position
            Vector3 shakeOffset = new Vector3(
                Random.Range(-currentShakeAmount, currentShakeAmount),
                Random.Range(-currentShakeAmount, currentShakeAmount),
                0
            );
            
            // Each frame the offset is drawn fresh around the position stored at start, so the
            // shake does not drift.
            transform.position = initialWorldPosition + shakeOffset;
            
            // Check if sacrifice is complete
            if (sacrificeProgress >= 1.0f)
            {
                CompleteSacrifice();
            }
        }
    }
    
    void StartSacrifice()
    {
        // Store original position
        initialWorldPosition = transform.position;
        
        isBeingSacrificed = true;
        sacrificeProgress = 0f;
        sacraficingAudioSource = SimpleSoundManager.Instance?.PlaySound(SoundEvent.Sacraficing);
        
        // Optional: Also deactivate on mouse over sacrifice start
        if (objectToActivateOnMouseOver != null)
        {
            objectToActivateOnMouseOver.SetActive(false);
        }
    }
    
    void CancelSacrifice()
    {
        isBeingSacrificed = false;
        SimpleSoundManager.Instance?.StopSound(sacraficingAudioSource);
        
        // Reset position
        TileHealth tileHealth = GetComponent<TileHealth>();
        if(tileHealth != null)
        {
            HealthTileManager tileManager = FindObjectOfType<HealthTileManager>();
            if (tileManager != null)
            {
                // Recalculate tile positions, closing gaps
                tileManager.RecalculatePositionsWithGapClosing();
            }
            tileHealth.RefreshVisual();
        }
        else
        {
            transform.position = initialWorldPosition;
        }
    }
    
    // Public method to ensure the object remains visible
    public void SetMouseOverObjectActive(bool active)
    {
        if (objectToActivateOnMouseOver != null)
        {
            objectToActivateOnMouseOver.SetActive(active);
        }
    }
    
    void CompleteSacrifice()
    {
        SimpleSoundManager.Instance?.StopSound(sacraficingAudioSource);
        // Check if this is a card with a CardDragAndDrop component
        CardDragAndDrop cardComponent = GetComponent<CardDragAndDrop>();
        
        // A card is handed to SacrificeManager.SacrificeCard and is neither destroyed nor given
        // sacrificeValue here; its sacrifice ends, so a later draw does not sacrifice it again.
        if (cardComponent != null)
        {
            isBeingSacrificed = false;
            // This is a card, tell the sacrifice manager about it
            Debug.Log("Attempting to sacrifice card through SacrificeManager");
            
            if (SacrificeManager.Instance != null)
            {
                SacrificeManager.Instance.SacrificeCard(cardComponent);
            }
        }
        else
        {
            // This is a regular object to be sacrificed
            
            // Clean up UnitController before destruction
            UnitController unitController = GetComponent<UnitController>();
            if (unitController != null)
            {
                // Cleanup and the tile manager notification run before Destroy, while this object
                // still exists.
                unitController.CleanupBeforeDestruction();
            }
            
            // Handle tile destruction in health system
            if (GetComponent<TileHealth>() != null)
            {
                HealthTileManager healthManager = FindObjectOfType<HealthTileManager>();
                if (healthManager != null)
                {
                    healthManager.OnTileDestroyed(gameObject);
                }
            }
            
            if (SacrificeManager.Instance != null)
            {
                SacrificeManager.Instance.AddSacrificeValue(sacrificeValue);
            }
            Debug.Log("DESTROYED");
            SimpleSoundManager.Instance?.PlaySound(SoundEvent.Sacraficed);
            // Also deactivate the child object when destroying the parent
            if (objectToActivateOnMouseOver != null)
            {
                objectToActivateOnMouseOver.SetActive(false);
            }
            
            SimpleSoundManager.Instance?.PlaySound(SoundEvent.UnitDie);
            Destroy(gameObject);
        }
        
    }
    
    // Helper method to find which child object to use for mouse-over activation
    [ContextMenu("Find Child Activation Object")]
    public void FindChildActivationObject()
    {
        // Look for a child object with specific naming convention
        foreach (Transform child in transform)
        {
            // The first child matching any of these names wins; only if none match is the first
            // child used.
            if (child.name.Contains("Highlight") || 
                child.name.Contains("Outline") || 
                child.name.Contains("Activate"))
            {
                objectToActivateOnMouseOver = child.gameObject;
                Debug.Log("Found activation object: " + child.name);
                return;
            }
        }
        
        // If no specific child found, use the first child
        if (transform.childCount > 0)
        {
            objectToActivateOnMouseOver = transform.GetChild(0).gameObject;
            Debug.Log("Using first child as activation object: " + objectToActivateOnMouseOver.name);
        }
        else
        {
            Debug.LogWarning("No child objects found for activation");
        }
    }
}
