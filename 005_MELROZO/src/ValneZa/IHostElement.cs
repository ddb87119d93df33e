using System;

namespace ValneZa
{
    /// <summary>An object of the host application (a model item or a scan) as the product sees it.</summary>
    public interface IHostElement
    {
        /// <summary>The element's GUID, kept in its GUID property (see HostElement.GuidPropertyIdentifier).</summary>
        Guid ElementIdentifier { get; }

        Property.Value.IReadOnly GetPropertyValue(Property.Key.I iProperty);

        void SetProperty(Property.Key.I iProperty, Property.Value.IReadOnly iValue);

        void RemoveProperty(Property.Key.I iProperty);
    }
}
