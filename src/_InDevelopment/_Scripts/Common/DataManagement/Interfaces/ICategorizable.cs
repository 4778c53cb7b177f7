/// <summary>
/// Anything that can report its Category.
/// </summary>
public interface ICategorizable
{
	Category GetCategory();
}
