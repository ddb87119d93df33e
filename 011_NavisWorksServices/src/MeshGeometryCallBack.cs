#region Using Directives

using Autodesk.Navisworks.Api.Interop.ComApi;
using ValneZa;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Windows.Media.Media3D;

#endregion Using Directives

namespace NavisWorksServices
{
    /// <summary>
    /// Collects the triangles the host reports through its geometry callback as an unindexed mesh.
    /// Every triangle adds three new vertices, so no vertex is shared and the vertex count is
    /// always three times the triangle count.
    /// </summary>
    public class MeshGeometryCallBack : InwSimplePrimitivesCB
    {
        #region Public Properties

        /// <summary>
        /// Gets or sets the bounding box.
        /// </summary>
        /// <value>The bounding box.</value>
        public ValneZa.BoundingBox BoundingBox
        {
            // The setter is private and no shown code assigns it, so this stays null.
            // SetBoundingBox writes the separate mBoundingBox field instead.
            get;
            private set;
        }

        /// <summary>
        /// Gets the collected vertices.
        /// </summary>
        /// <value>The vertices.</value>
        public List<Point3D> MeshVertices
        {
            get
            {
                // Builds a new list on each read, so callers may change the result without
                // affecting the collected vertices.
                List<Point3D> retVal = new List<Point3D>();

                foreach (VertexPosition aVertexPosition in this.mPointList)
                {
                    retVal.Add(aVertexPosition.Position);
                }

                return retVal;
            }
        }

        /// <summary>
        /// Gets the mesh triangle indices.
        /// </summary>
        /// <value>The mesh triangle indices.</value>
        public List<Int32> MeshTriangleIndices
        {
            get
            {
                // Returns the live list rather than a copy, so changes made by a caller alter the
                // collected mesh.
                return this.mTriangleVertices;
            }
        }

        #endregion Public Properties

        #region Private Fields

        private BoundingBox mBoundingBox;

        /// <summary>
        /// Appended to in arrival order. A vertex's position in this list is the index stored in
        /// mTriangleVertices.
        /// </summary>
        private List<VertexPosition> mPointList;

        /// <summary>
        /// Holds three entries per triangle, each an index into mPointList.
        /// </summary>
        private List<Int32> mTriangleVertices;

        /// <summary>
        /// Starts as the default Matrix3D, which is the identity, until SetTransform is called.
        /// Vertices are transformed as they arrive, so the transform must be set before the
        /// triangles of an instance are reported.
        /// </summary>
        private Matrix3D mTransform;

        #endregion Private Fields

        #region Public Constructors

        /// <summary>
        /// Initializes a new instance of the <see cref="MeshGeometryCallBack"/> class.
        /// </summary>
        public MeshGeometryCallBack()
        {
            this.mPointList = new List<VertexPosition>();
            this.mTriangleVertices = new List<Int32>();
            this.mBoundingBox = null;
        }


        #endregion Public Constructors

        #region Public Methods

        /// <summary>
        /// The output geometry draws a line.
        /// </summary>
        /// <param name="v1">First endpoint.</param>
        /// <param name="v2">Second endpoint.</param>
        public void Line(InwSimpleVertex v1, InwSimpleVertex v2)
        {
            // do not use lines in mesh this time.
        }

        /// <summary>
        /// The output geometry draws a point.
        /// </summary>
        /// <param name="v1">The point.</param>
        public void Point(InwSimpleVertex v1)
        {
            // currently do not collect the points
        }

        /// <summary>
        /// The output geometry draws a point to snap to.
        /// </summary>
        /// <param name="v1">Position of the point.</param>
        public void SnapPoint(InwSimpleVertex v1)
        {
            // do not use snap points in mesh this time.
        }

        /// <summary>
        /// The output geometry draws a triangle.
        /// </summary>
        /// <param name="v1">Vertex 1.</param>
        /// <param name="v2">Vertex 2.</param>
        /// <param name="v3">Vertex 3.</param>
        public void Triangle(InwSimpleVertex v1, InwSimpleVertex v2, InwSimpleVertex v3)
        {
            Point3D vertex1 = NavisworksUtilities.ConvertVertexToPoint3D(v1);
            Point3D vertex2 = NavisworksUtilities.ConvertVertexToPoint3D(v2);
            Point3D vertex3 = NavisworksUtilities.ConvertVertexToPoint3D(v3);

            // transform the vertex ...
            Point3D transformedVertex1 = this.TransformVertex(vertex1);
            Point3D transformedVertex2 = this.TransformVertex(vertex2);
            Point3D transformedVertex3 = this.TransformVertex(vertex3);

            // The indices come back in call order, so a triangle's three indices are consecutive,
            // for example 0, 1, 2 and then 3, 4, 5.
            int index1 = this.AddToPointList(transformedVertex1);
            int index2 = this.AddToPointList(transformedVertex2);
            int index3 = this.AddToPointList(transformedVertex3);
            AddTriangleVertices(index1, index2, index3);
        }

        #endregion Public Methods

        #region Private Methods

        /// <summary>
        /// Adds to triangle vertices.
        /// </summary>
        /// <param name="index1">The index1.</param>
        /// <param name="index2">The index2.</param>
        /// <param name="index3">The index3.</param>
        private void AddTriangleVertices(int index1, int index2, int index3)
        {
            this.mTriangleVertices.Add(index1);
            this.mTriangleVertices.Add(index2);
            this.mTriangleVertices.Add(index3);
        }

        /// <summary>
        /// Adds to point list.
        /// </summary>
        /// <param name="vertex1">The vertex1.</param>
        /// <returns>System.Int32.</returns>
        private int AddToPointList(Point3D vertex1)
        {
            this.mPointList.Add(new VertexPosition(vertex1));
            // This is the index of the entry just added. It assumes the list only grows and
            // nothing is removed.
            return this.mPointList.Count - 1;
        }

        /// <summary>
        /// The DEBUG display of stats.
        /// </summary>
        internal void Display()
        {
            // Integer division by three gives the triangle count, for example 9 indices give 3
            // triangles.
            MessageBox.Show(string.Empty +
                            "Num Triangles : " + ((this.mTriangleVertices.Count )/ 3).ToString() + "\n" +
                            "Num Vertices  : " + this.mPointList.Count.ToString() + "\n"
                            );
        }

        /// <summary>
        /// Sets the transformation to latest instance.
        /// </summary>
        /// <param name="iTransform">The i transform.</param>
        internal void SetTransform(InwLTransform3f iTransform)
        {
            // store as matrix .... 
            this.mTransform = NavisworksUtilities.COMMatrixToMatrix3D(iTransform);
        }

        /// <summary>
        /// Sets a fixed bounding box.
        /// </summary>
        /// <param name="fragment"></param>
        internal void SetBoundingBox(InwOaFragment3 fragment)
        {
            // The fragment argument is not read. The box is built from fixed numbers, so every
            // call gives the same box.
            Point3D aVertex = new Point3D(-298, 348.8, 656);
            Vector3D aVector = new Vector3D(0.59, 24.25, 1.33);
            // The far corner is the base corner plus the offset, which gives (-297.41, 373.05,
            // 657.33).
            Point3D newVertex = Point3D.Add(aVertex, aVector);

            this.mBoundingBox = new BoundingBox(aVertex, newVertex);
        }

        /// <summary>
        /// Transforms the vertex.
        /// </summary>
        /// <param name="vertex1">The vertex1.</param>
        /// <returns>Point3D.</returns>
        private Point3D TransformVertex(Point3D vertex1)
        {
            // transform the vertex, transform matrix in mTransform
            return this.mTransform.Transform(vertex1);
        }
        #endregion Private Methods

        #region Private Classes

        /// <summary>
        /// Class for emulation of struct
        /// </summary>
        private class VertexPosition : IEquatable<VertexPosition>
        {
            #region Public Constructors
            /// <summary>
            /// Initializes a new instance of the <see cref="VertexPosition" /> class.
            /// </summary>
            /// <param name="iPosition">The vertex.</param>
            public VertexPosition(Point3D iPosition)
            {
                this.Position = iPosition;
            }

            #endregion Public Constructors

            #region Public Properties

            /// <summary>
            /// Gets or sets the position.
            /// </summary>
            /// <value>The position.</value>
            public Point3D Position { get; private set; }

            #endregion Public Properties

            #region Public Methods

            /// <summary>
            /// Determines whether the positions are within tolerance of each other.
            /// </summary>
            /// <param name="iOther">The other.</param>
            /// <returns>true if equal, false otherwise.</returns>
            public bool Equals(VertexPosition iOther)
            {
                bool retVal = true;

                if (iOther == null)
                {
                    retVal = false;
                    return retVal;
                }

                double dist = Point3D.Subtract(this.Position, iOther.Position).Length;


                // heuristics ;-)
                double threeEpsilon = 3 * Constants.FloatingPointTolerance;
                // The test is strict, so two points exactly three tolerances apart count as
                // different.
                if (dist < threeEpsilon)
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }

                return retVal;
            }

            #endregion Public Methods
        }

        #endregion Private Classes
    }
}
