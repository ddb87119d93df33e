// Stand-in for the Navisworks host API (Autodesk.Navisworks.Api): item properties as the .NET side sees
// them. They are read from the item's attributes each time, so what the COM side writes
// (ComApi.cs, SetUserDefined) shows up here.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Autodesk.Navisworks.Api.ComApi;

namespace Autodesk.Navisworks.Api
{
    /// <summary>A property value: a display string, a double, an Int32, a Boolean, a date/time or a point.</summary>
    public class VariantData
    {
        readonly object mValue;

        public VariantData(string value) { mValue = value; }

        internal VariantData(object value) { mValue = value; }

        public static VariantData FromDouble(double value) => new VariantData((object)value);
        public static VariantData FromInt32(int value) => new VariantData((object)value);
        public static VariantData FromBoolean(bool value) => new VariantData((object)value);

        public bool IsDisplayString => mValue is string;
        /// <summary>
        /// This is true only for a boxed double in this stub, unlike Navisworks, where IsAnyDouble
        /// also covers the length, area, volume and angle double kinds that this stub's VariantData
        /// cannot hold.
        /// </summary>
        public bool IsAnyDouble => mValue is double;
        public bool IsInt32 => mValue is int;
        public bool IsBoolean => mValue is bool;
        public bool IsDateTime => mValue is DateTime;
        public bool IsPoint3D => mValue is Point3D;

        public string ToDisplayString() => mValue as string;
        public double ToAnyDouble() => (double)mValue;
        public int ToInt32() => (int)mValue;
        public bool ToBoolean() => (bool)mValue;
        public DateTime ToDateTime() => (DateTime)mValue;
        public Point3D ToPoint3D() => (Point3D)mValue;

        public override string ToString()
        {
            if (mValue is Point3D p)
                return string.Format(CultureInfo.InvariantCulture, "{0} {1} {2}", p.X, p.Y, p.Z);
            return Convert.ToString(mValue, CultureInfo.InvariantCulture);
        }
    }

    public class DataProperty
    {
        internal DataProperty(string name, string displayName, VariantData value)
        {
            Name = name;
            DisplayName = displayName;
            Value = value;
        }

        public string Name { get; }
        public string DisplayName { get; }
        public VariantData Value { get; }
    }

    public class PropertyCategory
    {
        internal PropertyCategory(ComAttribute attribute)
        {
            Name = attribute.Name;
            DisplayName = attribute.ClassUserName;
            Properties = attribute.Items.Select(p => new DataProperty(p.name, p.UserName, new VariantData(p.value))).ToList();
        }

        public string Name { get; }
        public string DisplayName { get; }
        public IList<DataProperty> Properties { get; }
    }

    public class PropertyCategoryCollection : IEnumerable<PropertyCategory>
    {
        readonly List<PropertyCategory> mCategories;

        internal PropertyCategoryCollection(IEnumerable<ComAttribute> attributes)
        {
            mCategories = attributes.Select(a => new PropertyCategory(a)).ToList();
        }

        /// <summary>First property with these internal names, or null.</summary>
        public DataProperty FindPropertyByName(string categoryName, string propertyName) =>
            mCategories.Where(c => c.Name == categoryName).SelectMany(c => c.Properties).FirstOrDefault(p => p.Name == propertyName);

        /// <summary>First property with these display names, or null.</summary>
        public DataProperty FindPropertyByDisplayName(string categoryDisplayName, string propertyDisplayName) =>
            mCategories.Where(c => c.DisplayName == categoryDisplayName).SelectMany(c => c.Properties).FirstOrDefault(p => p.DisplayName == propertyDisplayName);

        public IEnumerator<PropertyCategory> GetEnumerator() => mCategories.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
