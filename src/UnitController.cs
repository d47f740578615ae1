/*
 * Moves and fights with one 2D physics unit that the player directs through card actions.
 * AssignAction selects the unit, and the next left click in the world becomes a move or
 * attack-move target, after which the unit deselects itself. Movement follows waypoints from the
 * assigned PerimeterAvoider and steps the Rigidbody2D once per physics tick, while FixedUpdate
 * scans for obstacles and interrupts the current order with a short push-back. An attack-move ends
 * in a looping routine that damages every HealthSystem on the enemy layer within range of the
 * attack source, then waits out the cooldown. One static slot holds the selected unit, and while
 * it is set the colliders of cards, other units and sacrifice targets are switched off. Update and
 * the coroutines share the flags isMoving, isAttacking and isHandlingObstacle, which stop loops
 * and drive the Animator.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(Rigidbody2D))]
[RequireComponent(typeof(Collider2D))]
public class UnitController : MonoBehaviour
{
    [Header("Unit Settings")]
    public float moveSpeed = 5f;
    /// <summary>
    /// Radius of the enemy overlap circle, centred on the attack source point rather than on the
    /// unit's pivot.
    /// </summary>
    public float attackRange = 2f;
    public float attackDamage = 10f;
    /// <summary>
    /// Seconds between damage passes; all enemies hit in one pass share a single cooldown.
    /// </summary>
    public float attackCooldown = 1f;
    /// <summary>
    /// Seconds the target marker stays after arrival before it is removed.
    /// </summary>
    public float pointIndicatorDuration = 2f;
    
    [Header("Attack Settings")]
    public Transform attackSourcePoint; // Ссылка на конкретный объект, который будет служить источником атаки
    public Vector3 attackSourceOffset = new Vector3(0, 0.5f, 0); // Смещение по умолчанию (если точка не назначена)
    
    [Header("Obstacle Detection")]
    public float obstacleCheckRadius = 0.5f;

    /// <summary>
    /// Looping move sound returned by the sound manager; it is null when the manager is absent, and
    /// it is reassigned on every order.
    /// </summary>
    private AudioSource movementAudioSource;
    private AudioSource attackAudioSource;
    
    [Header("Layers")]
    public LayerMask enemyLayer;
    public LayerMask obstacleLayer;

    [Header("Visuals")]
    public GameObject selectionIndicator;
    public GameObject movePointPrefab;

    private Rigidbody2D rb;
    private Collider2D unitCollider;
    private Animator animator;
    /// <summary>
    /// True between AssignAction and the next world click or Escape; Update reads mouse and key
    /// input only while it is set.
    /// </summary>
    private bool isSelected = false;
    private bool isMoving = false;
    private bool isAttacking = false;
    /// <summary>
    /// The chosen card action; deselection resets it to None, so it only steers the click that
    /// follows an AssignAction.
    /// </summary>
    private CardActionType currentAction = CardActionType.None;
    private Coroutine currentMovementCoroutine;
    private Coroutine currentAttackCoroutine;
    /// <summary>
    /// Game time before which no damage is dealt. It survives across attack routines, so a routine
    /// restarted within the cooldown only polls in 0.1-second steps until that time passes.
    /// </summary>
    private float nextAttackTime;
    private GameObject currentPointIndicator;
    /// <summary>
    /// Clicked destination, used for the fallback animation direction and the Gizmos line; obstacle
    /// contact resets it to the unit's own position.
    /// </summary>
    private Vector3 currentTargetPosition;
    private Vector3 effectiveAttackSourcePosition; // Эффективная позиция атаки
    
    // Event for unit tracking
    public static System.Action<UnitController> OnUnitSelected;
    public static System.Action<UnitController> OnUnitDeselected;
    /// <summary>
    /// Shared by all units. SelectUnit deselects the previous holder first, so at most one unit is
    /// selected at a time.
    /// </summary>
    public static UnitController CurrentlySelectedUnit { get; private set; }

    [Header("Obstacle Avoidance")]
    public PerimeterAvoider specialObstacleToAvoid;
    /// <summary>
    /// Stays set for 0.2 seconds after an obstacle hit; the movement, attack and obstacle-check
    /// loops all test it and stop while it is set.
    /// </summary>
    private bool isHandlingObstacle = false;

    void Awake()
    {
        rb = GetComponent<Rigidbody2D>();
        unitCollider = GetComponent<Collider2D>();
        // No Animator is required; UpdateAnimation returns early when none is attached.
        animator = GetComponent<Animator>();

        if (rb != null)
        {
            // Zero gravity keeps the body from drifting downward, and frozen rotation keeps pushes
            // from spinning the unit.
            rb.gravityScale = 0f;
            rb.constraints = RigidbodyConstraints2D.FreezeRotation;
        }

        if (unitCollider != null)
        {
            // Forces a solid collider so the unit collides physically instead of only reporting
            // overlaps.
            unitCollider.isTrigger = false;
        }

        if (selectionIndicator != null)
        {
            selectionIndicator.SetActive(false);
        }
        
        // Инициализируем позицию атаки
        UpdateAttackSourcePosition();
    }

    void Update()
    {
        // Input is read only while the unit is selected, and the click is handled before the
        // attack point is refreshed below.
        if (isSelected && Input.GetMouseButtonDown(0))
        {
            HandleTargetClick();
        }

        // Escape cancels the selection without issuing an order; any running move or attack keeps
        // going.
        if (isSelected && Input.GetKeyDown(KeyCode.Escape))
        {
            DeselectUnit();
        }

        // Всегда обновляем позицию и направление атаки для Gizmos
        UpdateAttackSourcePosition();

        UpdateAnimation();
    }

    private void UpdateAnimation()
    {
        if (animator == null)
        {
            return;
        }

        // 1. Логика Движения (Blend Tree)
        // Если идет перемещение
        if (isMoving && !isHandlingObstacle)
        {
            // Stays zero if neither source gives a direction. A target exactly at the world origin
            // counts as no target here.
            Vector2 direction = Vector2.zero;

            // Приоритет 1: Используем физическую скорость (самое надежное)
            if (rb != null && rb.linearVelocity.magnitude > 0.1f)
            {
                direction = rb.linearVelocity.normalized;
            }
            // Приоритет 2: Используем цель (если physics не успела набрать скорость, например на старте)
            else if (currentTargetPosition != Vector3.zero)
            {
                direction = (currentTargetPosition - transform.position).normalized;
            }

            // The X, Y, Speed and IsAttacking parameters must exist on the Animator controller for
            // these calls to take effect.
            animator.SetFloat("X", direction.x);
            animator.SetFloat("Y", direction.y);
            
            // Speed > 0 означает движение
            animator.SetFloat("Speed", 1f);
        }
        else
        {
            // Если не движемся -> Speed = 0.
            animator.SetFloat("Speed", 0f);
        }

        // 2. Логика Атаки
        animator.SetBool("IsAttacking", isAttacking);
    }

    /// <summary>
    /// Scanning runs in the same physics step the waypoint routine moves in. It is skipped while
    /// attacking, so an attacking unit ignores nearby obstacles, and during the recovery window, so
    /// one hit is not handled twice.
    /// </summary>
    void FixedUpdate()
    {
        // Проверяем препятствия при движении
        if (isMoving && !isAttacking && !isHandlingObstacle)
        {
            CheckForObstacles();
        }
    }

    void CheckForObstacles()
    {
        // Returns every collider on the obstacle layer that overlaps the circle; the unit's own
        // collider is filtered out below in case it sits on that layer.
        Collider2D[] hitColliders = Physics2D.OverlapCircleAll(
            (Vector2)transform.position,
            obstacleCheckRadius,
            obstacleLayer
        );

        List<Collider2D> validObstacles = new List<Collider2D>();

        foreach (Collider2D col in hitColliders)
        {
            if (col.gameObject != gameObject && col.transform != transform)
            {
                validObstacles.Add(col);
            }
        }

        // Only the first remaining collider is handled, and the order of the OverlapCircleAll
        // results decides which one that is.
        if (validObstacles.Count > 0 && !isHandlingObstacle)
        {
            Debug.Log($"[Unit] Obstacle detected: {validObstacles[0].gameObject.name}");
            HandleObstacleCollision(validObstacles[0].gameObject);
        }
    }

    void HandleObstacleCollision(GameObject obstacle)
    {
        Debug.Log("[Unit] === START OBSTACLE HANDLING ===");

        // Set first, so the waypoint loops and FixedUpdate see the interruption on their next
        // check.
        isHandlingObstacle = true;

        Debug.Log($"[Unit] Handling obstacle collision with: {obstacle.name}");

        // Stopping the outer path coroutine does not reach a waypoint coroutine it started, so
        // that inner loop ends through the flags cleared below.
        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
            currentMovementCoroutine = null;
        }

        if (currentAttackCoroutine != null)
        {
            StopCoroutine(currentAttackCoroutine);
            currentAttackCoroutine = null;
        }

        if (movementAudioSource != null)
        {
            SimpleSoundManager.Instance?.StopSound(movementAudioSource);
            movementAudioSource = null;
        }

        // ВАЖНО: Сначала сбрасываем targetPosition на текущую позицию юнита.
        // Это предотвращает расчёт направления к старой цели при коллизии.
        currentTargetPosition = transform.position;

        Debug.Log($"[Unit] Target position reset to current position: {currentTargetPosition}");

        DestroyPointIndicator();

        isMoving = false;
        isAttacking = false;

        // Обнуляем скорость Rigidbody2D
        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }

        // Применяем отталкивающую силу
        Vector2 directionAwayFromObstacle = (transform.position - obstacle.transform.position).normalized;
        if (rb != null)
        {
            rb.AddForce(directionAwayFromObstacle * 3f, ForceMode2D.Impulse);
        }

        Debug.Log("[Unit] === END OBSTACLE HANDLING ===");

        StartCoroutine(ResetObstacleHandling());
    }

    IEnumerator ResetObstacleHandling()
    {
        // During these 0.2 seconds FixedUpdate skips scanning, so the push can move the unit clear
        // before the next check.
        yield return new WaitForSeconds(0.2f);
        isHandlingObstacle = false;
        Debug.Log("[Unit] Obstacle handling reset");
    }

    /// <summary>
    /// Обновляет позицию и направление точки атаки для правильного расчета расстояния и области атаки
    /// </summary>
    void UpdateAttackSourcePosition()
    {
        // Если задана точка атаки, используем её позицию
        if (attackSourcePoint != null)
        {
            // Uses the point's world position, so any movement of its parents is already included.
            effectiveAttackSourcePosition = attackSourcePoint.position;
        }
        else
        {
            // Если точка атаки не назначена, используем смещение от позиции юнита
            effectiveAttackSourcePosition = transform.position + attackSourceOffset;
        }
    }

    /// <summary>
    /// Entry point for a card. It cancels whatever this unit was doing, stops its velocity and
    /// selects it, leaving currentAction to decide how the next world click is used.
    /// </summary>
    public void AssignAction(CardActionType actionType)
    {
        Debug.Log($"[Unit] {gameObject.name} assigned action: {actionType}");

        // Deselecting the previous unit first re-enables the colliders it switched off; SelectUnit
        // then disables them again for this unit.
        if (CurrentlySelectedUnit != null && CurrentlySelectedUnit != this)
        {
            CurrentlySelectedUnit.DeselectUnit();
        }

        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
            currentMovementCoroutine = null;
        }

        if (currentAttackCoroutine != null)
        {
            StopCoroutine(currentAttackCoroutine);
            currentAttackCoroutine = null;
        }

        isMoving = false;
        isAttacking = false;
        // Clearing the obstacle flag lets a new order start even inside the 0.2-second recovery
        // window; the pending reset coroutine later sets it to false again.
        isHandlingObstacle = false;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }

        currentAction = actionType;
        SelectUnit();
    }

    void HandleTargetClick()
    {
        // Clicks on UI elements are ignored, and the unit stays selected while it waits for a
        // world click.
        if (IsPointerOverUI())
        {
            Debug.Log("[Unit] Click blocked - pointer over UI");
            return;
        }

        // Camera.main must exist. The screen point is projected, and z is flattened to 0 so
        // targets lie in the 2D plane.
        Vector3 mouseWorldPos = Camera.main.ScreenToWorldPoint(Input.mousePosition);
        mouseWorldPos.z = 0f;

        Debug.Log($"[Unit] {gameObject.name} clicked at position: {mouseWorldPos} with action: {currentAction}");

        // The marker is placed before the order runs, so it appears even when no path source is
        // assigned.
        SpawnPointIndicator(mouseWorldPos);

        switch (currentAction)
        {
            case CardActionType.Move:
                MoveToPosition(mouseWorldPos);
                break;

            case CardActionType.Attack:
            case CardActionType.HradAttack:
                AttackMoveToPosition(mouseWorldPos);
                break;

            // None and any other action fall back to a plain move.
            default:
                MoveToPosition(mouseWorldPos);
                break;
        }

        // A selection ends after one world click; deselecting also resets currentAction to None.
        DeselectUnit();
    }

    bool IsPointerOverUI()
    {
        return EventSystem.current != null && EventSystem.current.IsPointerOverGameObject();
    }

    /// <summary>
    /// Keeps at most one marker per unit by destroying the previous one before creating another.
    /// </summary>
    void SpawnPointIndicator(Vector3 position)
    {
        if (currentPointIndicator != null)
        {
            Destroy(currentPointIndicator);
        }

        if (movePointPrefab != null)
        {
            currentPointIndicator = Instantiate(movePointPrefab, position, Quaternion.identity);
        }
    }

    /// <summary>
    /// Releasing the selection here also re-enables the colliders this unit turned off.
    /// </summary>
    void OnDestroy()
    {
        // When destroyed, notify if this was selected
        if (CurrentlySelectedUnit == this)
        {
            DeselectUnit();
        }
        SimpleSoundManager.Instance?.StopSound(movementAudioSource);
        SimpleSoundManager.Instance?.StopSound(attackAudioSource);
        CleanupBeforeDestruction();
    }

    /// <summary>
    /// Stops both coroutines and removes the marker, but leaves the flags and the coroutine fields
    /// as they are.
    /// </summary>
    public void CleanupBeforeDestruction()
    {
        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
        }

        if (currentAttackCoroutine != null)
        {
            StopCoroutine(currentAttackCoroutine);
        }

        DestroyPointIndicator();
    }

    void DestroyPointIndicator()
    {
        if (currentPointIndicator != null)
        {
            Destroy(currentPointIndicator);
            currentPointIndicator = null;
            Debug.Log("[Unit] Point indicator destroyed");
        }
    }

    /// <summary>
    /// Replaces any running attack loop, so each unit has only one ContinuousAttackRoutine dealing
    /// damage.
    /// </summary>
    void StartAttackingAtCurrentPosition()
    {
        isAttacking = true;

        if (currentAttackCoroutine != null)
        {
            StopCoroutine(currentAttackCoroutine);
        }

        currentAttackCoroutine = StartCoroutine(ContinuousAttackRoutine());
    }

    void SelectUnit()
    {
        if (CurrentlySelectedUnit != null && CurrentlySelectedUnit != this)
        {
            CurrentlySelectedUnit.DeselectUnit();
        }

        isSelected = true;
        CurrentlySelectedUnit = this;

        if (selectionIndicator != null)
        {
            selectionIndicator.SetActive(true);
        }

        Debug.Log($"[Unit] {gameObject.name} selected");

        // Switching off the other colliders keeps clicks from reaching cards, other units or
        // sacrifice targets while this unit waits for a target.
        DisableOtherInteractions();

        OnUnitSelected?.Invoke(this);
    }

    /// <summary>
    /// Can run on a unit that is not the current selection; it then leaves the static slot
    /// untouched but still re-enables every other collider and raises the event.
    /// </summary>
    public void DeselectUnit()
    {
        isSelected = false;
        if (CurrentlySelectedUnit == this)
        {
            CurrentlySelectedUnit = null;
        }
        currentAction = CardActionType.None;

        if (selectionIndicator != null)
        {
            selectionIndicator.SetActive(false);
        }

        Debug.Log($"[Unit] {gameObject.name} deselected");

        // Re-enable card interactions, other unit selections, and sacrifice interactions
        EnableOtherInteractions();

        // Notify about unit deselection
        OnUnitDeselected?.Invoke(this);
    }

    private void DisableOtherInteractions()
    {
        DisableCardInteractions(true);
        DisableOtherUnitSelections(true);
        DisableSacrificeInteractions(true);
    }

    private void EnableOtherInteractions()
    {
        DisableCardInteractions(false);
        DisableOtherUnitSelections(false);
        DisableSacrificeInteractions(false);
    }

    private void DisableCardInteractions(bool disable)
    {
        // Searches the scene for every CardDragAndDrop on each call and sets each one's collider
        // to the opposite of disable.
        CardDragAndDrop[] allCards = FindObjectsOfType<CardDragAndDrop>();
        foreach (CardDragAndDrop card in allCards)
        {
            if (card != null)
            {
                Collider2D cardCollider = card.GetComponent<Collider2D>();
                if (cardCollider != null)
                {
                    cardCollider.enabled = !disable;
                }
            }
        }
        Debug.Log($"[Unit] Card interactions {(disable ? "disabled" : "enabled")}");
    }

    private void DisableOtherUnitSelections(bool disable)
    {
        UnitController[] allUnits = FindObjectsOfType<UnitController>();
        foreach (UnitController unit in allUnits)
        {
            if (unit != null && unit != this)
            {
                // This local holds the other unit's collider and hides the field of the same name.
                Collider2D unitCollider = unit.GetComponent<Collider2D>();
                if (unitCollider != null)
                {
                    unitCollider.enabled = !disable;
                }
            }
        }
        Debug.Log($"[Unit] Other unit selections {(disable ? "disabled" : "enabled")}");
    }

    private void DisableSacrificeInteractions(bool disable)
    {
        SacrificeTarget[] sacrificeTargets = FindObjectsOfType<SacrificeTarget>();
        foreach (SacrificeTarget target in sacrificeTargets)
        {
            if (target != null)
            {
                UnitController targetUnit = target.GetComponent<UnitController>();
                // Only sacrifice targets that are units other than this one are changed; targets
                // without a UnitController keep their collider state.
                if (targetUnit != null && targetUnit != this)
                {
                    Collider2D sacrificeCollider = target.GetComponent<Collider2D>();
                    if (sacrificeCollider != null)
                    {
                        sacrificeCollider.enabled = !disable;
                    }
                }
            }
        }
        Debug.Log($"[Unit] Sacrifice interactions {(disable ? "disabled" : "enabled")}");
    }

    void MoveToPosition(Vector3 targetPosition)
    {
        Debug.Log($"[Unit] Starting move to: {targetPosition}");

        currentTargetPosition = targetPosition;

        // Play movement sound (loop)
        if (movementAudioSource != null && movementAudioSource.isPlaying)
        {
            SimpleSoundManager.Instance?.StopSound(movementAudioSource);
        }
        // A new looping move sound starts here. It is stopped on arrival at the final waypoint, on
        // obstacle contact, or below when no path source exists.
        movementAudioSource = SimpleSoundManager.Instance?.PlaySoundAtPosition(SoundEvent.UnitMove, transform.position);

        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
        }

        // The flags are cleared before the coroutine starts, so the new routine begins from a
        // known state and sets isMoving itself.
        isMoving = false;
        isAttacking = false;
        isHandlingObstacle = false;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }

        // Movement only starts when a special obstacle is assigned. Otherwise the unit stays where
        // it is, and the move sound is stopped again.
        if (specialObstacleToAvoid != null)
        {
            currentMovementCoroutine = StartCoroutine(MoveWithSpecialObstacleAvoidance(targetPosition));
        }
        else
        {
            Debug.Log("[Unit] No special path found");
            SimpleSoundManager.Instance?.StopSound(movementAudioSource);
            movementAudioSource = null;
        }
    }

    /// <summary>
    /// Same setup as MoveToPosition, but the path routine ends by attacking wherever the unit
    /// stops.
    /// </summary>
    void AttackMoveToPosition(Vector3 targetPosition)
    {
        Debug.Log($"[Unit] Starting attack move to: {targetPosition}");

        currentTargetPosition = targetPosition;

        // Play movement sound (loop)
        if (movementAudioSource != null && movementAudioSource.isPlaying)
        {
            SimpleSoundManager.Instance?.StopSound(movementAudioSource);
        }
        movementAudioSource = SimpleSoundManager.Instance?.PlaySoundAtPosition(SoundEvent.UnitMove, transform.position);

        if (currentMovementCoroutine != null)
        {
            StopCoroutine(currentMovementCoroutine);
        }

        isMoving = false;
        isAttacking = false;
        isHandlingObstacle = false;

        if (rb != null)
        {
            rb.linearVelocity = Vector2.zero;
        }

        if (specialObstacleToAvoid != null)
        {
            currentMovementCoroutine = StartCoroutine(AttackMoveWithSpecialObstacleAvoidance(targetPosition));
        }
        else
        {
            Debug.Log("[Unit] No special path found");
            SimpleSoundManager.Instance?.StopSound(movementAudioSource);
            movementAudioSource = null;
        }
    }

    IEnumerator DestroyPointIndicatorAfterDelay()
    {
        // Only the marker of this arrival is removed; a newer order's marker stays.
        GameObject indicator = currentPointIndicator;
        // If the marker was already removed and no new one exists, both references are null and
        // DestroyPointIndicator does nothing.
        yield return new WaitForSeconds(pointIndicatorDuration);
        if (currentPointIndicator == indicator)
        {
            DestroyPointIndicator();
        }
    }

    IEnumerator MoveWithSpecialObstacleAvoidance(Vector3 target)
    {
        isMoving = true;

        // GetPathToTarget takes Transforms, so the clicked point is wrapped in a temporary
        // GameObject.
        GameObject tempTarget = new GameObject("TempTarget");
        tempTarget.transform.position = target;

        try
        {
            List<Transform> path = specialObstacleToAvoid.GetPathToTarget(this.transform, tempTarget.transform);

            if (path != null && path.Count > 0)
            {
                Debug.Log($"[Unit] Using special obstacle path with {path.Count} waypoints");

                // Each waypoint is awaited to completion before the next starts, and the loop
                // stops as soon as an obstacle sets the flag or isMoving is cleared.
                for (int i = 0; i < path.Count && isMoving && !isHandlingObstacle; i++)
                {
                    if (path[i] != null)
                    {
                        // Only the last index gets the final flag, so the sound and marker
                        // clean-up happen once; if that entry is null it is skipped and no
                        // waypoint gets the flag.
                        bool isFinal = (i == path.Count - 1);
                        yield return StartCoroutine(MoveToWaypoint(path[i].position, isFinal));
                    }
                }
            }
            else
            {
                // With an empty or null path nothing moves, and the code below then resets
                // isMoving.
                Debug.Log("[Unit] No special path found, moving directly");
            }
        }
        finally
        {
            // The helper object is removed once path lookup and walking end, including when an
            // exception leaves the try block.
            Destroy(tempTarget);
        }

        // An obstacle takes priority in the report; otherwise an isMoving that is still true means
        // the walk finished normally.
        if (isHandlingObstacle)
        {
            Debug.Log("[Unit] Special path movement interrupted by obstacle");
            isMoving = false;
        }
        else if (isMoving)
        {
            isMoving = false;
            Debug.Log("[Unit] Completed special path movement");
        }
    }

    IEnumerator AttackMoveWithSpecialObstacleAvoidance(Vector3 target)
    {
        isMoving = true;

        GameObject tempTarget = new GameObject("TempTarget");
        tempTarget.transform.position = target;

        try
        {
            List<Transform> path = specialObstacleToAvoid.GetPathToTarget(this.transform, tempTarget.transform);

            if (path != null && path.Count > 0)
            {
                Debug.Log($"[Unit] Using special obstacle path with {path.Count} waypoints");

                for (int i = 0; i < path.Count && isMoving && !isHandlingObstacle; i++)
                {
                    if (path[i] != null)
                    {
                        // Every waypoint gets false, so MoveToWaypoint never does the arrival
                        // clean-up; this routine does it itself after the loop.
                        yield return StartCoroutine(MoveToWaypoint(path[i].position, false));
                    }
                }
            }
            else
            {
                Debug.Log("[Unit] No special path found, attack-moving directly");
            }
        }
        finally
        {
            Destroy(tempTarget);
        }

        if (isHandlingObstacle)
        {
            Debug.Log("[Unit] Attack movement via special path interrupted by obstacle");
            isMoving = false;
        }
        else if (isMoving)
        {
            // An empty path also reaches this branch, because isMoving is still true, so the unit
            // starts attacking where it stands.
            isMoving = false;
            Debug.Log($"[Unit] Reached attack-move destination via special path: {target}");

            // Останавливаем звук передвижения
            if (movementAudioSource != null)
            {
                SimpleSoundManager.Instance?.StopSound(movementAudioSource);
                movementAudioSource = null;
            }

            // The marker is scheduled for removal before the attack loop begins.
            StartCoroutine(DestroyPointIndicatorAfterDelay());

            // По прибытии начинаем атаковать
            StartAttackingAtCurrentPosition();
        }
    }

    IEnumerator MoveToWaypoint(Vector3 waypoint, bool isFinalWaypoint)
    {
        Debug.Log($"[Unit] Moving to waypoint: {waypoint}, isFinal: {isFinalWaypoint}");

        // Arrival means being within 0.1 of the waypoint. With 0.1-unit steps, a start 0.35 away
        // moves to 0.25, then 0.15, then 0.05, and stops after three ticks.
        while (Vector3.Distance(transform.position, waypoint) > 0.1f && isMoving && !isHandlingObstacle)
        {
            Vector2 direction = (waypoint - transform.position).normalized;
            // The step length is fixed for each tick rather than capped at the remaining distance.
            Vector2 moveVector = direction * moveSpeed * Time.fixedDeltaTime;

            if (rb != null)
            {
                // MovePosition lets the physics step carry the body, so the loop yields to the
                // next FixedUpdate after each step.
                rb.MovePosition(rb.position + moveVector);
            }
            else
            {
                // When there is no Rigidbody2D, the transform is moved directly.
                transform.position += (Vector3)moveVector;
            }

            yield return new WaitForFixedUpdate();
        }

        if (isHandlingObstacle)
        {
            Debug.Log("[Unit] Waypoint movement interrupted by obstacle");
        }
        else if (isMoving)
        {
            Debug.Log($"[Unit] Reached waypoint: {waypoint}");

            if (isFinalWaypoint)
            {
                Debug.Log("[Unit] Reached final destination, destroying point indicator");

                // Останавливаем звук передвижения
                if (movementAudioSource != null)
                {
                    SimpleSoundManager.Instance?.StopSound(movementAudioSource);
                    movementAudioSource = null;
                }

                // The sound stops and the marker timer starts only for the final waypoint;
                // intermediate arrivals just log.
                StartCoroutine(DestroyPointIndicatorAfterDelay());
            }
        }
    }

    IEnumerator ContinuousAttackRoutine()
    {
        Debug.Log($"[Unit] {gameObject.name} started continuous attack");

        // Keeps running until a new order or obstacle handling clears isAttacking or sets the
        // obstacle flag; nothing here ends it when the enemies are gone.
        while (isAttacking && !isHandlingObstacle)
        {
            // Centred on the attack source that Update refreshes every frame, not on the unit's
            // pivot.
            Collider2D[] enemies = Physics2D.OverlapCircleAll(effectiveAttackSourcePosition, attackRange, enemyLayer);

            if (enemies.Length > 0)
            {
                // Атакуем всех врагов в радиусе атаки
                bool attackedAny = false;

                foreach (Collider2D enemyCollider in enemies)
                {
                    if (enemyCollider != null && enemyCollider.gameObject != gameObject)
                    {
                        HealthSystem targetHealth = enemyCollider.GetComponent<HealthSystem>();
                        // nextAttackTime only moves after the loop, so every enemy in range takes
                        // damage in the same pass. For example, with a cooldown of 1, a pass at
                        // time 5 that hits two enemies sets the next allowed time to 6.
                        if (targetHealth != null && Time.time >= nextAttackTime)
                        {
                            Debug.Log($"[Unit] {gameObject.name} attacking {enemyCollider.name} from attack source");
                            targetHealth.TakeDamage(attackDamage);
                            attackedAny = true;
                        }
                    }
                }

                if (attackedAny)
                {
                    nextAttackTime = Time.time + attackCooldown;
                    
                    // Ждем кулдаун перед следующей атакой
                    yield return new WaitForSeconds(attackCooldown);
                }
                else
                {
                    // Если не нашли врага или кулдаун еще не прошел, ждем немного
                    yield return new WaitForSeconds(0.1f);
                }
            }
            else
            {
                // With no enemies in range, the routine checks again every half second.
                yield return new WaitForSeconds(0.5f);
            }
        }

        Debug.Log($"[Unit] {gameObject.name} stopped attacking");
    }

    void OnDrawGizmosSelected()
    {
        // Показываем радиус проверки препятствий
        Gizmos.color = Color.blue;
        Gizmos.DrawWireSphere(transform.position, obstacleCheckRadius);

        // Показываем линию движения если двигаемся
        if (isMoving && !isHandlingObstacle)
        {
            // Yellow for attack actions, green otherwise; currentAction is read at the time of
            // drawing.
            Gizmos.color = (currentAction == CardActionType.Attack || currentAction == CardActionType.HradAttack) ? Color.yellow : Color.green;
            Gizmos.DrawLine(transform.position, currentTargetPosition);
            Gizmos.DrawWireSphere(currentTargetPosition, 0.3f);
        }

        // Отображение области атаки
        Gizmos.color = Color.red;
        // Outside play mode effectiveAttackSourcePosition is not refreshed, so the point is
        // computed from the fields the same way UpdateAttackSourcePosition does.
        Vector3 attackSourcePos = Application.isPlaying ? effectiveAttackSourcePosition : 
                                 (attackSourcePoint != null ? attackSourcePoint.position : transform.position + attackSourceOffset);
        
        // Рисуем сферу атаки
        Gizmos.DrawWireSphere(attackSourcePos, attackRange);
        
        // A translucent filled sphere marks an active attack loop.
        if (isAttacking)
        {
            Gizmos.color = new Color(1, 0, 0, 0.3f);
            Gizmos.DrawSphere(attackSourcePos, attackRange);
        }

        // Добавляем гизмо для визуализации точки атаки
        if (attackSourcePoint != null)
        {
            Gizmos.color = Color.magenta;
            Gizmos.DrawSphere(attackSourcePoint.position, 0.1f);
            Gizmos.DrawLine(transform.position, attackSourcePoint.position);
        }
        else
        {
            Gizmos.color = Color.cyan;
            Gizmos.DrawSphere(transform.position + attackSourceOffset, 0.1f);
            Gizmos.DrawLine(transform.position, transform.position + attackSourceOffset);
        }
    }
}
