/// <summary>
/// Grid optimization mode, either None (0) or Streaming (1).
/// </summary>
public enum GridOptimization
{
	None,
	Streaming
}
