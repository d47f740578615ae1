/*
 * Sizes the healthBar RectTransform to Health divided by MaxHealth times Width, at fixed Height;
 * SetMaxHealth must precede SetHealth, since MaxHealth starts at zero.
 */
using UnityEngine;
using UnityEngine.UI;

public class HealthBarUI : MonoBehaviour
{
    public float Health = 0;
    public float MaxHealth = 0;
    public float Width = 0;
    public float Height = 0;

//Maximum Health
    public void SetMaxHealth(float maxHealth)
    {
        MaxHealth = maxHealth;
    }

    public void SetHealth(float health)
    {
        Health = health;
        this.healthBar.sizeDelta = new Vector2((Health / MaxHealth) * Width, Height);
    }

    [SerializeField] private RectTransform healthBar;
}
