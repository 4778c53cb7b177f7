/*
 * Spawns one unit of the resource once this object comes within 1 unit of the boat's middle along
 * x, then hides its sprite. The flag keeps it to one drop per component, and the flag is not reset
 * on enable.
 */
using UnityEngine;

public class JellyfishDropResource : MonoBehaviour
{
    public ItemData _resource;
    public ItemSpawner _itemSpawner;
    public SpriteRenderer _sprite;
    Vector2 _dropPosition;
    bool _hasDroppedResource = false;
    // Start is called before the first frame update
    void OnEnable()
    {
        _dropPosition = new Vector2(GameUtil.BoatManager._currentBoat.MiddlePosition.x, transform.position.y);
    }

    // Update is called once per frame
    void Update()
    {
        _dropPosition = new Vector2(GameUtil.BoatManager._currentBoat.MiddlePosition.x, transform.position.y);
        // The drop point takes this object's own y, so only the horizontal gap to the boat's
        // middle counts.
        if (Vector2.Distance(transform.position, _dropPosition) < 1f && !_hasDroppedResource)
        {
            _itemSpawner.Spawn(_resource, 1);
            _sprite.gameObject.SetActive(false);
            _hasDroppedResource = true;
        }
    }
}
