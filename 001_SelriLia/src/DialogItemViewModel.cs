using System;
using System.Windows.Forms;

namespace SelriLia
{
    /// <summary>
    /// this namespace puts the C# code that represents the concept of a ViewModel in one place.  
    /// </summary>
    public static partial class DialogItemViewModel
    {
        /// <summary>
        /// This is the interface for a View view model ,
        ///  that is something that can be created and updated from the c api without knowing the ui framework we are using
        /// </summary>
        public interface I : DialogItemViewModel.IRO, DialogItemViewModel.View.IRO, DialogItemViewModel.View.I
        {
            /// <summary>this is a unique identification of our viewmodel framework</summary>
            /// <returns>The string identifier.</returns>
            string Id { get; set; }

            /// <summary>Create a view Model view binding.</summary>
            /// <param name="factory">The factory for creating different types of bindings.</param>
            ViewViewModelBinder.I CreateBinding(ViewViewModelBindingFactory.I factory);

            //Implementations will need to call OnChangedMethod if these methods cause the viewmodel to change.
            //You also will call the RefreshState method inside these methods if needed.
            /// <summary>Sets the isEnabled state in the view model.</summary>
            void SetIsEnabled(Boolean isEnabled);

            /// <summary>
            /// In Base this method can only switch the item off; when it returns true, vIsEnabled
            /// still decides.
            /// </summary>
            void SetIsEnabledMethod(System.Func<Boolean> isEnabled);

            /// <summary>
            /// In Base the getter's result overwrites the display name on every refresh.
            /// </summary>
            void SetDisplayNameGetterMethod(System.Func<String> method);

            void SetToolTip(MELROZOToolTip iToolTip);

            /// <summary>
            /// In Base the method must never return null; a null tooltip fails the contract and the
            /// old one is kept.
            /// </summary>
            void SetToolTipMethod(System.Func<MELROZOToolTip> iCreateToolTipMethod);

            /// <summary>
            /// return the name that this should use when logging a response
            /// </summary>
            /// <returns></returns>
            string LoggingName { get; }
            string ImageFileName { get; set; }
        }

        /// <summary>
        /// Exposes the view model currently behind a swappable wrapper; it is null until the
        /// wrapper's first refresh.
        /// </summary>
        public interface ISwappable
        {
            DialogItemViewModel.I GetInternalViewModel();
        }

        public static partial class View
        {
            /// <summary>
            /// this is an interface for the View that we can use to tell the view what it needs to do.  
            /// note this view could be a tree, a checked box, submenu, 
            /// </summary>
            public interface IRO
            {
                String DisplayName { get; }
                Boolean IsEnabled { get; }
                MELROZOToolTip ToolTip { get; }

                /// <summary>
                /// Returns true when any visible state changed during the refresh.
                /// </summary>
                Boolean RefreshFromModel();

                void OnFocus();
                void LostFocus();

                Boolean IsToolTipNecessary { get; }

                String TextBoxDisplayString { get; }
            }

            public interface I : IRO
            {
                /// <summary>
                /// Only one callback is held, so a later call replaces the earlier one.
                /// </summary>
                void SetOnChangedMethod(System.Action onChangedCallBack);
            }
        }
    }

}
