namespace ValneZa
{
    /// <summary>The product's own document.</summary>
    public interface IC3DDocument
    {
        Units GetModelUnits();
    }
}
