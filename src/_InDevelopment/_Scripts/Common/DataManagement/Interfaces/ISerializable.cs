/// <summary>
/// Byte-array serialization contract: Serialize produces bytes, Deserialize consumes them, and
/// NewSerializable takes no arguments.
/// </summary>
public interface ISerializable
{
	byte[] Serialize();

	void Deserialize(byte[] data);

	void NewSerializable();
}
