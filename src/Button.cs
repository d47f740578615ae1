/*
 * Raises the onClick event whenever the mouse is pressed on this object's collider.
 */
using UnityEngine;
using UnityEngine.Events;

public class Button : MonoBehaviour
{
    public UnityEvent onClick;
    
    private void OnMouseDown()
    {
        onClick.Invoke();
    }
}
