/*
 * Destroys its own GameObject when HradBehaviors raises the static OnHradDestroyed event,
 * unsubscribing again when destroyed.
 */
using UnityEngine;

public class DestroyOnHradDeath : MonoBehaviour
{
    private void Start()
    {
        HradBehaviors.OnHradDestroyed += HandleHradDestroyed;
    }

    private void OnDestroy()
    {
        HradBehaviors.OnHradDestroyed -= HandleHradDestroyed;
    }

    private void HandleHradDestroyed()
    {
        Destroy(gameObject);
    }
}
