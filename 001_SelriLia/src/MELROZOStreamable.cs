namespace SelriLia
{
    /// <summary>
    /// This namespace puts the functionality that makes something streamable into c# code in one place.
    /// </summary>
    public static class MELROZOStreamable
    {
        /// <summary>
        /// The interface for objects that can be streamed to and from disk.
        /// </summary>
        public interface I
        {
            /// <summary>
            /// streams the object out to a writer.
            /// </summary>
            /// <param name="writer">the writer</param>
            void StreamTo(MELROZOStream.Output.IRO writer);
        }
    }
}
