using UnityEngine;

// An object that runs its activity while a character interacts with it; ending the interaction ends the activity.
public class Interactable : MonoBehaviour
{
    public BaseActivity _activity;

    public void InteractEnd(BehaviourManager interacting)
    {
        if (_activity.Interacting == interacting)
        {
            _activity.EndActivity();
        }
    }
}
