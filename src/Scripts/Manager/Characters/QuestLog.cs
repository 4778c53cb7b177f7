// The quest log: lists the current task of each spirit's quest chain while shown; closed with the back input.
using System.Text;
using TMPro;

public class QuestLog : UIFocusPiece
{
    public TMP_Text _questsText;
    public ConfigurableInput _back;
    public string _closeSound = "Close";
    public string _noQuestText = "";

    private void Awake()
    {
        // The log starts hidden and without focus.
        EnsureInitialized();
        Hide();
        UnFocus();
    }

    public void Refresh()
    {
        // Each quest chain node with a non-empty current task adds one line. Lines are joined by
        // newlines with none leading, and an empty result shows _noQuestText.
        StringBuilder text = new StringBuilder();
        foreach (SpiritType spirit in GameUtil.QuestManager.GetQuestSpiritTypes())
        {
            foreach (SpiritQuestChainNode node in GameUtil.QuestManager.GetOrCreateSpiritQuestChain(spirit))
            {
                string task = node.GetCurrentTask(true);
                if (task != "")
                {
                    text.Append(text.Length > 0 ? "\n" : "").Append(task);
                }
            }
        }
        _questsText.text = text.Length > 0 ? text.ToString() : _noQuestText;
    }

    protected override void OnShown()
    {
        base.OnShown();
        Refresh();
        // The handler is subscribed only while the log is shown, so the text follows quest
        // changes; OnHidden removes it.
        GameUtil.QuestManager.QuestStatusChanged += OnQuestStatusChanged;
        GameUtil.EventManager.FireEvent(GameEventType.QUESTLOG_OPENED);
    }

    protected override void OnHidden()
    {
        base.OnHidden();
        // The null check covers the quest manager being gone by the time the log hides.
        if (GameUtil.QuestManager != null)
        {
            GameUtil.QuestManager.QuestStatusChanged -= OnQuestStatusChanged;
        }
        UnFocus();
    }

    protected override void UpdateFocused()
    {
        base.UpdateFocused();
        if (_back.GetInputPositive(activeController))
        {
            AudioManager.PlaySound("UI", _closeSound);
            Hide();
        }
    }

    private void OnQuestStatusChanged(BaseQuest quest, QuestStatus status)
    {
        Refresh();
    }
}
