/*
 * Fires the onCastleTrigger UnityEvent when a 2D collider carrying HradBehaviors enters this
 * object's trigger.
 */
using UnityEngine;
using UnityEngine.Events;

public class CastleTrigger : MonoBehaviour
{
    public UnityEvent onCastleTrigger;

    private void OnTriggerEnter2D(Collider2D collision)
    {
        if (collision.GetComponent<HradBehaviors>() != null)
            onCastleTrigger.Invoke();
    }
}
