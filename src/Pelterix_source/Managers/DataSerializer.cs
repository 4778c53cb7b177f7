/*
 * Turns an object graph into bytes and back: Write and Read follow the same type-driven recursion,
 * so the reader consumes exactly what the writer produced, given the same declared type.
 * Primitives, enums, strings, DateTime and Guid are written raw, and non-nullable structs field by
 * field with no tag. Every other value starts with a tag byte: null, new object of the declared
 * type, new object of a named runtime type, or a back-reference. Both sides number objects in the
 * order they first meet them, and GetFields caches one field order for both directions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using UnityEngine;

// Binary serializer of saved data: primitives, enums, arrays, collections and the public, [SerializeField] or
// [OdinSerialize] fields of other types; shared references and cycles are kept, engine objects and delegates are not.
public static class DataSerializer
{
    /// <summary>
    /// Tag bytes that open each reference-typed or nullable value; any other byte makes Read throw
    /// InvalidDataException.
    /// </summary>
    private const byte NULL = 0, NEW = 1, NEW_TYPED = 2, REFERENCE = 3;

    /// <summary>
    /// Per-type field lists, filled on first use by GetFields and reused for writing and reading
    /// alike.
    /// </summary>
    private static readonly Dictionary<Type, FieldInfo[]> _fields = new Dictionary<Type, FieldInfo[]>();

    public static byte[] Serialize<T>(T value)
    {
        using (MemoryStream stream = new MemoryStream())
        using (BinaryWriter writer = new BinaryWriter(stream))
        {
            // References are matched by identity, not Equals, so two distinct but equal lists are
            // written twice, while one list reached twice is written once and then as a
            // back-reference.
            Write(writer, typeof(T), value, new Dictionary<object, int>(ReferenceComparer.Instance));
            writer.Flush();
            return stream.ToArray();
        }
    }

    public static T Deserialize<T>(byte[] data)
    {
        // Null or empty input yields default(T), so a missing save reads as null for classes and
        // zeros for structs.
        if (data == null || data.Length == 0)
        {
            return default(T);
        }
        using (BinaryReader reader = new BinaryReader(new MemoryStream(data)))
        {
            return (T)Read(reader, typeof(T), new List<object>());
        }
    }

    private static void Write(BinaryWriter writer, Type type, object value, Dictionary<object, int> references)
    {
        // A primitive declared type is written with no tag, so the reader must be given the same
        // declared type to know how many bytes to take.
        if (WritePrimitive(writer, type, value))
        {
            return;
        }
        // Plain structs are inlined with no tag and no reference id; a Nullable<T> falls through
        // to the tagged path so it can store null.
        if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
        {
            WriteFields(writer, type, value, references);
            return;
        }
        // Engine objects and delegates are stored as null and come back as null after a round
        // trip.
        if (value == null || value is Delegate || value is UnityEngine.Object)
        {
            writer.Write(NULL);
            return;
        }
        if (references.TryGetValue(value, out int id))
        {
            writer.Write(REFERENCE);
            writer.Write(id);
            return;
        }
        Type actual = value.GetType();
        // A field declared as object holding a boxed int goes through NEW_TYPED with Int32's
        // assembly-qualified name, and then the four raw bytes via WritePrimitive below.
        if (actual == type)
        {
            writer.Write(NEW);
        }
        else
        {
            writer.Write(NEW_TYPED);
            writer.Write(actual.AssemblyQualifiedName);
        }
        // Boxed value types get no id, since no back-reference could reach them; Read skips them
        // too, so the ids on both sides stay aligned.
        if (!actual.IsValueType)
        {
            // The id is registered before the contents are written, so a child that points back to
            // this object, as in a cycle, is written as REFERENCE rather than recursing forever.
            references.Add(value, references.Count);
        }
        if (WritePrimitive(writer, actual, value))
        {
            return;
        }
        if (actual.IsArray)
        {
            Array array = (Array)value;
            writer.Write(array.Length);
            foreach (object item in array)
            {
                Write(writer, actual.GetElementType(), item, references);
            }
        }
        else if (GetGeneric(actual, typeof(IDictionary<,>)) is Type[] pair)
        {
            IDictionary dictionary = (IDictionary)value;
            writer.Write(dictionary.Count);
            foreach (DictionaryEntry entry in dictionary)
            {
                Write(writer, pair[0], entry.Key, references);
                Write(writer, pair[1], entry.Value, references);
            }
        }
        else if (GetGeneric(actual, typeof(ICollection<>)) is Type[] elementTypes)
        {
            // The elements are copied first because IEnumerable has no count, and the count must
            // precede the elements.
            List<object> items = new List<object>();
            foreach (object element in (IEnumerable)value)
            {
                items.Add(element);
            }
            writer.Write(items.Count);
            foreach (object element in items)
            {
                Write(writer, elementTypes[0], element, references);
            }
        }
        else
        {
            WriteFields(writer, actual, value, references);
        }
    }

    private static object Read(BinaryReader reader, Type type, List<object> references)
    {
        if (ReadPrimitive(reader, type, out object primitive))
        {
            return primitive;
        }
        if (type.IsValueType && Nullable.GetUnderlyingType(type) == null)
        {
            return ReadFields(reader, type, CreateInstance(type), references);
        }
        byte tag = reader.ReadByte();
        switch (tag)
        {
            case NULL:
                return null;
            case REFERENCE:
                // The id indexes the list in first-seen order, matching the counter the writer
                // used.
                return references[reader.ReadInt32()];
            case NEW_TYPED:
                type = Type.GetType(reader.ReadString(), true);
                break;
            case NEW:
                break;
            default:
                throw new InvalidDataException("Corrupted data: unknown tag " + tag);
        }
        // A Nullable<T> tagged NEW is read as its underlying T, which boxes the same as the
        // nullable would.
        type = Nullable.GetUnderlyingType(type) ?? type;
        if (ReadPrimitive(reader, type, out primitive))
        {
            if (!type.IsValueType)
            {
                references.Add(primitive);
            }
            return primitive;
        }
        if (type.IsValueType)
        {
            return ReadFields(reader, type, CreateInstance(type), references);
        }
        if (type.IsArray)
        {
            Array array = Array.CreateInstance(type.GetElementType(), reader.ReadInt32());
            // The array is registered before its elements are read, so an element that refers back
            // to it resolves to this same instance.
            references.Add(array);
            for (int i = 0; i < array.Length; i++)
            {
                array.SetValue(Read(reader, type.GetElementType(), references), i);
            }
            return array;
        }
        object value = CreateInstance(type);
        // Registered before filling, mirroring the writer's order, so cyclic graphs rebuild with
        // their original sharing.
        references.Add(value);
        if (GetGeneric(type, typeof(IDictionary<,>)) is Type[] pair)
        {
            IDictionary dictionary = (IDictionary)value;
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                object key = Read(reader, pair[0], references);
                dictionary[key] = Read(reader, pair[1], references);
            }
        }
        else if (GetGeneric(type, typeof(ICollection<>)) is Type[] elementTypes)
        {
            // Add is called through the ICollection<T> interface, so it also reaches collections
            // that implement Add explicitly.
            MethodInfo add = typeof(ICollection<>).MakeGenericType(elementTypes).GetMethod("Add");
            for (int i = reader.ReadInt32(); i > 0; i--)
            {
                add.Invoke(value, new[] { Read(reader, elementTypes[0], references) });
            }
        }
        else
        {
            ReadFields(reader, type, value, references);
        }
        return value;
    }

    private static bool WritePrimitive(BinaryWriter writer, Type type, object value)
    {
        if (type.IsEnum)
        {
            // Every enum is stored as 8 bytes, whatever its underlying type: a byte-based enum
            // with value 3 takes eight bytes.
            writer.Write(Convert.ToInt64(value));
            return true;
        }
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Boolean: writer.Write((bool)value); return true;
            case TypeCode.Byte: writer.Write((byte)value); return true;
            case TypeCode.SByte: writer.Write((sbyte)value); return true;
            case TypeCode.Char: writer.Write((char)value); return true;
            case TypeCode.Int16: writer.Write((short)value); return true;
            case TypeCode.UInt16: writer.Write((ushort)value); return true;
            case TypeCode.Int32: writer.Write((int)value); return true;
            case TypeCode.UInt32: writer.Write((uint)value); return true;
            case TypeCode.Int64: writer.Write((long)value); return true;
            case TypeCode.UInt64: writer.Write((ulong)value); return true;
            case TypeCode.Single: writer.Write((float)value); return true;
            case TypeCode.Double: writer.Write((double)value); return true;
            case TypeCode.Decimal: writer.Write((decimal)value); return true;
            // ToBinary keeps the DateTime's Kind along with its ticks, and FromBinary restores
            // both.
            case TypeCode.DateTime: writer.Write(((DateTime)value).ToBinary()); return true;
            case TypeCode.String:
                // The leading bool tells a null string apart from an empty one.
                writer.Write(value != null);
                if (value != null)
                {
                    writer.Write((string)value);
                }
                return true;
        }
        if (type == typeof(Guid))
        {
            // ToByteArray always gives 16 bytes, which is what ReadPrimitive reads back.
            writer.Write(((Guid)value).ToByteArray());
            return true;
        }
        return false;
    }

    private static bool ReadPrimitive(BinaryReader reader, Type type, out object value)
    {
        if (type.IsEnum)
        {
            value = Enum.ToObject(type, reader.ReadInt64());
            return true;
        }
        switch (Type.GetTypeCode(type))
        {
            case TypeCode.Boolean: value = reader.ReadBoolean(); return true;
            case TypeCode.Byte: value = reader.ReadByte(); return true;
            case TypeCode.SByte: value = reader.ReadSByte(); return true;
            case TypeCode.Char: value = reader.ReadChar(); return true;
            case TypeCode.Int16: value = reader.ReadInt16(); return true;
            case TypeCode.UInt16: value = reader.ReadUInt16(); return true;
            case TypeCode.Int32: value = reader.ReadInt32(); return true;
            case TypeCode.UInt32: value = reader.ReadUInt32(); return true;
            case TypeCode.Int64: value = reader.ReadInt64(); return true;
            case TypeCode.UInt64: value = reader.ReadUInt64(); return true;
            case TypeCode.Single: value = reader.ReadSingle(); return true;
            case TypeCode.Double: value = reader.ReadDouble(); return true;
            case TypeCode.Decimal: value = reader.ReadDecimal(); return true;
            case TypeCode.DateTime: value = DateTime.FromBinary(reader.ReadInt64()); return true;
            case TypeCode.String: value = reader.ReadBoolean() ? reader.ReadString() : null; return true;
        }
        if (type == typeof(Guid))
        {
            value = new Guid(reader.ReadBytes(16));
            return true;
        }
        value = null;
        return false;
    }

    private static void WriteFields(BinaryWriter writer, Type type, object value, Dictionary<object, int> references)
    {
        foreach (FieldInfo field in GetFields(type))
        {
            Write(writer, field.FieldType, field.GetValue(value), references);
        }
    }

    private static object ReadFields(BinaryReader reader, Type type, object value, List<object> references)
    {
        foreach (FieldInfo field in GetFields(type))
        {
            field.SetValue(value, Read(reader, field.FieldType, references));
        }
        return value;
    }

    private static FieldInfo[] GetFields(Type type)
    {
        if (!_fields.TryGetValue(type, out FieldInfo[] fields))
        {
            List<FieldInfo> list = new List<FieldInfo>();
            // Walks from the type up through its base classes, derived fields first, with
            // DeclaredOnly so each level's private fields are listed exactly once.
            for (Type t = type; t != null && t != typeof(object) && t != typeof(ValueType); t = t.BaseType)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    // Fields marked NonSerialized and delegate-typed fields are dropped before the
                    // visibility test, so even public ones are skipped.
                    if (Attribute.IsDefined(field, typeof(NonSerializedAttribute)) || typeof(Delegate).IsAssignableFrom(field.FieldType))
                    {
                        continue;
                    }
                    // The Odin attribute is matched by its type name, so this code needs no
                    // reference to the assembly that defines it.
                    if (field.IsPublic || Attribute.IsDefined(field, typeof(SerializeField)) || HasAttribute(field, "OdinSerializeAttribute"))
                    {
                        list.Add(field);
                    }
                }
            }
            _fields[type] = fields = list.ToArray();
        }
        return fields;
    }

    private static bool HasAttribute(FieldInfo field, string name)
    {
        foreach (object attribute in field.GetCustomAttributes(true))
        {
            if (attribute.GetType().Name == name)
            {
                return true;
            }
        }
        return false;
    }

    private static Type[] GetGeneric(Type type, Type definition)
    {
        // Returns the generic arguments of the first interface built from the definition, or null
        // when the type implements none.
        foreach (Type contract in type.GetInterfaces())
        {
            if (contract.IsGenericType && contract.GetGenericTypeDefinition() == definition)
            {
                return contract.GetGenericArguments();
            }
        }
        return null;
    }

    private static object CreateInstance(Type type)
    {
        // A parameterless constructor, private included, runs when present, so field initializers
        // apply before ReadFields overwrites the saved fields.
        if (type.IsValueType || type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null)
        {
            return Activator.CreateInstance(type, true);
        }
        // Without such a constructor the object is created with no constructor run, so fields that
        // are not read keep their zero or null defaults.
        return RuntimeHelpers.GetUninitializedObject(type);
    }

    private class ReferenceComparer : IEqualityComparer<object>
    {
        public static readonly ReferenceComparer Instance = new ReferenceComparer();

        public new bool Equals(object x, object y) => ReferenceEquals(x, y);

        /// <summary>
        /// The runtime hash ignores overridden GetHashCode, matching the identity test in Equals.
        /// </summary>
        public int GetHashCode(object obj) => RuntimeHelpers.GetHashCode(obj);
    }
}
