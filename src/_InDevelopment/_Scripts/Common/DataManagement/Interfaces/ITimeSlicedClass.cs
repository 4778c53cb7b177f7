/// <summary>
/// Work unit run one slice at a time through ExecuteTimeSlice.
/// </summary>
public interface ITimeSlicedClass
{
	void ExecuteTimeSlice();
}
