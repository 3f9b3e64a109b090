using System;

namespace ZalleLor.DotNet.XPSetup
{
    // Names the database column that a property is read from, where it differs from the property's name
    [AttributeUsage(AttributeTargets.Property)]
    public class ColumnNameAttribute : Attribute
    {
        public ColumnNameAttribute(string value)
        {
            Value = value;
        }

        /// <summary>
        /// Read in place of the property's name; the constructor stores the value as given, with no
        /// check.
        /// </summary>
        public string Value { get; }
    }

    // Marks a property that is not read from the database
    [AttributeUsage(AttributeTargets.Property)]
    public class NoDbFieldAttribute : Attribute
    {
    }
}
