/*
 * Reads and writes fields by name through reflection. Type.GetField(string) without binding flags
 * finds only public fields.
 */
using System.Reflection;

public class PropertyFinder
{
    /// <summary>
    /// Returns null when the field is missing or its value is not a T.
    /// </summary>
    public static T GetReference<T>(object inObj, string fieldName) where T : class
    {
        return GetField(inObj, fieldName) as T;
    }

    /// <summary>
    /// A missing field yields null, and unboxing null to a struct throws NullReferenceException.
    /// </summary>
    public static T GetValue<T>(object inObj, string fieldName) where T : struct
    {
        return (T)GetField(inObj, fieldName);
    }

    /// <summary>
    /// Does nothing if no public field has that name.
    /// </summary>
    public static void SetField(object inObj, string fieldName, object newValue)
    {
        FieldInfo field = inObj.GetType().GetField(fieldName);
        if (field != null)
        {
            field.SetValue(inObj, newValue);
        }
    }

    private static object GetField(object inObj, string fieldName)
    {
        object value = null;

        FieldInfo field = inObj.GetType().GetField(fieldName);
        if (field != null)
        {
            value = field.GetValue(inObj);
        }

        return value;
    }
}
