/*
 * Loads the building scene additively and takes the first root object of the newest loaded scene
 * as the structure. It adds a (Clone) suffix to the name and passes the BoatBuilding to the
 * build-mode activity.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PlaceBuildingMenuAction : BaseMenuAction
{
    public SceneField _building;

    public BuildModeActivity _activity;

    public override void Activate()
    {
        base.Activate();
        StartCoroutine(AddBuildingAsync());
    }

    private IEnumerator AddBuildingAsync()
    { 
        yield return SceneManager.LoadSceneAsync(_building, LoadSceneMode.Additive);

        Scene scene = SceneManager.GetSceneAt(SceneManager.sceneCount - 1);
        GameObject structure = scene.GetRootGameObjects()[0];
        structure.name += "(Clone)";
        _activity.AddNewComponent(structure.GetComponent<BoatBuilding>());
    }
}
