using UnityEngine;

/// <summary>
/// Editor outline of this object's SphereCollider. It needs a SphereCollider on the same object.
/// </summary>
public class SelectableTrigger_Sphere : MonoBehaviour
{
    private float ObjectSize;
    private SphereCollider Sphere;
    private float ObjectColliderSize;
    private Vector3 ObjectColliderCenter;

    // Can be set in the editor to display a different color!
    public Color ColliderColour;

    // Draws in editor only collider area of any object this script is attached to!
    public void OnDrawGizmos()
    {
        ObjectSize = transform.localScale.x;
        Sphere = GetComponent<SphereCollider>();
        ObjectColliderSize = Sphere.radius;
        ObjectColliderCenter = Sphere.center;
        
        Gizmos.color = ColliderColour;
        // Only the x scale is used. An x scale of 2 with radius 0.5 draws radius 1.
        Gizmos.DrawWireSphere(transform.position + ObjectColliderCenter * ObjectSize, ObjectSize * ObjectColliderSize);
        
    } 
}
