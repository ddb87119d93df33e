// Stand-in for Leica CloudWorx's .NET interface (LeicaGeosystems.CloudWorx.Interface): the members 006's
// Session, LeicaBoundingBoxCreator and LeicaUtilities call. A session hands out the default factory
// creator (name ""), whose factories are "Clipping" (a clipping from plane equations) and "Project" (a
// project loaded from the bytes of a .cwprj file in the plain point format, see stubs/README.md).
using System;
using RecapStandIn;

namespace LeicaGeosystems.CloudWorx.Interface
{
    public struct CwDouble3D
    {
        public double X, Y, Z;

        public CwDouble3D(double iX, double iY, double iZ)
        {
            X = iX;
            Y = iY;
            Z = iZ;
        }
    }

    public struct CwBox3D
    {
        public CwDouble3D Min, Max;
    }

    public interface ICwSession
    {
        /// <summary>Null for a name other than "" (the default creator).</summary>
        ICwFactoryCreator GetFactoryCreator(string iName);
    }

    public interface ICwFactoryCreator
    {
        /// <summary>"Clipping" gives an ICwClippingFactory, "Project" an ICwProjectFactory, anything else null.</summary>
        object GetFactory(string iName);
    }

    public interface ICwClippingFactory
    {
        /// <summary>One plane per four values (normal X, Y, Z, offset); null unless that is how many there are.</summary>
        ICwClipping CreateFromPlanes(double[] iPlanes);
    }

    public interface ICwProjectFactory
    {
        /// <summary>Null when the bytes hold no scan.</summary>
        ICwProject LoadFromBinary(byte[] iContents);
    }

    public interface ICwProject
    {
        bool ContentsChanged { get; set; }
    }

    public interface ICwClipping
    {
    }

    public static class CwUtils
    {
        public static ICwSession CreateSession()
        {
            return new Session();
        }

        private class Session : ICwSession, ICwFactoryCreator, ICwClippingFactory, ICwProjectFactory
        {
            public ICwFactoryCreator GetFactoryCreator(string iName)
            {
                return iName == "" ? this : null;
            }

            public object GetFactory(string iName)
            {
                return iName == "Clipping" || iName == "Project" ? this : null;
            }

            public ICwClipping CreateFromPlanes(double[] iPlanes)
            {
                return iPlanes == null || iPlanes.Length == 0 || iPlanes.Length % 4 != 0 ? null : new Clipping { Planes = (double[])iPlanes.Clone() };
            }

            public ICwProject LoadFromBinary(byte[] iContents)
            {
                PlainPointScan scan = PlainPointScan.Open(iContents, null);
                return scan == null ? null : new Project { Scan = scan, ContentsChanged = true };
            }
        }

        private class Clipping : ICwClipping
        {
            public double[] Planes;
        }

        private class Project : ICwProject
        {
            public PlainPointScan Scan;
            public bool ContentsChanged { get; set; }
        }
    }
}
