/// <summary>
/// Knowledge states spaced by ten: UNDISCOVERED is 0, DISCOVERED is 10 and OBSOLETE is 20.
/// </summary>
public enum KnowledgeStatus
{
	UNDISCOVERED,
	DISCOVERED = 10,
	OBSOLETE = 20
}
