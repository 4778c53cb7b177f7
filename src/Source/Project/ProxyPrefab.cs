using UnityEngine;

//This script is used to help reference prefabs that are for some reason destroyed at some point.
public class ProxyPrefab : MonoBehaviour {

    [SerializeField]
    GameObject _prefabToCreate;

    [SerializeField]
    private Transform _instanceParent;

    private GameObject _gameObjectInstance;
    private int _creationCount;

    //This get routine will pull the gameObject instance if it exists in the scene.	

    public GameObject _GameObjectInstance {
        get {
            // Unity's null check also counts a destroyed object as null, so a destroyed instance
            // goes through creation again.
            if (_gameObjectInstance == null) {
                _gameObjectInstance = createPrefabInstance();
            }
            return _gameObjectInstance;
        }
    }

    // Use this for initialization
    void Start () {
    }
	
	// Update is called once per frame
	void Update () {
    }

	GameObject createPrefabInstance() {
		// Only one instance is ever made. Once it is destroyed, every later access logs and gets
		// null.
		if (_creationCount == 0) {
			GameObject newGameObject = Instantiate(_prefabToCreate, _instanceParent) as GameObject;
			_creationCount++;
			return newGameObject;
		}
		else {
			Debug.Log("Proxied instance was destroyed and things are still accessing the proxy, this is probably an error. Do not delete proxied objects.");
			return null;
		}	
	}
}
