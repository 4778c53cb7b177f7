// Stand-in for Odin Serializer (Sirenix.Serialization / Sirenix.OdinInspector): the serialized base classes are plain subclasses;
// fields marked [OdinSerialize] are copied by Object.Instantiate like Unity-serialized ones.
using System;
using UnityEngine;

namespace Sirenix.Serialization
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class OdinSerializeAttribute : Attribute
    {
    }
}

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// Dictionary fields are not saved here, unlike with Odin.
    /// </summary>
    public class SerializedMonoBehaviour : MonoBehaviour
    {
    }

    public class SerializedScriptableObject : ScriptableObject
    {
    }
}
