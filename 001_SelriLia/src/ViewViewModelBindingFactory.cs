using SelriLia;

namespace SelriLia
{
    /// <summary>
    /// This namespace puts all the code associated with View-View Model Bindings(the C# of MVVM) into one place.
    /// </summary>
    public static partial class ViewViewModelBindingFactory
    {
        /// <summary>
        /// The factory interface for the ViewViewModelBinding factory
        /// </summary>
        public interface I : IRO
        {
            /// <summary>Create a new executable submenu binding</summary>
            /// <param name="iExecutableSubMenu">the executable submenu</param>
            /// <returns>a new ViewViewModelBinding.I</returns>
            ViewViewModelBinder.I CreateExecutableSubMenuBinding(DialogItemViewModel.I iExecutableSubMenu);

            /// <summary>Create a normal binding for a viewmodel</summary>
            /// <param name="iSubMenu">a normal submenu</param>
            /// <returns>a new ViewViewModelBinding.I</returns>
            ViewViewModelBinder.I CreateSubMenuBinding(DialogItemViewModel.I iSubMenu);

            /// <summary>Create a binding for an executable item</summary>
            /// <param name="iExecutableItem">the executable item</param>
            /// <returns>a new ViewViewModelBinding</returns>
            ViewViewModelBinder.I CreateExecutableItemViewModelBinding(DialogItemViewModel.I iExecutableItem);

            /// <summary>
            /// Create a ViewViewModel binding for the checkboxlist
            /// </summary>
            /// <returns>The ViewViewModelBinder if this was a success, else null.</returns>
            ViewViewModelBinder.I CreateCheckedBoxListViewModelBinding();

            /// <summary>
            /// My checkbox menu item
            /// </summary>
            /// <returns>The checkbox binding.</returns>
            ViewViewModelBinder.I CreateCheckedBoxModelBinding();

            /// <summary>
            /// Binding for a plain menu item view model, which is taken up front, unlike the
            /// checkbox factories. In Base every Create method forwards straight to its protected
            /// v-method, so the derived factory decides which binder is built and what happens with
            /// a null view model.
            /// </summary>
            ViewViewModelBinder.I CreateMenuItemViewModelBinding(DialogItemViewModel.I iMenuItemViewModel);
        }
    }
}
