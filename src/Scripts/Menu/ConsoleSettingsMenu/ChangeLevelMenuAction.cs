/// <summary>
/// Menu action that, when activated, clean-loads the assigned scene with an empty transition name.
/// </summary>
public class ChangeLevelMenuAction : BaseMenuAction
{
    public SceneField _level;

    public override void Activate()
    {
        LevelTransitioner.GetInstance().CleanLoadLevel(_level, "");
    }
}
