using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Moves the castle through the WayPoint children of pathParent in child order, then restarts the
/// level.
/// </summary>
public class PathFollower : MonoBehaviour
{
    [Header("Path Settings")]
    private List<WayPoint> pathPoints;
    public Transform pathParent; // Parent object containing all path points
    [SerializeField] private float speed = 5f;
    [SerializeField] private float reachThreshold = 0.1f;

    private int currentTargetIndex = 0;
    private bool isMoving = true;

    private RewardObject rewardObject;
    private Animator animator;

    void Awake()
    {
        // Runs in Awake, so pathParent must be assigned before this object awakes.
        ConstructWaypoints(); // Auto-collect waypoints
        rewardObject = GetComponent<RewardObject>();
        animator = GetComponent<Animator>();
        
        if (animator == null)
            Debug.LogWarning("PathFollower: No Animator component found!");

        if (rewardObject == null)
            Debug.LogWarning("PathFollower has no RewardObject component!");
    }

    private void ConstructWaypoints()
    {
        pathPoints = new List<WayPoint>();

        // The resume index counts WayPoints only, so other children do not shift it.
        for (int i = 0; i < pathParent.childCount; i++)
        {
            WayPoint waypoint = pathParent.GetChild(i).GetComponent<WayPoint>();

            if (waypoint != null)
            {
                pathPoints.Add(waypoint);

                // Determine if the enemy was already reaching this point
                if (waypoint.isReached)
                {
                    currentTargetIndex = pathPoints.Count;
                }
            }
        }
    }

    public List<WayPoint> GetWayPoints()
    {
        return pathPoints;
    }

    private Vector2 lastDirection = Vector2.zero;

    void Update()
    {
        if (!isMoving || pathPoints == null || pathPoints.Count == 0)
        {
            SetIdleAnimation();
            return;
        }

        MoveAlongPath();
    }

    void MoveAlongPath()
    {
        // If every point was already reached, the index equals the count and this read is out of
        // range.
        Transform target = pathPoints[currentTargetIndex].transform;

        // Calculate direction to target
        Vector3 direction = (target.position - transform.position).normalized;
        float moveStep = speed * Time.deltaTime;

        // Update Blend Tree parameters with separate X and Y components
        UpdateBlendTreeParameters(direction);

        // Move towards the target
        Vector3 newPosition = Vector3.MoveTowards(
            transform.position,
            target.position,
            moveStep
        );

        transform.position = newPosition;

        if (rewardObject != null)
        {
            // Keeps the RewardObject's target in step with the castle each frame.
            rewardObject.UpdateTargetPosition(newPosition);
        }

        // Check if close enough to move to the next point
        if (Vector3.Distance(transform.position, target.position) < reachThreshold)
        {
            // Advance before marking so the point just reached is index minus one.
            currentTargetIndex++;
            pathPoints[currentTargetIndex - 1].isReached = true;

            // Stops movement before the scene reload so no further step indexes past the list.
            if (currentTargetIndex >= pathPoints.Count)
            {
                isMoving = false;
                OnPathComplete();
            }
        }
    }

    void UpdateBlendTreeParameters(Vector3 direction)
    {
        if (animator == null) return;

        // Convert to Vector2 for X and Y Blend Tree values
        Vector2 dir2D = new Vector2(direction.x, direction.y);
        
        // Set X and Y parameters for Blend Tree
        animator.SetFloat("X", dir2D.x);
        animator.SetFloat("Y", dir2D.y);
        
        // Set overall speed parameter (useful for 2D Freeform Directional)
        float speedParam = Mathf.Clamp01(dir2D.magnitude);
        animator.SetFloat("Speed", speedParam);
        
        lastDirection = dir2D;
    }

    private void SetIdleAnimation()
    {
        if (animator == null) return;
        
        // Set to idle state when not moving
        animator.SetFloat("X", 0f);
        animator.SetFloat("Y", 0f);
        animator.SetFloat("Speed", 0f);
    }

    void OnPathComplete()
    {
        Debug.Log("Path completed.");
        SetIdleAnimation();
        
        if (rewardObject != null)
        {
            rewardObject.UpdateTargetPosition(transform.position);
        }
        
        //enables scene reloading when projectile reaches end of path
        SceneManager.LoadScene(SceneManager.GetActiveScene().name);
    }

    /// <summary>
    /// Method to change speed (can be called from other scripts or upgrades)
    /// </summary>
    public void SetSpeed(float newSpeed)
    {
        speed = newSpeed;
    }

    /// <summary>
    /// Method to pause/resume movement
    /// </summary>
    public void SetMoving(bool moving)
    {
        isMoving = moving;
        
        if (!moving)
        {
            SetIdleAnimation();
        }
    }
}
