using System;
using System.Windows.Forms;
using static SelriLia.DialogItemViewModel;

namespace SelriLia
{
    /// <summary>
    /// This namespace puts all the code associated with View-View Model Bindings(the C# of MVVM) into one place.
    /// </summary>
    public static partial class ViewViewModelBinder
    {
        /// <summary>
        /// The view 
        /// </summary>
        public interface I : IRO, ViewModelBinding.I
        {
            /// <summary>Create the view object.</summary>
            /// <returns>A new view object for this viewmodel+viewviewbinder.</returns>
            ToolStripItem CreateViewObject();

            string GetName();

            /// <summary>
            /// substring defaults to null; what it means is up to the implementing binder.
            /// </summary>
            Boolean IsNameValid(String name, String substring = null);

            void Execute(String name, String substring = null);

            /// <summary>
            /// The Base implementation also hooks the view model's change callback and refreshes at
            /// once.
            /// </summary>
            void SetViewModel(DialogItemViewModel.I interfaceImpl);
        }
    }
}
