namespace ValneZa.Issue.TrackingSystem.ProjectGroup
{
    /// <summary>A level above the projects (a hub, a company).</summary>
    public interface IRO
    {
        string Name { get; }
    }

    public interface I : IRO
    {
    }
}
