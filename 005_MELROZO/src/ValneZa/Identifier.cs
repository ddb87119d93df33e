using System;

namespace ValneZa
{
    /// <summary>The identity of a property: a GUID and a name.</summary>
    public sealed class Identifier
    {
        public Identifier(Guid iGuid, string iName)
        {
            GUID = iGuid;
            Name = iName;
        }

        public Guid GUID { get; }

        public string Name { get; }
    }
}
