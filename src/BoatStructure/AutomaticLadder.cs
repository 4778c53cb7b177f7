// A ladder whose length is worked out from where it stands: from the floor below it up to its top; pathfinding skips its edges.
using UnityEngine;

public class AutomaticLadder : MonoBehaviour
{
    public BoxCollider2D _climbZone;
    public Transform _body;

    public virtual void UpdateLadder()
    {
        float below = FloorDistance(this, 500f);
        Stretch(_climbZone, _body, below, GetHeightAbove());
    }

    protected virtual float GetHeightAbove()
    {
        return 0f;
    }

    // Distance down to the closest floor (layers 10 and 12) not belonging to the caller's own structure; 0 when there is none
    internal static float FloorDistance(Component from, float maxDistance)
    {
        BoatStructure own = from.GetComponentInParent<BoatStructure>();
        ContactFilter2D filter = new ContactFilter2D { useTriggers = true, useLayerMask = true, layerMask = (1 << 10) | (1 << 12) };
        RaycastHit2D[] hits = new RaycastHit2D[8];
        int count = Physics2D.Raycast(from.transform.position, Vector2.down, filter, hits, maxDistance);
        float distance = -1f;
        for (int i = 0; i < count; i++)
        {
            if ((own == null || hits[i].collider.GetComponentInParent<BoatStructure>() != own) && (distance < 0f || hits[i].distance < distance))
            {
                distance = hits[i].distance;
            }
        }
        return Mathf.Max(distance, 0f);
    }

    // Spans the collider and the body from `below` under the object to `above` over it
    internal static void Stretch(BoxCollider2D collider, Transform body, float below, float above)
    {
        float length = below + above;
        if (collider != null)
        {
            collider.size = new Vector2(collider.size.x, length);
            collider.offset = new Vector2(collider.offset.x, (above - below) * 0.5f);
        }
        if (body != null)
        {
            body.localScale = new Vector3(body.localScale.x, length, body.localScale.z);
        }
    }
}
