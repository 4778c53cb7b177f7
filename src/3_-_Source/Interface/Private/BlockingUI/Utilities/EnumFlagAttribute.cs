using UnityEngine;

/// <summary>
/// Provides a way to tweak the appearance of enum fields that are intended as flags.
/// </summary>
public class EnumFlagAttribute : PropertyAttribute 
{
	/// <summary>
	/// Carries no data; it only tags a field for the inspector.
	/// </summary>
	public EnumFlagAttribute() : base() { }  
}
