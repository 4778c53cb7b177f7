/// <summary>
/// Exposes a read-only float speed modifier for boats.
/// </summary>
public interface IBoatSpeedModifier
{
	float boatSpeedModifier { get; }
}
