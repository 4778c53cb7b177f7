/*
 * Instantiates the component under this menu's root, keeping its world position, and passes its
 * BoatStructure to the build-mode activity.
 */
using UnityEngine;

public class PlaceComponentMenuAction : BaseMenuAction
{
    public GameObject _component;

    public BuildModeActivity _activity;

    public override void Activate()
    {
        base.Activate();
        GameObject component = Instantiate(_component, transform.root, true);
        _activity.AddNewComponent(component.GetComponent<BoatStructure>());
    }
}
