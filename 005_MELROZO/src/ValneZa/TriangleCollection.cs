/*
 * Turns an index mesh into a list of triangles: Create reads every three consecutive indices as
 * one triangle and looks their corners up in Positions. IndexMesh gives the mesh shape, which
 * starts with empty lists that a caller may replace through the setters.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Media.Media3D;

namespace ValneZa
{
    /// <summary>The triangles of a mesh.</summary>
    public static partial class TriangleCollection
    {
        public interface IRO
        {
            IList<Triangle.IRO> List { get; }
        }

        /// <summary>The mesh's triangles, three indices each; frozen, the list cannot change.</summary>
        public static IRO Create(IndexMesh.IMeshGeometry3D iMesh, bool freeze)
        {
            var triangles = new List<Triangle.IRO>();
            // A null mesh, or null Positions or TriangleIndices, gives an empty collection rather
            // than an error.
            if (iMesh != null && iMesh.Positions != null && iMesh.TriangleIndices != null)
            {
                IList<int> indices = iMesh.TriangleIndices;
                // The i + 2 test drops a trailing partial triangle: 7 indices give the triangles
                // starting at 0 and 3, and index 6 is skipped.
                for (int i = 0; i + 2 < indices.Count; i += 3)
                {
                    triangles.Add(Triangle.Create(iMesh.Positions[indices[i]], iMesh.Positions[indices[i + 1]], iMesh.Positions[indices[i + 2]]));
                }
            }
            // When frozen, the list is wrapped read-only, so adding to it throws; otherwise the
            // caller gets the list itself and may change it.
            return new Concrete(freeze ? (IList<Triangle.IRO>)new ReadOnlyCollection<Triangle.IRO>(triangles) : triangles);
        }

        private class Concrete : IRO
        {
            public Concrete(IList<Triangle.IRO> iList)
            {
                List = iList;
            }

            public IList<Triangle.IRO> List { get; }
        }

        /// <summary>A mesh as positions and triangle indices into them.</summary>
        public static partial class IndexMesh
        {
            public interface IMeshGeometry3D
            {
                IList<Point3D> Positions { get; set; }

                IList<int> TriangleIndices { get; set; }
            }

            /// <summary>An empty mesh.</summary>
            public static IMeshGeometry3D Create()
            {
                return new Concrete();
            }

            private class Concrete : IMeshGeometry3D
            {
                public IList<Point3D> Positions { get; set; } = new List<Point3D>();

                public IList<int> TriangleIndices { get; set; } = new List<int>();
            }
        }
    }
}
