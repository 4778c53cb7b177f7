/// <summary>
/// Applying it adds _flag to GameFlagManager, temporary when _isTemp.
/// </summary>
public class AddFlagQuestEffect : ActiveQuestEffect 
{
    public GameFlag _flag;
    public bool _isTemp;

    public override void ApplyEffect()
    {
        GameFlagManager.GetInstance().AddFlag(_flag, _isTemp);
    }
}
