// A message telling that a quest started, progressed or was completed (a quest may name its own as _overrideCelebrationTemplate).
using TMPro;

public class QuestStatusMessage : ActivityLogMessage
{
    public enum MessageType
    {
        STARTED,
        PROGRESS,
        COMPLETED
    }

    public TMP_Text _questNameText;
    public TMP_Text _statusText;
    public string _startedText = "New task";
    public string _progressText = "Task progress";
    public string _completedText = "Task completed";

    public BaseQuest quest { get; private set; }
    public MessageType messageType { get; private set; }

    public void SetDisplay(MessageType type, BaseQuest quest)
    {
        this.quest = quest;
        messageType = type;
        // The quest's name key text is shown as it is; when it is null or empty, the quest
        // description stands in.
        string questName = quest._nameKeyLOC;
        if (string.IsNullOrEmpty(questName))
        {
            questName = quest.GetQuestDescription();
        }
        // Any type other than STARTED or COMPLETED gets the progress text.
        string status = type == MessageType.STARTED ? _startedText : type == MessageType.COMPLETED ? _completedText : _progressText;
        // Only PROGRESS adds the quest's progress: if GetProgressText gives "2/5", the status
        // reads "Task progress (2/5)". Empty progress leaves the bare status.
        string progress = type == MessageType.PROGRESS ? quest.GetProgressText() : "";
        // Either text field may be unset, and that text is then skipped.
        if (_questNameText != null)
        {
            _questNameText.text = questName;
        }
        if (_statusText != null)
        {
            _statusText.text = string.IsNullOrEmpty(progress) ? status : status + " (" + progress + ")";
        }
    }
}
