namespace ValneZa
{
    /// <summary>Where a scan comes from: its file, the file-to-host transform and the host instance.</summary>
    public static partial class ScanSourceFileInfo
    {
        /// <summary>Nothing in this build reads the values back: the object keeps them.</summary>
        public interface I
        {
        }

        public static I Create(string iSourceFileName, FrameTransform.I iTransformFromFileToHost, string iInstanceGuid)
        {
            return new Concrete(iSourceFileName, iTransformFromFileToHost, iInstanceGuid);
        }

        private class Concrete : I
        {
            private readonly string mSourceFileName;
            private readonly FrameTransform.I mTransform;
            private readonly string mInstanceGuid;

            public Concrete(string iSourceFileName, FrameTransform.I iTransform, string iInstanceGuid)
            {
                mSourceFileName = iSourceFileName;
                mTransform = iTransform;
                mInstanceGuid = iInstanceGuid;
            }
        }
    }
}
