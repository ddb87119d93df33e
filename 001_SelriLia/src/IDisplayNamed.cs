namespace SelriLia
{
    ///<summary>The interface for an object that has a display name.</summary>
    public interface IDisplayNamed
    {
        ///<summary>The user-visible name represented by this object.</summary>
        string DisplayName { get; }
    }
}
