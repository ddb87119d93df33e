/*
 * Keeps one lazily created CloudWorx session and offers two operations on it. OpenProject reads a
 * whole project file into memory and hands the bytes to the session's project factory.
 * CreateClippingConstraint turns a bounding box's planes into a clipping object from the clipping
 * factory. Both first look up a factory creator and a named factory, and they return null when
 * either one is missing.
 */
using ValneZa;
using LeicaGeosystems.CloudWorx.Interface;
using System;
using System.Collections.Generic;
using System.IO;

namespace LeicaBridge
{
    /// <summary>
    /// This is a shit fugly way to share really basic crap.  But it will do the job.
    /// </summary>
    internal static partial class Session
    {
        private static Session.I sSingleton;

        ///////////////////////////////////////////////////////////////////////////////
        internal static I GetSingleton()
        {
            // Created on the first request and never replaced; creating it opens the CloudWorx
            // session, so no session exists until something asks for one.
            if (sSingleton == null)
            {
                sSingleton = new Concrete();
            }
            return sSingleton;
        }

        ///////////////////////////////////////////////////////////////////////////////
        /// <summary>
        /// This is a way to access the global environment which exists in here.
        /// </summary>
        private class Concrete
            : Session.I
        {
            //------------------------------------------------------------------------------
            //
            //                             CONSTRUCTOR
            //
            //------------------------------------------------------------------------------
            #region CONSTRUCTOR
            public Concrete()
            {
                mSession =  LeicaGeosystems.CloudWorx.Interface.CwUtils.CreateSession();
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PUBLIC
            //
            //------------------------------------------------------------------------------
            #region PUBLIC

            public ICwClipping CreateClippingConstraint(BoundingBox iBoundingBox)
            {
                ICwFactoryCreator clippingCreator = mSession.GetFactoryCreator("");
                if (clippingCreator == null)
                {
                    SelriLia.CONTRACTS.Fail("creator is null");
                    return null;
                }
                
                // The cast throws InvalidCastException if the named factory has another type; a
                // null result passes the cast and is handled below.
                ICwClippingFactory clippingFactory = (ICwClippingFactory)clippingCreator.GetFactory("Clipping");
                if(clippingFactory == null)
                {
                    SelriLia.CONTRACTS.Fail("factory is null");
                    return null;
                }


                // Each plane adds four numbers, normal X, Y and Z followed by the offset, so a box
                // with six planes gives an array of 24 values in plane order.
                var planes = iBoundingBox.GetBoundingPlanes();

                var list = new List<Double>();
                foreach (var plane in planes)
                {
                    var normal = plane.Normal;
                    var offset = plane.GetPlaneEquationOffset(true);
                    var X = normal.X;
                    var Y = normal.Y;
                    var Z = normal.Z;
                    var A = offset;
                    list.Add(X);
                    list.Add(Y);
                    list.Add(Z);
                    list.Add(A);
                }
                var value = clippingFactory.CreateFromPlanes(list.ToArray());
                SelriLia.CONTRACTS.Assert(value != null, "should not be null here");
                return value;
            }

            public ICwProject OpenProject(String iFilename)
            {
                SelriLia.CONTRACTS.Assert(String.IsNullOrWhiteSpace(iFilename) == false, "invalid string");
                ICwFactoryCreator projectCreator = mSession.GetFactoryCreator("");
                if (projectCreator == null)
                {
                    SelriLia.CONTRACTS.Fail("creator is null");
                    return null;
                }

                var lProjectFactory = (ICwProjectFactory)projectCreator.GetFactory("Project");

                if (lProjectFactory == null)
                {
                    SelriLia.CONTRACTS.Fail("projectFactory is null");
                    return null;
                }
                
                ICwProject project = null;
                // Opened read-only with FileShare.Read, so other readers can keep the file open at
                // the same time.
                using (Stream stream = new FileStream(iFilename, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    // The buffer holds the whole file, because the factory loads a project from
                    // one byte array.
                    int length = (int)stream.Length;

                    using (var reader = new BinaryReader(stream))
                    {
                        byte[] rawObject = new byte[length];

                        // Read binary data from the file
                        reader.Read(rawObject, 0, length);

                        // A null project returns early, before ContentsChanged is set.
                        project = lProjectFactory.LoadFromBinary(rawObject);

                        if(project == null)
                        {
                            return null;
                        }

                        // Marks the newly loaded project as unchanged.
                        project.ContentsChanged = false;
                    }
                }
                SelriLia.CONTRACTS.Assert(project != null, "must be defined");
                return project;
            }

            #endregion

            //------------------------------------------------------------------------------
            //
            //                             PRIVATE DATA
            //
            //------------------------------------------------------------------------------
            #region PRIVATE DATA

            private ICwSession mSession;
            #endregion
        }

        ///////////////////////////////////////////////////////////////////////////////
        public interface I : IRO
        {
            /// <summary>
            /// Implemented by Concrete above; both calls return null when a factory cannot be
            /// obtained.
            /// </summary>
            ICwClipping CreateClippingConstraint(BoundingBox iBoundingBox);
            ICwProject OpenProject(String iFilename);
        }
        
    }
}
