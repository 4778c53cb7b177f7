/*
 * Opens the quest log while the character stands on the ground and the open input is pressed. It
 * blocks the pause screen for this controller and ends when the log raises PieceHidden. Opening is
 * refused in the start menu, with no current level, while the log is already visible, and while a
 * map game flag is set.
 */
using UnityEngine;

public class PlayerBrowseQuestLogBehaviour : BaseBehaviour
{
    public QuestLog _display;

    private BaseController _controller;

    public ConfigurableInput _open;

    public override bool CanBeInterrupted()
    {
        return false;
    }

    protected override void InitiateInternal()
    {
        base.InitiateInternal();
        PauseScreen.BlockForController(_manager._controller, this);
        _controller = _manager._controller;
        // The controller is put on a global input cooldown as the log opens.
        ConfigurableInput.ForceGlobalCooldown(_controller);
        _display.Show();
        _display.Focus(_controller);
        _display.PieceHidden += Terminate;
    }

    protected override void TerminateInternal()
    {
        base.TerminateInternal();
        PauseScreen.UnblockForController(_manager._controller, this);
    }

    public override bool CanExecute()
    {
        bool outsideStartMenu;
        // With no current level loaded, outsideStartMenu stays false, so the log cannot open.
        if (LevelTransitioner.GetInstance().CurrentLevel != null)
        {
            LevelSettings currentLevel = LevelTransitioner.GetInstance().CurrentLevel;
            string startMenuName = "StartMenu";
            outsideStartMenu = !currentLevel.IsLevel(in startMenuName);
        }
        else
            outsideStartMenu = false;
        return (base.CanExecute() && _manager.physicsManager.isGrounded && !_display.visible && outsideStartMenu && !GameFlagManager.GetInstance().HasFlag(GameFlag.TEMP_STELLA_USING_MAP)) && _open.GetInputPositive(controller)
            ? true
            : false;
    }

    public bool IsTemporary()
    {
        return true;
    }
}
