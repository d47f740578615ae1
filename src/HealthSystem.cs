using UnityEngine;

public class HealthSystem : MonoBehaviour
{
    [Header("Health Settings")]
    public float maxHealth;
    public float currentHealth;
    
    [Header("Visual Feedback")]
    public Color damageFlashColor = Color.red;
    public float flashDuration = 0.1f;
    public int numberOfFlashes = 2;
    
    private SpriteRenderer spriteRenderer;
    private Color originalColor;
    private bool isFlashing = false;

    /// <summary>
    /// Public field, so any caller can replace or invoke it, not only subscribe.
    /// </summary>
    public System.Action OnDeath;

    private void Awake()
    {
        // Starts full each Awake; maxHealth should be set before this, and must be nonzero for
        // GetHealthPercent.
        currentHealth = maxHealth;
        
        // Try to get SpriteRenderer from this object or children
        spriteRenderer = GetComponent<SpriteRenderer>();
        if (spriteRenderer == null)
        {
            spriteRenderer = GetComponentInChildren<SpriteRenderer>();
        }
        
        // Store the original color
        if (spriteRenderer != null)
        {
            originalColor = spriteRenderer.color;
        }
    }

    public void TakeDamage(float amount)
    {
        // No lower clamp; health can go negative, and each hit at or below zero runs death again.
        currentHealth -= amount;
        Debug.Log($"{name} took {amount} damage. Remaining: {currentHealth}");
        
        // Play damage sound
        SimpleSoundManager.Instance?.PlaySound(SoundEvent.TakeDamage);
        
        // Flash red when hit
        if (spriteRenderer != null && !isFlashing)
        {
            StartCoroutine(FlashCoroutine());
        }

        if (currentHealth <= 0)
        {
            Debug.Log(name + " has died!");
            // Subscribers run before destruction, while the object and its components are still
            // live.
            OnDeath?.Invoke();
            
            // Play death sound based on unit type
            if (GetComponent<UnitController>() != null)
            {
                SimpleSoundManager.Instance?.PlaySound(SoundEvent.UnitDie);
            }
            else if (GetComponent<EnemyBehavior>() != null)
            {
                SimpleSoundManager.Instance?.PlaySound(SoundEvent.EnemyDie);
            }
            
            // Immediate destruction overrides any longer delayed Destroy set by a subscriber.
            Destroy(gameObject);
        }
    }
    
    private System.Collections.IEnumerator FlashCoroutine()
    {
        isFlashing = true;
        
        for (int i = 0; i < numberOfFlashes; i++)
        {
            // Flash red
            spriteRenderer.color = damageFlashColor;
            yield return new WaitForSeconds(flashDuration);
            
            // Return to original
            spriteRenderer.color = originalColor;
            
            if (i < numberOfFlashes - 1)
            {
                yield return new WaitForSeconds(flashDuration);
            }
        }
        
        // Ensure we're back to original color
        spriteRenderer.color = originalColor;
        isFlashing = false;
    }
    
    /// <summary>
    /// Get health as a percentage (0.0 to 1.0)
    /// </summary>
    public float GetHealthPercent()
    {
        return currentHealth / maxHealth;
    }
    
    /// <summary>
    /// Reset color to original (useful for UI units that might stay red)
    /// </summary>
    public void ResetColor()
    {
        if (spriteRenderer != null)
        {
            spriteRenderer.color = originalColor;
            isFlashing = false;
        }
    }
    
    private void OnDestroy()
    {
        // Stop any running coroutines
        StopAllCoroutines();
    }
}
