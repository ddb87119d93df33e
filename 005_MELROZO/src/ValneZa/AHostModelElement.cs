/*
 * Wraps a host element behind the IHostModelElement surface. The identifier and the property
 * reads, writes and removals go straight to the wrapped element. Geometry, display name, colour,
 * opacity, zoom and transform calls forward to abstract hooks that each subclass implements for
 * its host. Subclasses hand the element to the constructor and reach it later through
 * mHostElement.
 */
using System;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>
    /// A model element around the host element that holds its properties; the public members
    /// forward to the hooks.
    /// </summary>
    public abstract class AHostModelElement : IHostModelElement
    {
        /// <summary>
        /// Set once by the constructor; the identifier and property members read it on every call,
        /// and the base adds no caching or checks of its own.
        /// </summary>
        protected readonly IHostElement mHostElement;

        /// <summary>
        /// The element is stored as given, so a null element makes the identifier and property
        /// members throw on first use.
        /// </summary>
        protected AHostModelElement(IHostElement iHostElement)
        {
            mHostElement = iHostElement;
        }

        public Guid ElementIdentifier
        {
            // Read from the host element on each access, so it always reflects the element's
            // current identifier.
            get { return mHostElement.ElementIdentifier; }
        }

        public Property.Value.IReadOnly GetPropertyValue(Property.Key.I iProperty)
        {
            return mHostElement.GetPropertyValue(iProperty);
        }

        public void SetProperty(Property.Key.I iProperty, Property.Value.IReadOnly iValue)
        {
            mHostElement.SetProperty(iProperty, iValue);
        }

        public void RemoveProperty(Property.Key.I iProperty)
        {
            mHostElement.RemoveProperty(iProperty);
        }

        /// <summary>The element's world box; null when the host object is gone.</summary>
        public BoundingBox BoundingBox
        {
            // The hook computes the box anew on every read, so callers that need a stable box
            // should keep the result.
            get { return vDefineBoundingBox(); }
        }

        /// <summary>The mesh in world coordinates, moved by iFrame when one is given.</summary>
        public TriangleCollection.IndexMesh.IMeshGeometry3D LoadMesh(RegistrationTransform? iFrame = null)
        {
            return vLoadMesh(iFrame);
        }

        public string GetDisplayName()
        {
            return vGetDisplayName();
        }

        public string GetSourceFileName()
        {
            return pvGetSourceFileName();
        }

        public System.Drawing.Color GetColor()
        {
            return pvGetColor();
        }

        public void SetColor(System.Drawing.Color iColor)
        {
            pvSetColor(iColor);
        }

        public void RemoveElementColor()
        {
            pvRemoveElementColor();
        }

        /// <summary>1 is opaque, 0 invisible.</summary>
        public void SetOpacity(double iOpacity)
        {
            // The value reaches the hook without any range check, so values outside 0 to 1 are
            // left to the subclass.
            vSetOpacity(iOpacity);
        }

        public void ZoomTo(Point3D? iCameraOverride = null)
        {
            pvZoomTo(iCameraOverride);
        }

        /// <summary>Places the element in the host by the registration; false when it cannot.</summary>
        public bool PushTransformToHost(RegistrationTransform iTransform, TriangleCollection.IRO iCachedMesh)
        {
            return vPushTransformToHost(iTransform, iCachedMesh);
        }

        /// <summary>
        /// The hook's default matches the public LoadMesh default, so a call with no frame reaches
        /// the hook as null.
        /// </summary>
        protected abstract TriangleCollection.IndexMesh.IMeshGeometry3D vLoadMesh(RegistrationTransform? frame = default(RegistrationTransform?));

        protected abstract string vGetDisplayName();

        protected abstract string pvGetSourceFileName();

        protected abstract System.Drawing.Color pvGetColor();

        protected abstract void pvSetColor(System.Drawing.Color iStatusColor);

        protected abstract void pvRemoveElementColor();

        protected abstract void vSetOpacity(double opacity);

        protected abstract void pvZoomTo(Point3D? iCameraOverride);

        protected abstract BoundingBox vDefineBoundingBox();

        protected abstract bool vPushTransformToHost(RegistrationTransform value, TriangleCollection.IRO cachedMesh);
    }
}
