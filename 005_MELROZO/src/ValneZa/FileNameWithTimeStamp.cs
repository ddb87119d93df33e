/*
 * Pairs a file name with its time stamp in an immutable holder. Create stores both values as
 * given, and the getters return those same references.
 */
namespace ValneZa
{
    /// <summary>A file with its time stamp.</summary>
    public static partial class FileNameWithTimeStamp
    {
        public interface IReadOnly
        {
            string GetFileName();

            TimeStamp.I GetTimeStamp();
        }

        public interface I : IReadOnly
        {
        }

        public static I Create(string iFileName, TimeStamp.I iTimeStamp)
        {
            return new Concrete(iFileName, iTimeStamp);
        }

        private class Concrete : I
        {
            private readonly string mFileName;
            private readonly TimeStamp.I mTimeStamp;

            public Concrete(string iFileName, TimeStamp.I iTimeStamp)
            {
                mFileName = iFileName;
                mTimeStamp = iTimeStamp;
            }

            public string GetFileName()
            {
                return mFileName;
            }

            public TimeStamp.I GetTimeStamp()
            {
                return mTimeStamp;
            }
        }
    }
}
