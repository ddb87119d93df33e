/*
 * Implements the binding factory interface by forwarding each public Create method to a matching
 * protected abstract hook, so a concrete factory only has to supply the hooks. Four hooks receive
 * the view model the binding is for; the two checked-box hooks take none.
 */
namespace SelriLia
{
    /// <summary>
    /// This namespace puts all the code associated with View-View Model Bindings(the C# of MVVM) into one place.
    /// </summary>
    public static partial class ViewViewModelBindingFactory
    {
        public abstract class Base : I
        {
            /// <summary>
            /// The view model is passed through unchanged. DialogItemViewModel.Base.CreateBinding
            /// attaches it to the returned binding through SetViewModel once its subclass has
            /// obtained one.
            /// </summary>
            protected abstract ViewViewModelBinder.I vCreateMenuItemViewModelBinding(DialogItemViewModel.I iMenuItemViewModel);

            protected abstract ViewViewModelBinder.I vCreateCheckedBoxListViewModelBinding();

            protected abstract ViewViewModelBinder.I vCreateExecutableItemViewModelBinding(DialogItemViewModel.I iExecutableItem);

            protected abstract ViewViewModelBinder.I vCreateExecutableSubMenuBinding(DialogItemViewModel.I iExecutableSubMenu);

            protected abstract ViewViewModelBinder.I vCreateSubMenuBinding(DialogItemViewModel.I iSubMenu);

            protected abstract ViewViewModelBinder.I vCreateCheckedBoxModelBinding();

            /// <summary>
            /// The checked-box bindings get no view model at creation, so they depend on a later
            /// SetViewModel call to have one.
            /// </summary>
            public ViewViewModelBinder.I CreateCheckedBoxListViewModelBinding()
            {
                return vCreateCheckedBoxListViewModelBinding();
            }

            public ViewViewModelBinder.I CreateCheckedBoxModelBinding()
            {
                return vCreateCheckedBoxModelBinding();
            }

            public ViewViewModelBinder.I CreateExecutableItemViewModelBinding(DialogItemViewModel.I iExecutableItem)
            {
                return vCreateExecutableItemViewModelBinding(iExecutableItem);
            }

            public ViewViewModelBinder.I CreateExecutableSubMenuBinding(DialogItemViewModel.I iExecutableSubMenu)
            {
                return vCreateExecutableSubMenuBinding(iExecutableSubMenu);
            }

            public ViewViewModelBinder.I CreateSubMenuBinding(DialogItemViewModel.I iSubMenu)
            {
                return vCreateSubMenuBinding(iSubMenu);
            }

            public ViewViewModelBinder.I CreateMenuItemViewModelBinding(DialogItemViewModel.I iMenuItemViewModel)
            {
                return vCreateMenuItemViewModelBinding(iMenuItemViewModel);
            }
        }
    }
}
