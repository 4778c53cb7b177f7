/// <summary>
/// Keyboard layouts: DEFAULT, DVORAK and AZERTY, numbered 0 to 2.
/// </summary>
public enum KeyboardLayoutType
{
	DEFAULT,
	DVORAK,
	AZERTY
}
