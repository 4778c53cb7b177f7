// The response of an object that runs its activity while a character interacts with it: the interaction starts the
// activity, and ending either ends the other. The activity reads the cancel input itself, backing out of its menus.
public class Interactable : InteractionResponse
{
    public BaseActivity _activity;

    public void InteractEnd(BehaviourManager interacting)
    {
        if (_activity.Interacting == interacting)
        {
            _activity.EndActivity();
        }
    }

    public override bool CanBeCanceledByInteraction()
    {
        return false;
    }

    protected override void OnInteractionStart()
    {
        _activity.ActivityFinished += InteractEnd;
        _activity.StartActivity(this, interactingCharacter._behaviourManager);
    }

    protected override void OnInteractionEnd()
    {
        _activity.ActivityFinished -= InteractEnd;
        _activity.EndActivity();
    }
}
