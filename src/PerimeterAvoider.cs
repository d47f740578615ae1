using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Singleton that turns a PolygonCollider2D outline into corner transforms and routes paths around
/// it via corners.
/// </summary>
public class PerimeterAvoider : MonoBehaviour
{
    public static PerimeterAvoider script;

    /*Layers on which the outline collider is placed*/
    public LayerMask layerMask;

    private List<Vector2> points;
    private List<Transform> corners;
    private Dictionary<Transform, List<Transform>> neighbours;

    private PolygonCollider2D polygon;

    private void Awake()
    {
        // A second instance destroys its own object and leaves script on the first.
        if (script != null)
        {
            Destroy(gameObject);
            return;
        }
        script = this;
        GetPerimeterPoints();
    }

    /// <summary>
    /// Accesses the perimeter collider and gets its corner points
    /// </summary>
    private void GetPerimeterPoints()
    {
        polygon = GetComponent<PolygonCollider2D>();
        if (polygon != null)
        {
            // Polygon points are local; corners are placed through the object's transform.
            points = polygon.points.ToList();

            /*Removing existing corner indicators*/
            DestroyAllChildren();

            corners = new List<Transform>();
            neighbours = new Dictionary<Transform, List<Transform>>();

            /*Creating corner indicators*/
            foreach (Vector2 point in points)
            {
                GameObject corner = new GameObject("Corner");
                corner.transform.parent = transform;
                corner.transform.position = transform.TransformPoint(point);

                corners.Add(corner.transform);
            }

            /*Creating neighbours sorted by how close they are to the centre*/
            foreach (Transform corner in corners)
            {
                List<KeyValuePair<float, Transform>> neighboursSorted = new List<KeyValuePair<float, Transform>>();
                // For each corner, rank every other corner by how closely its direction matches
                // the direction to the centre.
                var vectorToCentre = (transform.position - corner.position).normalized;
                foreach (Transform other in corners)
                {
                    if (other == corner)
                        continue;
                    var vectorToNeighbour = (other.position - corner.position).normalized;

                    float cosAngle = Vector3.Dot(vectorToCentre, vectorToNeighbour);
                    // Keys are negated cosines so the closest-to-centre direction sorts first; equal
                    // keys, as in a symmetric outline, keep their order.
                    neighboursSorted.Add(new KeyValuePair<float, Transform>(-cosAngle, other));
                }
                neighboursSorted = neighboursSorted.OrderBy(pair => pair.Key).ToList();
                // Drops the most centre-facing corner, taken as lying across the shape rather than
                // along an edge.
                neighboursSorted.RemoveAt(0);

                var neighbourList = neighboursSorted.Select(pair => pair.Value).ToList();
                neighbours.Add(corner, neighbourList);
            }
        }
        else
        {
            Debug.LogWarning("Perimeter doesnot have a Polygon Collider");
        }
    }


    private void OnEnable()
    {
        GetPerimeterPoints();
    }

    /// <summary>
    /// Destroys all child objects marking the corners of the gameObject collider
    /// </summary>
    private void DestroyAllChildren()
    {
        // Iterate backwards to safe while destroying
        for (int i = transform.childCount - 1; i >= 0; i--)
        {
            // Immediate destruction so the rebuilt list never sees the old children within this
            // frame.
            DestroyImmediate(transform.GetChild(i).gameObject);
        }
    }

    private RaycastHit2D? GetPerimeterIntersection(Vector3 start, Vector3 end)
    {
        Vector2 direction = end - start;
        // Only the first hit between start and end counts; obstacles beyond the end are ignored.
        RaycastHit2D[] hits = Physics2D.RaycastAll(start, direction.normalized, direction.magnitude, layerMask); /*Limited to the target*/
        if (hits.Length > 0)
        {
            return hits[0];
        }
        return null;
    }

    public List<Transform> GetPathToTarget(Transform start, Transform target)
    {
        RaycastHit2D? hit = GetPerimeterIntersection(start.position, target.position);

        // A hit means the straight line is blocked by the outline layer.
        if (hit != null)
        {
            /*In case no obstruction exists*/
            {
                // Prefer a single corner from which both start and target lie outside the polygon.
                var checkCorner = GetFirstDirectCorner(start, target);
                if (checkCorner != null)
                {
                    List<Transform> newPath = new List<Transform>();
                    newPath.Add(checkCorner);
                    newPath.Add(target);
                    return newPath;
                }
            }

            RaycastHit2D hitValue = hit.Value;
            Vector3 point = hitValue.point;
            Vector3 normal = hitValue.normal;
            /*Now we have a hit, we gotta get the clsoest corner with the shortest path to the target*/
            List<Transform> otherCorners = GetOtherCorners(point, normal);
            Transform closestCorner = GetClosestCorner(point);

            // closestCorner must be a key in neighbours, which holds since both come from corners.
            List<Transform> cornerNeighbours = neighbours[closestCorner];

            var pathCorner = otherCorners.Intersect(cornerNeighbours).ToList();

            List<Transform> path = new List<Transform>();
            path.Add(closestCorner);
            // Without a corner both on the normal side of the hit and a neighbour, the path goes
            // from the closest corner straight to the target.
            if (pathCorner.Count > 0)
                path.Add(pathCorner[0]);
            path.Add(target);

            return path;
        }
        else
        {
            List<Transform> newPath = new List<Transform>();
            newPath.Add(target);
            return newPath;
        }
    }


    private Transform GetFirstDirectCorner(Transform start, Transform target)
    {
        Debug.Log(corners.Count);
        foreach (Transform corner in corners)
        {
            var vectorToStart = (corner.position - start.position).normalized;
            var vectorToTarget = (corner.position - target.position).normalized;

            // Samples half a unit past the corner, away from each end, to test whether the corner
            // is exposed toward both.
            Vector3 checkBehindStart = corner.position - 0.5f * vectorToStart;
            Vector3 checkBehindTarget = corner.position - 0.5f * vectorToTarget;

            if (polygon.OverlapPoint(checkBehindStart) == false
                && polygon.OverlapPoint(checkBehindTarget) == false)
                return corner;
        }
        return null;
    }


    private List<Transform> GetOtherCorners(Vector3 pointOnPolygon, Vector3 normal)
    {
        List<Transform> otherCorners = new List<Transform>();
        foreach (Transform corner in corners)
        {
            var vectorFromCorner = pointOnPolygon - corner.position;

            /*Dot product of normal and this vector must be positive*/
            if (Vector3.Dot(normal, vectorFromCorner) > 0.0001f)
            {
                otherCorners.Add(corner);
            }
        }

        return otherCorners;
    }

    private Transform GetClosestCorner(Vector3 point)
    {
        Transform closestCorner = null;
        float minDist = float.MaxValue;

        foreach (Transform corner in corners)
        {
            float dist = Vector3.Distance(corner.position, point);
            if (dist < minDist)
            {
                closestCorner = corner;
                minDist = dist;
            }
        }

        return closestCorner;
    }


    public void OnDrawGizmoSelected()
    {
        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, 1f);
    }

    private void OnDrawGizmos()
    {
        if (corners != null && corners.Count > 0)
        {
            // Draw corner spheres
            Gizmos.color = Color.blue;
            foreach (var corner in corners)
            {
                if (corner != null)
                {
                    Gizmos.DrawSphere(corner.position, 0.2f);
                }
            }
        }

        if (neighbours != null)
        {
            // Draw neighbor connections
            Gizmos.color = Color.green;
            foreach (var cornerNeighbours in neighbours)
            {
                if (cornerNeighbours.Key != null && cornerNeighbours.Value != null)
                {
                    foreach (var neighbour in cornerNeighbours.Value)
                    {
                        if (neighbour != null)
                        {
                            Gizmos.DrawLine(cornerNeighbours.Key.position, neighbour.position);
                        }
                    }
                }
            }
        }
    }

    private void OnDrawGizmosSelected()
    {
        if (polygon != null)
        {
            // Draw only the perimeter when selected
            Gizmos.color = Color.yellow;

            Vector3[] worldPoints = new Vector3[polygon.points.Length];
            for (int i = 0; i < polygon.points.Length; i++)
            {
                worldPoints[i] = transform.TransformPoint(polygon.points[i]);
            }

            for (int i = 0; i < worldPoints.Length; i++)
            {
                int nextIndex = (i + 1) % worldPoints.Length;
                Gizmos.DrawLine(worldPoints[i], worldPoints[nextIndex]);
            }
        }

        Gizmos.color = Color.blue;
        Gizmos.DrawSphere(transform.position, 0.5f);
    }

    public void DrawPathGizmos(List<Transform> path, Color pathColor)
    {
        if (path == null || path.Count < 2)
            return;
            
        Gizmos.color = pathColor;
        
        for (int i = 0; i < path.Count - 1; i++)
        {
            if (path[i] != null && path[i + 1] != null)
            {
                Gizmos.DrawLine(path[i].position, path[i + 1].position);
                Gizmos.DrawSphere(path[i].position, 0.15f);
            }
        }
        
        // Draw final point
        if (path[path.Count - 1] != null)
        {
            Gizmos.DrawSphere(path[path.Count - 1].position, 0.15f);
        }
    }
}
