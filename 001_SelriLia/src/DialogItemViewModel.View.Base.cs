/*
 * Exposes the public read side of a dialog item's view model by forwarding each property to a
 * protected abstract hook, and owns the single change callback. RefreshFromModel lets the subclass
 * recompute its state through vRefreshState and then notifies the callback once, and only if
 * something changed.
 */
using System;

namespace SelriLia
{
    /// <summary>
    /// this namespace puts the C# code that represents the concept of a ViewModel in one place.  
    /// </summary>
    public static partial class DialogItemViewModel
    {
        public static partial class View
        {
            /// <summary>
            /// Base class for implementations.
            /// </summary>
            public abstract class Base : I
            {
                protected Base()
                {
                }

                /// <summary>
                /// Single slot: SetOnChangedMethod replaces any earlier callback rather than adding
                /// to it. Null is allowed and silences notifications.
                /// </summary>
                private Action mOnChangedCallBack;

                protected abstract string vGetDisplayName();
                public string DisplayName
                {
                    get { return vGetDisplayName(); }
                }

                protected abstract void vRefreshState(ref bool hasChangeOccured);

                protected abstract MELROZOToolTip vGetToolTip();

                public MELROZOToolTip ToolTip
                {
                    get { return vGetToolTip(); }
                }

                protected abstract bool vIsToolTipNecessary();

                protected abstract bool vGetIsEnabled();

                public bool IsEnabled
                {
                    get { return vGetIsEnabled(); }
                }

                protected abstract string vGetTextBoxDisplayString();

                public string TextBoxDisplayString
                {
                    get { return vGetTextBoxDisplayString(); }
                }

                public bool RefreshFromModel()
                {
                    // The flag starts false and subclasses may only set it. The callback runs at
                    // most once, after all state is updated, so the listener sees a consistent
                    // item.
                    bool hasChangedOccured = false;
                    vRefreshState(ref hasChangedOccured);
                    CallChangedEventIf(hasChangedOccured);
                    return hasChangedOccured;
                }

                public void SetOnChangedMethod(Action onChangedCallBack)
                {
                    mOnChangedCallBack = onChangedCallBack;
                }

                protected void CallChangedEventIf(bool hasChanged)
                {
                    if (hasChanged)
                    {
                        mOnChangedCallBack?.Invoke();
                    }
                }

                public void OnFocus()
                {
                    vOnFocus();
                }

                public void LostFocus()
                {
                    vLostFocus();
                }

                /// <summary>
                /// The focus hooks do nothing by default; subclasses override them only when they
                /// react to focus.
                /// </summary>
                protected virtual void vOnFocus()
                {
                }

                protected virtual void vLostFocus()
                {
                }

                public bool IsToolTipNecessary
                {
                    get { return vIsToolTipNecessary(); }
                }
            }
        }
    }
}
