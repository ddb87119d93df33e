namespace LeicaBridge
{
    public static partial class LeicaProductVersion
    {
        /// <summary>A CloudWorx version (major, minor, build), compared with others of its kind.</summary>
        public interface IRO : SelriLia.VersionBase.IRO
        {
        }
    }
}
