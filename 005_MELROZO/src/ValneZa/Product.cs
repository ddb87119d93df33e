namespace ValneZa
{
    /// <summary>The running product (application state the core hands around).</summary>
    public static partial class Product
    {
        public interface IRO
        {
        }

        public interface I : IRO
        {
        }
    }
}
