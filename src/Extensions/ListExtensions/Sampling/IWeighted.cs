// An element that WeightedSample picks with a probability proportional to its weight.
public interface IWeighted
{
	float GetWeight();
}
