/*
 * Wraps a delegate that names the current view model and presents it as one view. Each state
 * refresh asks the delegate which view model is current, records a change when the answer differs
 * by reference from the cached one, caches it and lets it refresh itself from its model. Between
 * refreshes the display name, text, tool-tip, enablement and focus hooks forward to the cached
 * view model. While nothing is cached they fall back to an empty string, null or false. A refresh
 * must therefore run before the other hooks report anything but those fallbacks.
 */
using System;

namespace SelriLia
{
    /// <summary>
    /// this namespace puts the C# code that represents the concept of a ViewModel in one place.  
    /// </summary>
    public static partial class DialogItemViewModel
    {
        /// <summary>
        /// Used to swap out view model implementations on the fly.
        /// </summary>
        public static partial class Swappable<T> where T : class, DialogItemViewModel.I //use in cases where you want to get a certain implementation on the fly.Ig. treeposition in postinsertion
        {
            /// <summary>
            /// Nothing is invoked here; the delegate is first called on the view's first state
            /// refresh.
            /// </summary>
            public static Swappable<T>.I Create(Func<T> iGetCurrentViewModelMethod)
            {
                return new Concrete(iGetCurrentViewModelMethod);
            }

            class Concrete : View.Base, Swappable<T>.I, ISwappable
            {
                readonly System.Func<T> mGetCurrentViewModelMethod = null;
                /// <summary>
                /// Null until the first refresh, then replaced on every refresh with the delegate's
                /// latest answer.
                /// </summary>
                T mCurrentViewModel = null;

                public Concrete(Func<T> iGetCurrentViewModelMethod)
                {
                    mGetCurrentViewModelMethod = iGetCurrentViewModelMethod;
                }

                protected override string vGetDisplayName()
                {
                    if (mCurrentViewModel != null)
                    {
                        return mCurrentViewModel.DisplayName;
                    }
                    else
                    {
                        return String.Empty;
                    }
                }
                protected override void vRefreshState(ref bool hasChangeOccured)
                {
                    if (mGetCurrentViewModelMethod == null)
                    {
                        CONTRACTS.Fail("method is null");
                    }
                    else
                    {
                        T lCurrentVmFromTheMethod = mGetCurrentViewModelMethod.Invoke();
                        // Compared by reference (T is class-constrained), so a different instance
                        // with equal contents still counts as a change: switching from view model
                        // A to B sets the flag even if B's own refresh reports nothing.
                        if (lCurrentVmFromTheMethod != mCurrentViewModel)
                        {
                            // The flag is only ever set to true in this method, never cleared, so
                            // a change already reported by the caller's chain is kept.
                            hasChangeOccured = true;
                        }
                        // Cached before RefreshFromModel, so the forwarding hooks read the new
                        // view model from here on.
                        mCurrentViewModel = lCurrentVmFromTheMethod;
                        bool hasRefreshChanged = mCurrentViewModel.RefreshFromModel(); //Should ensure internal consistency
                        if (hasRefreshChanged == true)
                        {
                            hasChangeOccured = true;
                        }
                    }
                }

                protected override MELROZOToolTip vGetToolTip()
                {
                    if (mCurrentViewModel != null)
                    {
                        return mCurrentViewModel.ToolTip;
                    }
                    return null;
                }

                protected override bool vGetIsEnabled()
                {
                    if (mCurrentViewModel != null)
                    {
                        return mCurrentViewModel.IsEnabled;
                    }
                    return false;
                }
                protected override string vGetTextBoxDisplayString()
                {
                    if (mCurrentViewModel != null)
                    {
                        return mCurrentViewModel.TextBoxDisplayString;
                    }
                    return String.Empty;

                }

                protected override void vLostFocus()
                {
                    if (mCurrentViewModel != null)
                        mCurrentViewModel.LostFocus();
                }
                protected override void vOnFocus()
                {
                    if (mCurrentViewModel != null)
                        mCurrentViewModel.OnFocus();
                }

                protected override bool vIsToolTipNecessary()
                {
                    if (mCurrentViewModel != null)
                    {
                        return mCurrentViewModel.IsToolTipNecessary;
                    }
                    return false;
                }

                /// <summary>
                /// Returns the cached view model, not a fresh delegate call, so before the first
                /// refresh this is null.
                /// </summary>
                public DialogItemViewModel.I GetInternalViewModel()
                {
                    return mCurrentViewModel;
                }
            }
        }
    }
}
