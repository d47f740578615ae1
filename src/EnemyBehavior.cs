/*
 * Drives one enemy: each frame it turns toward its castle target, then either fights the soldier
 * it has locked onto or scans attackRange for one and keeps walking to the castle. Castle hits
 * come from trigger contact with a "Hrad"-tagged collider and only while no soldier is locked.
 * Soldier and castle attacks share one cooldown timestamp, so one kind of attack delays the other.
 * Death arrives through the HealthSystem's OnDeath event, which plays a sound and the Die
 * animation and credits sacrificeValue to the SacrificeManager.
 */
using UnityEngine;

public class EnemyBehavior : MonoBehaviour
{
    public Transform target;
    public float speed;
    public float minimumDistance;
    public float attackRange;
    
    [Header("Sacrifice Reward")]
    public int sacrificeValue = 1;
    
    [Header("Damage Settings")]
    public float damageToSoldier = 10f;
    public int damageToCastle = 5;
    public float attackCooldown = 1f;
    /// <summary>
    /// Time.time at which the next soldier or castle hit may land; it starts at 0, so the first hit
    /// is immediate.
    /// </summary>
    private float _nextAttackTime;

    public LayerMask soldierLayer;
    /// <summary>
    /// While set, the enemy stops moving and OnTriggerStay2D skips castle attacks.
    /// </summary>
    private Transform currentSoldierTarget;
    private HealthSystem health;
    private bool isDead = false;

    [Header("Animation Settings")]
    public Animator animator;
    /// <summary>
    /// Read only by the selected gizmo; it is set when an attack fires the animator and cleared by
    /// OnAttackAnimationEnd or when the soldier target is dropped.
    /// </summary>
    private bool isAttacking = false;

    void Start()
    {
        health = GetComponent<HealthSystem>();
        
        if (animator == null)
        {
            animator = GetComponent<Animator>();
        }
        
        // Without a HealthSystem, HandleDeath is never subscribed, so the enemy gets no death
        // animation and gives no reward.
        if (health != null)
        {
            health.OnDeath += HandleDeath;
        }
        else
        {
            Debug.LogWarning("Enemy " + gameObject.name + " has no HealthSystem component!");
        }
    }

    void Update()
    {
        if (target == null || isDead) return;

        // Facing follows the castle target, even while fighting a soldier.
        UpdateFacingDirection();

        if (currentSoldierTarget != null)
        {
            HandleSoldierCombat();
        }
        else
        {
            // A soldier found here still lets this frame's move run; movement stops from the next
            // frame.
            FindSoldierTarget();
            MoveTowardsCastle();
        }
    }

    void MoveTowardsCastle()
    {
        // Movement stops within minimumDistance. Each frame moves at most speed * deltaTime, e.g.
        // speed 2 at 0.02 s per frame gives 0.04 units.
        if (Vector2.Distance(transform.position, target.position) > minimumDistance)
        {
            transform.position = Vector2.MoveTowards(transform.position, target.position, speed * Time.deltaTime);
        }
    }

    void UpdateFacingDirection()
    {
        if (target != null)
        {
            Vector2 movementDirection = target.position - transform.position;
            // Only the sign of x matters; an x of exactly 0 keeps the current flip.
            if (movementDirection.x > 0)
                transform.localScale = new Vector3(Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
            else if (movementDirection.x < 0)
                transform.localScale = new Vector3(-Mathf.Abs(transform.localScale.x), transform.localScale.y, transform.localScale.z);
        }
    }

    // ==================== AI Targeting ====================
    void FindSoldierTarget()
    {
        Collider2D[] soldiers = Physics2D.OverlapCircleAll(transform.position, attackRange, soldierLayer);
        if (soldiers.Length > 0)
        {
            // Takes the first overlap result, not the nearest soldier, once its centre is in range
            // as HandleSoldierCombat requires.
            if (Vector2.Distance(transform.position, soldiers[0].transform.position) <= attackRange)
            {
                currentSoldierTarget = soldiers[0].transform;
            }
        }
    }

    /// <summary>
    /// The target is dropped when it leaves attackRange, lacks a HealthSystem or has no health
    /// left; the next Update then rescans and resumes walking.
    /// </summary>
    void HandleSoldierCombat()
    {
        if (currentSoldierTarget == null)
        {
            isAttacking = false;
            return;
        }

        // Check if soldier is still in range
        if (Vector2.Distance(transform.position, currentSoldierTarget.position) > attackRange)
        {
            currentSoldierTarget = null;
            isAttacking = false;
            return;
        }

        HealthSystem soldierHealth = currentSoldierTarget.GetComponent<HealthSystem>();
        if (soldierHealth == null || soldierHealth.currentHealth <= 0)
        {
            currentSoldierTarget = null;
            isAttacking = false;
            return;
        }
        
        // Example: with attackCooldown 1, a hit at time 3.2 blocks further soldier or castle hits
        // until 4.2.
        if (Time.time >= _nextAttackTime)
        {
            // Trigger attack animation
            if (animator != null)
            {
                animator.SetTrigger("Attack");
                isAttacking = true;
            }
            
            soldierHealth.TakeDamage(damageToSoldier);
            Debug.Log($"{name} attacks soldier {currentSoldierTarget.name} for {damageToSoldier} damage!");
            _nextAttackTime = Time.time + attackCooldown;
        }
    }

    // Castle attack (only when no soldiers around)
    void OnTriggerStay2D(Collider2D collision)
    {
        if (currentSoldierTarget != null || isDead) return;

        if (!collision.CompareTag("Hrad")) return;

        if (Time.time >= _nextAttackTime)
        {
            // Trigger attack animation
            if (animator != null)
            {
                animator.SetTrigger("Attack");
                isAttacking = true;
            }
            
            HradBehaviors castle = collision.GetComponent<HradBehaviors>();
            if (castle != null)
            {
                castle.TakeDamage(damageToCastle);
                Debug.Log($"{gameObject.name} attacked castle for {damageToCastle} damage!");
            }
            // The cooldown is spent even when the tagged collider has no HradBehaviors.
            _nextAttackTime = Time.time + attackCooldown;
        }
    }

    void HandleDeath()
    {
        if (isDead) return;
        
        SimpleSoundManager.Instance?.PlaySound(SoundEvent.EnemyDie);
        
        // Trigger death animation
        if (animator != null)
        {
            animator.SetTrigger("Die");
            isDead = true;
        }
        
        // The reward is credited before removal; destroying after 5 seconds leaves time for the
        // Die animation.
        AddSacrificeValue();
        Destroy(gameObject, 5f);
    }

    void AddSacrificeValue()
    {
        if (SacrificeManager.Instance != null)
        {
            SacrificeManager.Instance.AddSacrificeValue(sacrificeValue);
        }
        else
        {
            Debug.LogWarning("SacrificeManager.Instance is null! Can't add sacrifice points.");
        }
    }

    /// <summary>
    /// Clears the attacking flag, which this component reads only for the gizmo fill.
    /// </summary>
    public void OnAttackAnimationEnd()
    {
        isAttacking = false;
    }

    /// <summary>
    /// Outlines attackRange, the radius used both for scanning and for dropping soldier targets,
    /// and fills it while isAttacking.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, attackRange);
        
        if (isAttacking)
        {
            Gizmos.color = new Color(1, 0, 0, 0.3f);
            Gizmos.DrawSphere(transform.position, attackRange);
        }
    }
}
