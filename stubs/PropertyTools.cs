// Stand-in for PropertyTools.DataAnnotations, which no registry here serves: the property-grid
// attributes the configs use, as plain attributes that keep their arguments.
using System;

namespace PropertyTools.DataAnnotations
{
    [AttributeUsage(AttributeTargets.Property)]
    public class CategoryAttribute : Attribute
    {
        public CategoryAttribute(string category) { Category = category; }
        public string Category { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class DisplayNameAttribute : Attribute
    {
        public DisplayNameAttribute(string displayName) { DisplayName = displayName; }
        public string DisplayName { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ReadOnlyAttribute : Attribute
    {
        public ReadOnlyAttribute(bool isReadOnly) { IsReadOnly = isReadOnly; }
        public bool IsReadOnly { get; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class BrowsableAttribute : Attribute
    {
        public BrowsableAttribute(bool browsable) { Browsable = browsable; }
        public bool Browsable { get; }
    }

    /// <summary>Shows the property only while the named property has the given value.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class VisibleByAttribute : Attribute
    {
        public VisibleByAttribute(string propertyName, object value) { PropertyName = propertyName; Value = value; }
        public string PropertyName { get; }
        public object Value { get; }
    }

    /// <summary>Edits the property as a path to an existing file.</summary>
    [AttributeUsage(AttributeTargets.Property)]
    public class InputFilePathAttribute : Attribute
    {
    }
}
