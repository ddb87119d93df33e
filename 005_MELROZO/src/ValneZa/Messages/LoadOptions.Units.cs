namespace ValneZa.Messages
{
    public partial class LoadOptions
    {
        /// <summary>The units the points are loaded in; meters unless set.</summary>
        public Units Units { get; set; } = Units.Meters();
    }
}
