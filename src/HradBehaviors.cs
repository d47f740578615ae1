using UnityEngine;
using UnityEngine.SceneManagement;
using System;

/// <summary>
/// Castle facade: health lives in tileManager, this only relays damage and handles loss.
/// </summary>
public class HradBehaviors : MonoBehaviour
{
    /*Parent of Hrad GameObject*/
    public HealthTileManager tileManager;

    /*Shows how much health the Hrad has*/
    [SerializeField] private float healthDisplay;

    private bool isDestroyed = false;

    // Public property to access health from tile manager
    public float Health
    {
        get
        {
            // With no tile manager, health reads as 0.
            return tileManager != null ? tileManager.CurrentHealth : 0;
        }
    }

    // Event for UI or other scripts to subscribe to
    public static event Action OnHradDestroyed;
    
    public void Start()
    {
        UpdateHealthDisplay();
    }

    // Method to take damage
    public void TakeDamage(int dmg)
    {
        // Callers must assign tileManager; TakeDamage uses it without a null check.
        tileManager.ApplyDamageToTiles(dmg);
        UpdateHealthDisplay();

        // Check if Hrad is destroyed
        if (tileManager.CurrentHealth <= 0)
        {
            DestroyHrad();
        }
    }
    
    // Updates the health display
    public void UpdateHealthDisplay()
    {
        healthDisplay = Health;
    }
    
    // Destroy Castle
    public void DestroyHrad()
    {
        // Runs once, though several hits may find no health left in the same frame.
        if (isDestroyed) return;
        isDestroyed = true;

        Debug.Log($"Hrad destroyed! Health was: {Health}");

        // Fire event to notify other scripts (like UI)
        OnHradDestroyed?.Invoke();

        Destroy(this.gameObject);
        
        //enables scene reloading when hrad is destroyed
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }
    
    private void OnDestroy()
    {
        Debug.Log("HradBehaviors destroyed!");
    }
    
    private void Update()
    {
        // Keep health display updated
        UpdateHealthDisplay();
    }
}
