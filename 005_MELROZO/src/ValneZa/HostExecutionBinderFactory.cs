/*
 * Create hands out a binding factory that accepts only executable items. Each executable item is
 * wrapped in an ExecutableItemBinder, and every other item kind goes to NotAHostButton, which
 * calls CONTRACTS.Fail and gives back null. The binder holds only its item: vIsNameValid compares
 * a command name with the item's Id, vExecute runs the item, and the view members make or update
 * nothing.
 */
using System.Windows.Forms;
using SelriLia;

namespace ValneZa
{
    /// <summary>
    /// Binds the product's host button view models for execution from the host: a binder answers to
    /// its view model's id (the host's command name) and runs the view model. The host draws the
    /// buttons itself, so the binders make no view of their own.
    /// </summary>
    public static class HostExecutionBinderFactory
    {
        /// <summary>
        /// Each call makes a new factory, and the factories share no state.
        /// </summary>
        public static ViewViewModelBindingFactory.I Create()
        {
            return new Concrete();
        }

        private class Concrete : ViewViewModelBindingFactory.Base
        {
            protected override ViewViewModelBinder.I vCreateExecutableItemViewModelBinding(DialogItemViewModel.I iExecutableItem)
            {
                // The as cast yields null for any view model that is not an ExecutableItem.I, so
                // that case ends in CONTRACTS.Fail and a null binder instead of an exception.
                var executableItem = iExecutableItem as ExecutableItem.I;
                if (executableItem == null)
                {
                    CONTRACTS.Fail("the host runs executable items only");
                    return null;
                }
                return new ExecutableItemBinder(executableItem);
            }

            protected override ViewViewModelBinder.I vCreateMenuItemViewModelBinding(DialogItemViewModel.I iMenuItemViewModel)
            {
                return NotAHostButton();
            }

            protected override ViewViewModelBinder.I vCreateCheckedBoxListViewModelBinding()
            {
                return NotAHostButton();
            }

            protected override ViewViewModelBinder.I vCreateExecutableSubMenuBinding(DialogItemViewModel.I iExecutableSubMenu)
            {
                return NotAHostButton();
            }

            protected override ViewViewModelBinder.I vCreateSubMenuBinding(DialogItemViewModel.I iSubMenu)
            {
                return NotAHostButton();
            }

            protected override ViewViewModelBinder.I vCreateCheckedBoxModelBinding()
            {
                return NotAHostButton();
            }

            /// <summary>
            /// Shared by the five other item kinds: menu item, checked box list, executable sub
            /// menu, sub menu and checked box.
            /// </summary>
            private static ViewViewModelBinder.I NotAHostButton()
            {
                CONTRACTS.Fail("the host runs executable items only");
                return null;
            }
        }

        private class ExecutableItemBinder : ViewViewModelBinder.Base
        {
            private readonly ExecutableItem.I mExecutableItem;

            public ExecutableItemBinder(ExecutableItem.I iExecutableItem)
            {
                mExecutableItem = iExecutableItem;
            }

            /// <summary>
            /// No ToolStripItem is made, because the host draws the button; vUpdateView and
            /// vSetToolTip likewise do nothing.
            /// </summary>
            protected override ToolStripItem vCreateViewObject()
            {
                return null;
            }

            protected override void vUpdateView(bool needToRebuild)
            {
            }

            protected override void vSetToolTip(string iToolTipText)
            {
            }

            /// <summary>
            /// This is exact, case-sensitive equality with the Id, and substring is ignored: a name
            /// of "RunCheck" matches an Id of "RunCheck" but not "runcheck".
            /// </summary>
            protected override bool vIsNameValid(string name, string substring = null)
            {
                return name == mExecutableItem.Id;
            }

            /// <summary>
            /// The name and substring are not passed on, because the item runs with no arguments.
            /// </summary>
            protected override void vExecute(string name, string substring)
            {
                mExecutableItem.Execute();
            }
        }
    }
}
