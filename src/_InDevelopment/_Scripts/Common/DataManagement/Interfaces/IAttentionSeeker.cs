/// <summary>
/// Contract for something that competes for attention: it exposes a priority and a seeker type, has
/// settable finished and given callbacks, and is notified through OnAttentionGiven.
/// </summary>
public interface IAttentionSeeker
{
	ActionDelegate<System.Action> AttentionFinished { get; set; }

	ActionDelegate<System.Action> AttentionGiven { get; set; }

	int Priority { get; }

	AttentionManager.SeekerType Type { get; }

	void OnAttentionGiven();
}
