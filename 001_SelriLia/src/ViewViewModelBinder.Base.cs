/*
 * Connects one dialog item view model to a Windows Forms ToolStripItem that a subclass creates.
 * SetViewModel registers a callback so that every change the view model reports re-runs
 * RefreshFromVM, and it also refreshes once at once. Subclasses supply the view object, the view
 * update, the tooltip, the name check and the execute behaviour.
 */
using System.Windows.Forms;

namespace SelriLia
{
    /// <summary>
    /// This namespace puts all the code associated with View-View Model Bindings(the C# of MVVM) into one place.
    /// </summary>
    public static partial class ViewViewModelBinder
    {
        public abstract class Base : I
        {
            DialogItemViewModel.I mViewModel;

            /// <summary>
            /// A pending rebuild request set by SetRebuildNeeded; the next RefreshFromVM consumes
            /// and clears it.
            /// </summary>
            private bool mNeedToRebuild = false;

            protected abstract ToolStripItem vCreateViewObject();

            public ToolStripItem CreateViewObject()
            {
                return vCreateViewObject();
            }

            protected DialogItemViewModel.I ViewModel
            {
                get { return mViewModel; }
                set { mViewModel = value; }
            }

            public void RefreshFromVM(bool needsRebuild)
            {
                if (needsRebuild || mNeedToRebuild)
                {
                    vUpdateView(true);
                }
                else
                {
                    vUpdateView(false);
                }
                // Tooltip text is pushed after the view update on each refresh. This step is
                // skipped when no view model is attached or the view model has no tooltip.
                if (mViewModel != null && mViewModel.ToolTip != null)
                {
                    vSetToolTip(mViewModel.ToolTip.GetText());
                }
                mNeedToRebuild = false;
            }

            protected abstract void vUpdateView(bool needToRebuild);

            protected abstract void vSetToolTip(string iToolTipText);

            public string GetName()
            {
                return vGetName();
            }
            /// <summary>
            /// Requires SetViewModel to have been called first, because it reads the view model's
            /// display name directly.
            /// </summary>
            protected virtual string vGetName()
            {
                return mViewModel.DisplayName;
            }

            public bool IsNameValid(string name, string substring = null)
            {
                return vIsNameValid(name, substring);
            }
            protected abstract bool vIsNameValid(string name, string substring = null);

            public void Execute(string name, string substring = null)
            {
                vExecute(name, substring);
            }
            protected abstract void vExecute(string name, string substring);

            public void SetViewModel(DialogItemViewModel.I interfaceImpl)
            {
                mViewModel = interfaceImpl;
                // Change notifications always refresh without forcing a rebuild, although a
                // rebuild still happens if one was flagged.
                mViewModel.SetOnChangedMethod(() => RefreshFromVM(false)); //Set onchange method
                RefreshFromVM(false);
            }

            public void SetRebuildNeeded(bool value)
            {
                mNeedToRebuild = value;
            }

            public bool IsRebuildNeeded()
            {
                return mNeedToRebuild;
            }
        }
    }
}
