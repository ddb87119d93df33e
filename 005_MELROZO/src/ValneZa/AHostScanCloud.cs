/*
 * Base for a scan cloud attached to a host element. The scanner location, units and source file
 * name are fixed at construction. Property reads, writes and removals, and the identifier, are
 * delegated to the host element. Point sets and box queries go through protected abstract hooks,
 * so a subclass supplies the point data, the name, the structured flag and the source file info.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>
    /// A scan around the host element that holds its properties: scanner location, units and
    /// source file; the public members forward to the hooks.
    /// </summary>
    public abstract class AHostScanCloud : IHostScanCloud
    {
        private readonly Point3D mScannerLocation;
        private readonly Units mUnits;
        private readonly string mSourceFileName;

        /// <summary>
        /// The host element is stored as given; every property call later forwards to it, so a null
        /// element would make each of those calls fail.
        /// </summary>
        protected AHostScanCloud(IHostElement iHostElement, Point3D iScannerLocation, Units iUnits, string iSourceFileName)
        {
            HostElement = iHostElement;
            mScannerLocation = iScannerLocation;
            mUnits = iUnits;
            mSourceFileName = iSourceFileName;
        }

        /// <summary>The host element that holds the scan's properties.</summary>
        public IHostElement HostElement { get; }

        /// <summary>
        /// The setter is protected and nothing here assigns it, so it keeps the Frame type's
        /// default until a subclass sets it.
        /// </summary>
        public Frame ScanHeadOrientation { get; protected set; }

        public abstract string Name { get; }

        /// <summary>Null when not known.</summary>
        public abstract bool? IsStructuredScan { get; }

        /// <summary>
        /// Read through the host element on every access rather than stored, so it always matches
        /// the element.
        /// </summary>
        public Guid ElementIdentifier
        {
            get { return HostElement.ElementIdentifier; }
        }

        public Property.Value.IReadOnly GetPropertyValue(Property.Key.I iProperty)
        {
            return HostElement.GetPropertyValue(iProperty);
        }

        public void SetProperty(Property.Key.I iProperty, Property.Value.IReadOnly iValue)
        {
            HostElement.SetProperty(iProperty, iValue);
        }

        public void RemoveProperty(Property.Key.I iProperty)
        {
            HostElement.RemoveProperty(iProperty);
        }

        public Point3D GetScannerLocation()
        {
            return mScannerLocation;
        }

        public Units GetUnits()
        {
            return mUnits;
        }

        public string GetSourceFileName()
        {
            return mSourceFileName;
        }

        public List<IHostPointSet> GetPointSets()
        {
            return vGetPointSets();
        }

        /// <summary>
        /// Whatever the subclass hook returns for the box is passed on unchanged.
        /// </summary>
        public PointSetLoaded.Iterator.IRO TryGetPointQueryWithIn(OrientedBoundingBox iBox)
        {
            return vTryGetPointQueryWithIn(iBox);
        }

        protected abstract List<IHostPointSet> vGetPointSets();

        protected abstract PointSetLoaded.Iterator.IRO vTryGetPointQueryWithIn(OrientedBoundingBox obb);

        protected abstract ScanSourceFileInfo.I vGetScanSourceFileInfo();
    }
}
