using System;

namespace ValneZa
{
    /// <summary>Shows the progress of a long task in steps; Start before use, Stop (or dispose) at the end.</summary>
    public interface IProgressBar : IDisposable
    {
        bool IsCanceled();

        void Start();

        void Stop();

        /// <summary>One step done.</summary>
        void Update();

        /// <summary>The fraction done, 0 to 1.</summary>
        void Update(double fractionDone);
    }
}
