using System.Collections;
using UnityEngine;

public class RewardObject : MonoBehaviour
{
    [Header("Cost Settings")]
    public int minimumCost = 2;
    public RewardCategory rewardCategory;
    
    [Header("Animation Settings")]
    public float buzzShakeAmount = 0.1f;
    public float pulseScaleAmount = 0.05f;
    public float buzzDuration = 0.3f;
    public float pulseDuration = 0.5f;
    public float hoverScaleAmount = 0.1f;
    public float hoverRotationAmount = 5f;
    public float hoverAnimationSpeed = 8f;
    public float hoverReturnDuration = 0.2f;
    
    [Header("Click Settings")]
    public float clickCooldown = 0.3f;
    public bool useOutline = true;
    private LayerMask ignorelayer;
    
    [Header("Hover Animation Settings")]
    public GameObject objectToIgnoreClicks;
    public enum HoverAnimationType { None, Type1, Type2 }
    public HoverAnimationType hoverAnimationType = HoverAnimationType.None;
    private float lastClickTime = 0f;
    
    [Header("Outline Settings")]
    public GameObject outlineObject;
    
    // Special settings for moving objects
    [Header("Special Settings")]
    public bool isMovingObject = false;
    public bool isHealthButton = false; // For health button
    
    // Components
    private SpriteRenderer sr;
    private SpriteRenderer outlineSr;
    private Color originalColor;
    private Color outlineOriginalColor;
    private Vector3 currentTargetPosition;
    private Vector3 originalScale;
    private Vector3 originalRotation;
    
    // State
    private bool canAfford = true;
    private bool isPulsing = false;
    private bool isBuzzing = false;
    private bool isHovering = false;
    private bool isHoverAnimating = false;
    
    // References
    private PathFollower pathFollower;
    private Collider2D objectCollider;
    private Camera mainCamera;
    
    // Start is called before the first frame update
    void Start()
    {
        // Get components
        sr = GetComponent<SpriteRenderer>();
        ignorelayer = LayerMask.GetMask("HradPerimetr");
        objectCollider = GetComponent<Collider2D>();
        mainCamera = Camera.main;
        
        // Store original color
        if (sr != null)
        {
            originalColor = sr.color;
        }
        
        // Store original position and scale
        currentTargetPosition = transform.localPosition;
        originalScale = transform.localScale;
        originalRotation = transform.localEulerAngles;
        
        // Make sure scale is set to normal if it's zero
        if (originalScale.x == 0 || originalScale.y == 0 || originalScale.z == 0)
        {
            originalScale = Vector3.one;
            transform.localScale = originalScale;
        }
        
        // Find or setup outline
        SetupOutline();
        
        // Check if this is a moving object
        if (isMovingObject)
        {
            pathFollower = GetComponent<PathFollower>();
            if (pathFollower == null)
            {
                Debug.LogWarning("RewardObject " + gameObject.name + " is marked as moving but has no PathFollower!");
            }
        }
        
        // Initial affordability check
        UpdateAffordability();
    }
    
    void SetupOutline()
    {
        // If no outline object assigned, try to find a child with outline in name
        if (outlineObject == null && useOutline)
        {
            foreach (Transform child in transform)
            {
                // Only the first child whose name holds Outline or outline is taken; the search
                // runs only when useOutline is set and nothing was assigned.
                if (child.name.Contains("Outline") || child.name.Contains("outline"))
                {
                    outlineObject = child.gameObject;
                    break;
                }
            }
        }
        
        // Initialize outline if found
        if (outlineObject != null)
        {
            outlineSr = outlineObject.GetComponent<SpriteRenderer>();
            if (outlineSr != null)
            {
                outlineOriginalColor = outlineSr.color;
                // The outline is shown only while hovering, from StartHoverAnimation until
                // ReturnToNormal ends.
                outlineSr.enabled = false; // Start with outline disabled
            }
        }
    }
    
    void Update()
    {
        // Check for mouse hover using collider
        bool mouseOverNow = IsMouseOverThisObject();
        
        // Handle hover state changes
        if (mouseOverNow && !isHovering && !isBuzzing && !isPulsing)
        {
            OnMouseEnterHandler();
        }
        else if (!mouseOverNow && isHovering)
        {
            OnMouseExitHandler();
        }
        
        // Check for clicks on this object using collider
        if (isMovingObject && mouseOverNow && Input.GetMouseButtonDown(0))
        {
            HandleClick();
        }
        
        // Check affordability
        bool currentlyCanAfford = CanAfford();
        // A pulse fires only on the change from unaffordable to affordable; canAfford is updated
        // every frame either way, so a change missed during a buzz or pulse is not replayed.
        if (canAfford != currentlyCanAfford)
        {
            // If we can now afford it but couldn't before, trigger pulse
            if (currentlyCanAfford && !isPulsing && !isBuzzing)
            {
                TriggerPulseEffect();
            }
        }
        
        canAfford = currentlyCanAfford;
        
        // Handle health button position updates
        if (isHealthButton)
        {
            UpdateHealthButtonPosition();
        }
    }
    
    bool IsMouseOverThisObject()
    {
        if (objectCollider == null || mainCamera == null)
        {
            return false;
        }
        
        // ScreenToWorldPoint keeps the camera's z, so only x and y are used; OverlapPoint on a 2D
        // collider ignores depth anyway.
        Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector2 mousePos2D = new Vector2(mousePosition.x, mousePosition.y);
        
        return objectCollider.OverlapPoint(mousePos2D);
    }
    
    void OnMouseEnterHandler()
    {
        isHovering = true;
        StartHoverAnimation();
    }
    
    void OnMouseExitHandler()
    {
        isHovering = false;
        StopHoverAnimation();
    }
    
    void OnMouseDown()
    {
        // Skip this for moving objects as they handle clicks in Update
        if (isMovingObject)
        {
            return;
        }
        
        HandleClick();
    }
    
    void HandleClick()
    {
        // Check cooldown
        if (Time.time - lastClickTime < clickCooldown)
        {
            Debug.Log("Click on " + gameObject.name + " ignored - cooldown active");
            return;
        }
        
        lastClickTime = Time.time;
        
        // Check if mouse is over the object we should ignore clicks for
        if (objectToIgnoreClicks != null && IsMouseOverObject(objectToIgnoreClicks))
        {
            Debug.Log("Click ignored - mouse over " + objectToIgnoreClicks.name);
            return;
        }
        
        // Check if SacrificeManager exists
        if (SacrificeManager.Instance == null)
        {
            Debug.LogError("SacrificeManager.Instance is null!");
            return;
        }
        
        // Stop hover animation if active
        if (isHoverAnimating)
        {
            StopHoverAnimation();
        }
        
        if (CanAfford())
        {
            // We have enough points, buy the reward
            Debug.Log($"Purchasing {rewardCategory} from {gameObject.name}");
            SimpleSoundManager.Instance?.PlaySound(SoundEvent.RewardGiven);
            
            SacrificeManager.Instance.AddReward(rewardCategory);
        }
        else
        {
            // Not enough points, trigger buzz effect
            Debug.Log("Not enough points for " + gameObject.name + ", buzzing");
            SimpleSoundManager.Instance?.PlaySound(SoundEvent.ReawardDenied);
            TriggerBuzzEffect();
        }
    }
    
    bool IsMouseOverObject(GameObject targetObject)
    {
        if (mainCamera == null || targetObject == null)
        {
            return false;
        }
        
        Vector3 mousePosition = mainCamera.ScreenToWorldPoint(Input.mousePosition);
        Vector2 mousePos2D = new Vector2(mousePosition.x, mousePosition.y);
        
        Collider2D targetCollider = targetObject.GetComponent<Collider2D>();
        if (targetCollider == null)
        {
            return false;
        }
        
        return targetCollider.OverlapPoint(mousePos2D);
    }
    
    void StartHoverAnimation()
    {
        if (isHoverAnimating || hoverAnimationType == HoverAnimationType.None)
            return;
            
        isHoverAnimating = true;
        // This also cancels a running ReturnToNormal, a shake or a pulse, leaving isBuzzing or
        // isPulsing true; hover only starts when both are false, but ShakeAnimation calls
        // StopHoverAnimation, which starts another coroutine rather than this one.
        StopAllCoroutines(); // Stop any existing animation
        
        // Enable outline if using outline
        if (useOutline && outlineObject != null && outlineSr != null)
        {
            outlineSr.enabled = true;
        }
        
        // Start animation based on type
        if (hoverAnimationType == HoverAnimationType.Type1)
        {
            // Type 1: Outline + slight scale only
            transform.localScale = originalScale * (1 + hoverScaleAmount);
        }
        else if (hoverAnimationType == HoverAnimationType.Type2)
        {
            // Type 2: Full animation (scale + rotation) + outline
            transform.localScale = originalScale * (1 + hoverScaleAmount);
            transform.localEulerAngles = originalRotation + new Vector3(0, 0, hoverRotationAmount);
        }
    }
    
    void StopHoverAnimation()
    {
        if (!isHoverAnimating)
            return;
            
        isHoverAnimating = false;
        // The outline is turned off only when ReturnToNormal finishes, so it stays visible for
        // hoverReturnDuration after the mouse leaves.
        StartCoroutine(ReturnToNormal());
    }
    
    IEnumerator ReturnToNormal()
    {
        Vector3 startScale = transform.localScale;
        Vector3 startRotation = transform.localEulerAngles;
        float timer = 0;
        
        // If hoverReturnDuration is zero or negative the loop is skipped and the values are set
        // straight to the originals below.
        while (timer < hoverReturnDuration)
        {
            timer += Time.deltaTime;
            float t = timer / hoverReturnDuration;
            
            // Animate scale back to normal
            transform.localScale = Vector3.Lerp(startScale, originalScale, t);
            
            // Animate rotation back to normal (only for type 2)
            if (hoverAnimationType == HoverAnimationType.Type2)
            {
                transform.localEulerAngles = Vector3.Lerp(startRotation, originalRotation, t);
            }
            
            yield return null;
        }
        
        // Ensure values are exactly at original
        transform.localScale = originalScale;
        transform.localEulerAngles = originalRotation;
        
        // Disable outline if using outline
        if (useOutline && outlineObject != null && outlineSr != null)
        {
            outlineSr.enabled = false;
        }
    }
    
    bool CanAfford()
    {
        if (SacrificeManager.Instance == null)
        {
            return false;
        }
        return SacrificeManager.Instance.GetCurrentValue() >= minimumCost;
    }
    
    void TriggerBuzzEffect()
    {
        if (isBuzzing || isPulsing)
            return;
            
        // For health buttons, update position before buzzing
        if (isHealthButton)
        {
            UpdateHealthButtonPosition();
        }
        
        StartCoroutine(ShakeAnimation());
    }
    
    public void TriggerPulseEffect()
    {
        if (isPulsing || isBuzzing)
            return;
            
        StartCoroutine(PulseAnimation());
    }
    
    IEnumerator ShakeAnimation()
    {
        isBuzzing = true;
        
        // Stop hover animation during buzz
        if (isHoverAnimating)
        {
            StopHoverAnimation();
        }
        
        float timer = 0;
        Vector3 startPosition = transform.localPosition;
        bool wasMoving = false;
        
        // For moving objects, pause movement during buzz
        if (isMovingObject && pathFollower != null)
        {
            // The path follower is paused only if it was enabled, and re-enabled afterwards only
            // in that case, so a follower disabled elsewhere stays off.
            wasMoving = pathFollower.enabled;
            pathFollower.enabled = false;
        }
        
        // Fast shake animation
        while (timer < buzzDuration)
        {
            timer += Time.deltaTime;
            
            // Shake with decreasing intensity
            float currentShake = Mathf.Sin(timer * 30f) * buzzShakeAmount * (1f - timer / buzzDuration);
            transform.localPosition = startPosition + new Vector3(currentShake, 0, 0);
            
            yield return null;
        }
        
        // Ensure we return to the target position
        transform.localPosition = currentTargetPosition;
        
        // Resume path following if needed
        if (isMovingObject && pathFollower != null && wasMoving)
        {
            pathFollower.enabled = true;
        }
        
        isBuzzing = false;
    }
    
    IEnumerator PulseAnimation()
    {
        isPulsing = true;
        
        float timer = 0;
        while (timer < pulseDuration)
        {
            timer += Time.deltaTime;
            
            // Simple scale pulse (one full cycle)
            float scaleOffset = Mathf.Sin(timer * Mathf.PI * 2f / pulseDuration) * pulseScaleAmount;
            
            // Ensure scale never goes below a minimum value
            float minScale = 0.1f; // Minimum scale multiplier
            // Clamp keeps the multiplier at 0.1 or more, so a pulseScaleAmount above 0.9 cannot
            // shrink the object to zero or flip it.
            float scaleMultiplier = Mathf.Max(minScale, 1f + scaleOffset);
            
            transform.localScale = originalScale * scaleMultiplier;
            
            yield return null;
        }
        
        // Return to original scale
        transform.localScale = originalScale;
        
        isPulsing = false;
    }
    
    void UpdateAffordability()
    {
        canAfford = CanAfford();
    }
    
    void UpdateHealthButtonPosition()
    {
        // Find the health tile manager
        HealthTileManager healthManager = FindObjectOfType<HealthTileManager>();
        // The target position is updated only when the manager reports this object as its current
        // special object; it takes the present local position as the new rest point.
        if (healthManager != null && healthManager.HasSpecialObject() && 
            healthManager.GetCurrentSpecialObject() == gameObject)
        {
            // Take the current local position as our target position
            currentTargetPosition = transform.localPosition;
        }
    }
    
    // Public method to update button position (called by HealthTileManager)
    public void UpdateButtonPosition(Vector3 newPosition)
    {
        currentTargetPosition = newPosition;
        
        // Update actual position if not currently buzzing
        if (!isBuzzing)
        {
            transform.localPosition = currentTargetPosition;
        }
    }
    
    // Public method to update the target position
    public void UpdateTargetPosition(Vector3 newPosition)
    {
        UpdateButtonPosition(newPosition);
    }
    
    // Reset button to a clean state (for debugging)
    [ContextMenu("Reset Button")]
    public void ResetButton()
    {
        StopAllCoroutines();
        isBuzzing = false;
        isPulsing = false;
        isHovering = false;
        isHoverAnimating = false;
        
        transform.localScale = originalScale;
        transform.localEulerAngles = originalRotation;
        transform.localPosition = currentTargetPosition;
        
        if (sr != null)
        {
            sr.color = originalColor;
        }
        
        // Disable outline if using outline
        if (useOutline && outlineObject != null && outlineSr != null)
        {
            outlineSr.enabled = false;
        }
        
        // Re-enable path following if needed
        if (isMovingObject && pathFollower != null)
        {
            // This re-enables the path follower even if it was disabled before the reset.
            pathFollower.enabled = true;
        }
    }
}
