/*
 * Extends IHostElement with what the product needs from an item with a mesh: its box, mesh loading
 * in an optional registration frame, names, color and opacity, zooming the camera, and pushing a
 * transform back to the host.
 */
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>A model element of the host (an item with a mesh).</summary>
    public interface IHostModelElement : IHostElement
    {
        BoundingBox BoundingBox { get; }

        TriangleCollection.IndexMesh.IMeshGeometry3D LoadMesh(RegistrationTransform? iFrame = null);

        string GetDisplayName();

        string GetSourceFileName();

        System.Drawing.Color GetColor();

        void SetColor(System.Drawing.Color iColor);

        void RemoveElementColor();

        void SetOpacity(double iOpacity);

        void ZoomTo(Point3D? iCameraOverride = null);

        bool PushTransformToHost(RegistrationTransform iTransform, TriangleCollection.IRO iCachedMesh);
    }
}
