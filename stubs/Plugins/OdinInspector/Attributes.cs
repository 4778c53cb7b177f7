// Stand-in for Odin Inspector (Sirenix.OdinInspector): inspector attributes, which change nothing at run time, and the dropdown list.
using System;
using System.Collections.Generic;

namespace Sirenix.OdinInspector
{
    /// <summary>
    /// These constructors drop their arguments, which Odin's attributes keep in public fields.
    /// </summary>
    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TabGroupAttribute : Attribute
    {
        public TabGroupAttribute(string tab)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public class TitleAttribute : Attribute
    {
        public TitleAttribute(string title)
        {
        }
    }

    [AttributeUsage(AttributeTargets.All)]
    public class HideLabelAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class ButtonAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.All)]
    public class ValueDropdownAttribute : Attribute
    {
        public ValueDropdownAttribute(string valuesGetter)
        {
        }
    }

    public struct ValueDropdownItem<T>
    {
        public string Text;
        public T Value;

        public ValueDropdownItem(string text, T value)
        {
            Text = text;
            Value = value;
        }
    }

    public class ValueDropdownList<T> : List<ValueDropdownItem<T>>
    {
        public void Add(string text, T value) => Add(new ValueDropdownItem<T>(text, value));
    }
}
