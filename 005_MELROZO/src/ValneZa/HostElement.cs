using System;
using ManagedValneZa;

namespace ValneZa
{
    /// <summary>
    /// A host object with properties. Its GUID lives in the GUID property (GuidPropertyIdentifier):
    /// the first read takes it from there, or makes a new one and stores it there, and reports the
    /// GUID once through NotifyFirstTimeGuidHasBeenEncountered.
    /// </summary>
    public abstract class HostElement : IHostElement
    {
        /// <summary>
        /// Model and PointCloud are registered, Mesh and pointCloud read: each pair is one value.
        /// </summary>
        public enum GeometryType
        {
            Model = 0,
            Mesh = Model,
            PointCloud = 1,
            pointCloud = PointCloud,
        }

        /// <summary>The property that holds an element's GUID.</summary>
        public static readonly Identifier GuidPropertyIdentifier = new Identifier(new Guid("6f0c2d4e-3b1a-4c8e-9a57-0d2e8b41c7a3"), "GUID");

        private bool mGuidHasBeenEncountered;

        public Guid ElementIdentifier
        {
            get
            {
                Property.Key.I key = ApplicationController.SingletonInstance.GetProperty(GuidPropertyIdentifier);
                Property.Value.IReadOnly value = GetPropertyValue(key);
                Guid guid;
                bool newGuidWasGenerated = false;
                if (value == null || !Guid.TryParse(value.ToString(), out guid))
                {
                    guid = Guid.NewGuid();
                    SetProperty(key, Property.Value.CreateFrom(guid.ToString(), key));
                    newGuidWasGenerated = true;
                }

                if (!mGuidHasBeenEncountered)
                {
                    mGuidHasBeenEncountered = true;
                    NotifyFirstTimeGuidHasBeenEncountered(guid, newGuidWasGenerated);
                }
                return guid;
            }
        }

        public abstract Property.Value.IReadOnly GetPropertyValue(Property.Key.I property);

        public abstract void RemoveProperty(Property.Key.I property);

        public abstract void SetProperty(Property.Key.I property, Property.Value.IReadOnly value);

        /// <summary>Called the first time this element's GUID is read.</summary>
        protected virtual void NotifyFirstTimeGuidHasBeenEncountered(Guid iGuid, bool iNewGuidWasGenerated)
        {
        }

        /// <summary>An element's notification with the geometry type bound in; null stays null.</summary>
        public static Action<Guid, IHostElement, bool> Notify(GeometryType iType, Action<Guid, IHostElement, GeometryType, bool> iNotify)
        {
            if (iNotify == null)
            {
                return null;
            }
            return (guid, element, newGuidWasGenerated) => iNotify(guid, element, iType, newGuidWasGenerated);
        }

        /// <summary>True when the stream was written with element fingerprints.</summary>
        public static bool CheckReaderFormatIncludeFingerPrintCheck(SelriLia.MELROZOStream.Input.IRO iReader)
        {
            return iReader.FormatIncludes(ManagedFileVersionId.ADDED_FINGERPRINTCHECK);
        }
    }
}
