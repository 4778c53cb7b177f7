// The activity log's quest status message (the toast of CylevoActivityLog).
public class QuestStatusActivityMessage : QuestStatusMessage
{
}
