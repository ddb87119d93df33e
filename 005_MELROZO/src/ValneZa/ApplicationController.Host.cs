using System;
using System.Collections.Generic;
using System.Drawing;

namespace ValneZa
{
    public partial class ApplicationController
    {
        private static ApplicationController sSingletonInstance;

        /// <summary>The properties the product knows, by their GUID.</summary>
        private readonly Dictionary<Guid, Property.Key.I> mProperties = new Dictionary<Guid, Property.Key.I>
        {
            { HostElement.GuidPropertyIdentifier.GUID, Property.Key.Create(HostElement.GuidPropertyIdentifier) },
        };

        /// <summary>The running controller, made on first use.</summary>
        public static ApplicationController SingletonInstance
        {
            get
            {
                if (sSingletonInstance == null)
                {
                    sSingletonInstance = new ApplicationController();
                }
                return sSingletonInstance;
            }
        }

        /// <summary>The colour of scan points that come without one.</summary>
        public Color DefaultPointColor
        {
            get { return Color.White; }
        }

        /// <summary>The property with this GUID; null when the product does not know it.</summary>
        public Property.Key.I GetProperty(Guid iPropertyGuid)
        {
            Property.Key.I property;
            mProperties.TryGetValue(iPropertyGuid, out property);
            return property;
        }

        public Property.Key.I GetProperty(Identifier iPropertyIdentifier)
        {
            return GetProperty(iPropertyIdentifier.GUID);
        }

        /// <summary>Ends this controller (the host is closing); the next use makes a new one.</summary>
        public void Close()
        {
            if (sSingletonInstance == this)
            {
                sSingletonInstance = null;
            }
        }
    }
}
