using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneZa.Issue.TrackingSystem
{
    /// <summary>
    /// Where the bridges register their tracking systems (a factory each, called when the product
    /// asks for the tracking systems) and hand out the public object over their implementation.
    /// </summary>
    public static class FactoryTrackingSystemInterface
    {
        private static readonly List<Func<I>> sFactories = new List<Func<I>>();

        public static void RegisterTrackingSystemInterface(Func<I> iFactory)
        {
            sFactories.Add(iFactory);
        }

        /// <summary>One tracking system from each registered factory, in the order they registered.</summary>
        public static List<I> CreateRegisteredTrackingSystemInterfaces()
        {
            return sFactories.Select(factory => factory()).ToList();
        }

        /// <summary>
        /// The tracking system iAPI. Its display name and whether its menus come before a session are
        /// for the product's tracker menus, which this build does not hold.
        /// </summary>
        public static I Create(string iDisplayName, APIBase iAPI, bool iAlwaysCreateMenu)
        {
            return iAPI;
        }
    }
}
