using UnityEngine;

public class Testing_EnableOnKeypress : MonoBehaviour
{
    public GameObject _gameobjectToEnable;
    public string _key;

    // Start is called before the first frame update
    void Start()
    {
        
    }

    // Update is called once per frame
    void Update()
    {
        // _key must be a key name Input.GetKeyDown accepts, or it throws. Each press toggles the
        // target's active state.
        if (Input.GetKeyDown(_key))
        {
            _gameobjectToEnable.SetActive(!_gameobjectToEnable.activeSelf);
        }
    }
}
