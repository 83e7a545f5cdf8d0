using UnityEngine;

/// <summary>
/// Editor outline of this object's BoxCollider, scaled by the object's local scale. It needs a
/// BoxCollider on the same object.
/// </summary>
public class SelectableTrigger_Box : MonoBehaviour
{
    private Vector3 ObjectSize;
    private BoxCollider Box;
    private Vector3 ObjectColliderSize;
    private float ObjectColliderHeight;
    private Vector3 ObjectColliderCenter;
    private Vector3 ScaledColliderSize;

    // Can be set in the editor to display a different color!
    public Color ColliderColour;

    // Draws in editor only collider area of any object this script is attached to!
    public void OnDrawGizmos()
    {
        ObjectSize = transform.localScale;
        Box = GetComponent<BoxCollider>();
        ObjectColliderSize = Box.size;
        ObjectColliderHeight = Box.size.y / 10;
        ObjectColliderCenter = Box.center;

        // Multiplied per axis. Scale (2,1,1) with size (1,3,1) draws a (2,3,1) box.
        ScaledColliderSize = Vector3.Scale(ObjectSize, ObjectColliderSize);
        
        Gizmos.color = ColliderColour;
        Gizmos.DrawWireCube(transform.position + Vector3.Scale(ObjectSize, ObjectColliderCenter), ScaledColliderSize);
        
    } 
}
