/*
 * Marks a point in the editor with a red wire sphere of radius 10.
 */
using UnityEngine;

public class SimpleAnchor : CacheBehaviour
{
    private void OnDrawGizmos()
    {
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(transform.position, 10);

    }
}
