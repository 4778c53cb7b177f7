// A SerializableObject that loads its saved state a frame after Awake, once whoever spawned it has set it up.
public interface IDelayedLoadingSerializableObject
{
}
