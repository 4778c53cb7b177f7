/*
 * On each enable, registers the linked destination scene with the nav system at the chosen
 * visibility level.
 */
using UnityEngine;

public class AddNavDestinationVisibility : MonoBehaviour
{
    [Tooltip("Link the actual scene of the destination")]
    public SceneField _destination;
    public NavVisibility _visibility = NavVisibility.KNOWN;

    private void OnEnable()
    {
        GameUtil.NavSystem.AddDestinationVisibility((string)_destination, _visibility, true);
    }
}
