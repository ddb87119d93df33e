namespace SelriLia
{
    /// <summary>
    /// A ViewModel is an abstract concept.  Use it to create a model that can be updated to implement your own 
    /// models independent of your view frameworks.
    /// Keep the Model and view apart, the ViewModel is a model but we should be able to update it often without
    /// updating our view.
    /// </summary>
    public static partial class DialogItemViewModel
    {
    }
}
