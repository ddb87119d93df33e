using System;

namespace ValneZa
{
    /// <summary>A document of the host application (Navisworks) as the product sees it.</summary>
    public interface IHostDocument : IDisposable
    {
    }
}
