using SelriLia;

namespace ValneZa
{
    /// <summary>A dialog of the product; the menus and items in it carry its Id as their dialog name.</summary>
    public static class DialogViewModel
    {
        public interface I : DialogItemViewModel.I
        {
        }
    }
}
