/*
 * Exposes one Navisworks COM geometry fragment as a host point set. The bounds are taken from the
 * fragment at construction; loading reads the fragment's points with normals through
 * NavisworksUtilities and wraps them in a simple iterator.
 */
using System.Windows.Media.Media3D;

using Autodesk.Navisworks.Api.Interop.ComApi;

using SelriLia;
using ValneZa;
using ValneZa.Messages;

namespace NavisWorksServices
{    
    public class NavisworksPointSet : HostPointSetBase
    {
        private InwOaFragment3 mFragment;
                
        public NavisworksPointSet(InwOaFragment3 fragment) : base(NavisworksUtilities.GetBoundingBox(fragment))
        {
            mFragment = fragment;
        }
                
        /// <summary>
        /// When contracts are on, each loaded point is checked against the bounds from
        /// construction, with a warning for any point outside them. The points are returned either
        /// way.
        /// </summary>
        protected override PointSetLoaded.Iterator.IRO vGetPointSetLoaded()
        {
            PointSetLoaded pointSetLoaded = NavisworksUtilities.LoadPoints(mFragment, this.BoundingBox, LoadOptions.StoreNormals);
            if (CONTRACTS.ON)
            {
                //check each point to see it's inside
                foreach (Point3D pt in pointSetLoaded.GetLocations())
                {
                    if (!this.BoundingBox.Contains(pt))
                    {
                        CONTRACTS.Warn("must contain");
                    }
                }
            }
            return PointSetLoaded.Iterator.CreateSimple(pointSetLoaded);
        }
    }
}
