/*
 * Relays PullPlantInteractionResponse's C# PlantPicked event to a UnityEvent, so plant picking can
 * be wired up in the inspector. The handler is attached in OnEnable and removed in OnDisable, and
 * OnValidate fills an empty reference from the same GameObject.
 */
using UnityEngine;
using UnityEngine.Events;

public class PullPlantEvents : MonoBehaviour
{
    public PullPlantInteractionResponse _pullPlantInteractionResponse;

    public UnityEvent PlantPicked;

    private void OnEnable()
    {
        _pullPlantInteractionResponse.PlantPicked += PlantPickedCallback;
    }
    
    private void OnDisable()
    {
        _pullPlantInteractionResponse.PlantPicked -= PlantPickedCallback;
    }

    private void PlantPickedCallback()
    {
        if (PlantPicked != null)
        {
            PlantPicked.Invoke();
        }
    }

    private void OnValidate()
    {
        if (_pullPlantInteractionResponse == null)
        {
            PullPlantInteractionResponse newPullPlantInteractionResponse =
                GetComponent<PullPlantInteractionResponse>();
            if (newPullPlantInteractionResponse != _pullPlantInteractionResponse)
            {
                _pullPlantInteractionResponse = newPullPlantInteractionResponse;
            }
        }
    }
}
