/*
 * Path point: reached flag plus fast and slow enemy counts.
 */
using UnityEngine;

public class WayPoint : MonoBehaviour
{
    public bool isReached;
    public int numFastEnemies;
    public int numSlowEnemies;
}
