// A scaffold under the side of a boat structure, reaching down to the floor below.
using UnityEngine;

public class AutomaticScaffold : MonoBehaviour
{
    public BoxCollider2D _collider;
    public Transform _body;

    public void UpdateScaffold()
    {
        AutomaticLadder.Stretch(_collider, _body, AutomaticLadder.FloorDistance(this, 500f), 0f);
    }
}
