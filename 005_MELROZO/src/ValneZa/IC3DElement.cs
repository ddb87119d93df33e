using System;

namespace ValneZa
{
    /// <summary>An element of the product's own document.</summary>
    public interface IC3DElement
    {
        /// <summary>The GUID of the host element it stands for.</summary>
        Guid ElementIdentifier { get; }
    }
}
