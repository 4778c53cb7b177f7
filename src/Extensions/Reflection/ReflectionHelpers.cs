using System.Collections.Generic;
using System.Reflection;
using System;

namespace Reflection.Helpers
{
	public static class ReflectionHelpers
	{
		/// <summary>
		/// Recursively search an object's structure (including all public, protected, instance members,
		/// and child classes/structs) for all fields of the given return type. Returns a list of all values
		/// (possibly null) marked with that field type.
		/// </summary>
		/// <typeparam name="TFieldType"></typeparam>
		/// <param name="type"></param>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static List<TFieldType> GetAllFieldValues<TFieldType>(this Type type, object instance)
		{
			List<TFieldType> results = new List<TFieldType>();
			// The search walks the runtime type of instance.
			GetAllFieldValuesRecursiveCall(instance, results);
			return results;
		}

		private static void GetAllFieldValuesRecursiveCall<TFieldType>(object instance, List<TFieldType> results)
		{
			GetAllFieldValuesRecursiveCall(instance, results, new HashSet<object>());
		}

		private static void GetAllFieldValuesRecursiveCall<TFieldType>(object instance, List<TFieldType> results, HashSet<object> visited)
		{
			if (instance == null)
			{
				return;
			}

			Type searchForType = typeof(TFieldType);
			Type instanceType = instance.GetType();
			// Only reference types go into visited, which stops cycles and shared references from
			// being searched twice. Boxed structs are new objects each time, so they are not
			// tracked. visited uses Equals/GetHashCode, so distinct objects that compare equal are
			// searched once.
			if (!instanceType.IsValueType && !visited.Add(instance))
			{
				return;
			}
			// These flags include inherited public and protected fields but not private fields
			// declared on base classes.
			foreach (FieldInfo field in instanceType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
			{
				// The declared field type must match exactly. Subclass- or interface-typed fields
				// are not collected, and matched fields are not searched further.
				if (field.FieldType == searchForType)
				{
					// The value may be null, and for a struct field it is a boxed copy.
					results.Add((TFieldType)field.GetValue(instance));
				}
				else if (field.FieldType.IsClass || (field.FieldType.IsValueType && !field.FieldType.IsPrimitive && field.FieldType != instanceType))
				{
					// Most "raw types" (value types) like ints are considered value types that are not classes and therefore
					// leaf nodes of the underlying object tree. If an object is not a value type, then it must be a class
					// or struct, in which case we recursively search it if it isn't a primitive type or something already being searched.
					GetAllFieldValuesRecursiveCall(field.GetValue(instance), results, visited);
				}
			}
		}

		/// <summary>
		/// Recursively search an object's structure (including all public, protected, instance members,
		/// and child classes/structs) for all fields of the given return type. Returns a list paths for
		/// instances of TFieldType
		/// </summary>
		/// <typeparam name="TFieldType"></typeparam>
		/// <param name="type"></param>
		/// <param name="instance"></param>
		/// <returns></returns>
		public static List<string> GetAllFieldPaths<TFieldType>(this Type type, object instance)
		{
			List<string> results = new List<string>();
			// An empty base path lets top-level fields appear without a leading dot.
			GetAllFieldPathsRecursiveCall<TFieldType>(instance, results, "", new HashSet<object>());
			return results;
		}

		private static void GetAllFieldPathsRecursiveCall<TFieldType>(object instance, List<string> results, string basePath, HashSet<object> visited)
		{
			if (instance == null)
			{
				return;
			}

			// Unlike the value search, this also tracks boxed structs. Default struct equality
			// compares contents, so a second struct with equal contents elsewhere is skipped.
			if (visited.Contains(instance))
			{
				return;
			}
			visited.Add(instance);

			Type searchForType = typeof(TFieldType);
			Type instanceType = instance.GetType();

			// If our instance is an array, we want to traverse all of the array elements. 
			if (instanceType.IsArray)
			{
				// Produces Unity SerializedProperty-style paths, so a field "items" gives
				// "items.Array.data[2]".
				string arrayPath = string.Join(".", basePath, "Array", "data");

				Array instanceArray = (Array)instance;
				Type elementType = instanceType.GetElementType();

				// Null elements still advance index, so indices match array positions. A
				// multidimensional array is walked in row-major order, so the index is the
				// flattened position.
				int index = 0;
				foreach (object arrayElement in instanceArray)
				{
					if (arrayElement == null)
					{
						index++;
						continue;
					}
					string indexedArrayPath = string.Format("{0}[{1}]", arrayPath, index);
					// Matching uses the declared element type, not each element's runtime type.
					if (elementType == searchForType)
					{
						results.Add(indexedArrayPath);
					}
					else if (elementType.IsClass || (elementType.IsValueType && !elementType.IsPrimitive && elementType != instanceType))
					{
						// Most "raw types" (value types) like ints are considered value types that are not classes and therefore
						// leaf nodes of the underlying object tree. If an object is not a value type, then it must be a class
						// or struct, in which case we recursively search it if it isn't a primitive type or something already being searched.
						GetAllFieldPathsRecursiveCall<TFieldType>(arrayElement, results, indexedArrayPath, visited);
					}
					index++;
				}
			}
			// If our instance is any other type of collection, that means that the element type is likely going to vary per index.
			// We therefore need to pull the instance type for each index to determine what to do
			else if (instance is System.Collections.ICollection)
			{
				// Any ICollection, such as a List, gets the same Array.data path form as arrays.
				// For a Dictionary, the elements are KeyValuePair structs in enumeration order.
				string collectionPath = string.Join(".", basePath, "Array", "data");

				var instanceCollection = instance as System.Collections.ICollection;

				int index = 0;
				foreach(var element in instanceCollection)
				{
					if (element == null)
					{
						index++;
						continue;
					}
					// Unlike the array branch, the runtime type of each element decides matching
					// and recursion.
					Type elementType = element.GetType();
					string indexedCollectionPath = string.Format("{0}[{1}]", collectionPath, index);
					if (elementType == searchForType)
					{
						results.Add(indexedCollectionPath);
					}
					else if (elementType.IsClass || (elementType.IsValueType && !elementType.IsPrimitive && elementType != instanceType))
					{
						// Most "raw types" (value types) like ints are considered value types that are not classes and therefore
						// leaf nodes of the underlying object tree. If an object is not a value type, then it must be a class
						// or struct, in which case we recursively search it if it isn't a primitive type or something already being searched.
						GetAllFieldPathsRecursiveCall<TFieldType>(element, results, indexedCollectionPath, visited);
					}
					index++;
				}
			}
			else
			{
				// All other types discussed above also get their fields searched if they are marked with this type, are a class or a struct,
				// or are not an instance of the same type as our instance. (This means that private references will be published if they
				// are not marked with the type in question, but also means that recursive relationships must exist at a level above the instance type
				// for path resolution to function properly.
				//
				// However, if our Type T instance has a size 1 array of itself, we currently handle that because the fields at the end of the path
				// reference type T, and the final FieldInfo is the array of Type T. Should we start running into issues with recursion, we can add a
				// parameter to decide whether an instance should be traversed below a certain depth and an unrecursive method will be greatly preferred
				foreach (FieldInfo field in instanceType.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
				{
					// Nested fields join with dots, for example "stats.health".
					string pathWithField = string.IsNullOrEmpty(basePath) ? field.Name : string.Join(".", basePath, field.Name);
					if (field.FieldType == searchForType)
					{
						results.Add(pathWithField);
					}
					else if (field.FieldType.IsClass || (field.FieldType.IsValueType && !field.FieldType.IsPrimitive && field.FieldType != instanceType))
					{
						// Most "raw types" (value types) like ints are considered value types that are not classes and therefore
						// leaf nodes of the underlying object tree. If an object is not a value type, then it must be a class
						// or struct, in which case we recursively search it if it isn't a primitive type or something already being searched.
						GetAllFieldPathsRecursiveCall<TFieldType>(field.GetValue(instance), results, pathWithField, visited);
					}
				}
			}
		}
	}
}
