/*
 * Holds one tile's health: damage is subtracted, any overflow past zero is returned so the caller
 * can pass it on, and the tile is destroyed at zero. The sprite flashes on hits and otherwise
 * fades from its original colour toward white as health falls. Current health is copied into a
 * SacrificeTarget's value.
 */
using UnityEngine;

public class TileHealth : MonoBehaviour
{
    public int maxHealthPerTile = 2;   // 2 per tile? adjust as you want
    public int currentHealth = 2;      // do NOT overwrite this in Start
    private SpriteRenderer sr;
    private SacrificeTarget sacrificeTarget;
    
    [Header("Visual Feedback")]
    public Color damageFlashColor = Color.red;
    public float flashDuration = 0.1f;
    public int numberOfFlashes = 2;
    
    private Color originalColor;
    private bool isFlashing = false;

    private void Awake()
    {
        sr = GetComponent<SpriteRenderer>();
        sacrificeTarget = GetComponent<SacrificeTarget>();

        if (sr != null)
        {
            originalColor = sr.color;
        }

        // IMPORTANT: only initialize if nothing set it
        if (currentHealth <= 0)
        {
            currentHealth = maxHealthPerTile;
        }

        UpdateSacrificeValue();
    }

    private void Start()
    {
        UpdateVisual();
    }

    /// <summary>
    /// Apply damage to this tile and return remaining damage.
    /// </summary>
    public int ApplyDamage(int dmg)
    {
        SimpleSoundManager.Instance?.PlaySound(SoundEvent.HealthTileDamaged);

        // Flashes only for positive damage and not while a flash is already running; the sound
        // plays on every call.
        if (sr != null && !isFlashing && dmg > 0)
        {
            StartCoroutine(FlashCoroutine());
        }
        
        currentHealth -= dmg;

        if (currentHealth <= 0)
        {
            // Overflow example: health 2 and dmg 5 give -3, so 3 is returned; an exact kill
            // returns 0.
            int remaining = Mathf.Abs(currentHealth);
            currentHealth = 0;
            
            SimpleSoundManager.Instance?.PlaySound(SoundEvent.HealthTileDestroyed);
            
            // The short delay keeps the tile alive briefly, reporting 0 health.
            Destroy(gameObject, 0.05f);
            return remaining;
        }

        UpdateSacrificeValue();
        UpdateVisual();
        return 0;
    }
    
    private System.Collections.IEnumerator FlashCoroutine()
    {
        isFlashing = true;
        
        for (int i = 0; i < numberOfFlashes; i++)
        {
            sr.color = damageFlashColor;
            yield return new WaitForSeconds(flashDuration);
            sr.color = originalColor;
            
            if (i < numberOfFlashes - 1)
            {
                yield return new WaitForSeconds(flashDuration);
            }
        }
        
        sr.color = originalColor;
        isFlashing = false;
        
        UpdateVisual();
    }

    private void UpdateVisual()
    {
        if (sr == null) return;
        // Skipped during a flash so the flash colour stays; the coroutine calls this when it ends.
        if (isFlashing) return;

        // The cast avoids integer division: 1 of 2 gives 0.5, a colour halfway between white and
        // the original.
        float healthPercent = (float)currentHealth / maxHealthPerTile;
        Color newColor = Color.Lerp(Color.white, originalColor, healthPercent);
        sr.color = newColor;
    }

    public void UpdateSacrificeValue()
    {
        if (sacrificeTarget != null)
        {
            sacrificeTarget.sacrificeValue = currentHealth;
        }
    }

    private void Update()
    {
        // Copied every frame so changes to currentHealth made elsewhere reach the SacrificeTarget.
        UpdateSacrificeValue();
    }

    public void RefreshVisual()
    {
        UpdateVisual();
    }
    
    public void ResetColor()
    {
        if (sr != null)
        {
            sr.color = originalColor;
            isFlashing = false;
            UpdateVisual();
        }
    }
    
    private void OnDestroy()
    {
        StopAllCoroutines();
    }
}
