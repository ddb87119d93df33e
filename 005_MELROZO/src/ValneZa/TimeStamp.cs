/*
 * Wraps one DateTime behind an interface: Create stores it, and GetDateTime returns it unchanged,
 * its Kind included.
 */
using System;

namespace ValneZa
{
    /// <summary>A point in time (a file's write or publish time).</summary>
    public static partial class TimeStamp
    {
        public interface I
        {
            DateTime GetDateTime();
        }

        public static I Create(DateTime iDateTime)
        {
            return new Concrete(iDateTime);
        }

        private class Concrete : I
        {
            /// <summary>
            /// A DateTime is a value, so the stamp cannot change after Create.
            /// </summary>
            private readonly DateTime mDateTime;

            public Concrete(DateTime iDateTime)
            {
                mDateTime = iDateTime;
            }

            public DateTime GetDateTime()
            {
                return mDateTime;
            }
        }
    }
}
