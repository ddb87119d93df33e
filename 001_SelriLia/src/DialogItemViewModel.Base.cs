/*
 * Holds a dialog item's view-model state: identity, image, display name and tooltip live in a
 * ControlInfo.I object, while the enabled state and label text are kept in fields here. The
 * enabled state, label, display name and tooltip can each be given a getter delegate.
 * RefreshFromModel in View.Base calls vRefreshState, which runs each registered getter and then
 * the subclass's vRefresh, and it raises the change callback once if any value differed.
 * CreateBinding asks the subclass for a binder and attaches this view model to it, so later
 * changes reach the view through that callback.
 */
using System;

namespace SelriLia
{
    /// <summary>
    /// this namespace puts the C# code that represents the concept of a ViewModel in one place.  
    /// </summary>
    public static partial class DialogItemViewModel
    {
        public abstract class Base : View.Base, I
        {
            private Action mOnChangedCallBack;

            bool mIsEnabled = true;
            /// <summary>
            /// Optional gate checked on each refresh. When it returns false the item is disabled
            /// whatever vIsEnabled says; otherwise vIsEnabled decides.
            /// </summary>
            Func<bool> mIsEnabledMethod = null;

            string mLabelText = null;
            /// <summary>
            /// When set, this getter takes precedence over mLabelText in GetLabelText, and each
            /// refresh copies its result into mLabelText.
            /// </summary>
            System.Func<string> mLabelTextMethod = null;

            private Func<string> mDisplayNameGetter = null;

            System.Func<MELROZOToolTip> mCreateToolTipMethod = null;

            protected abstract ViewViewModelBinder.I vCreateBinding(ViewViewModelBindingFactory.I factory);

            protected abstract Boolean vIsEnabled();

            public ViewViewModelBinder.I CreateBinding(ViewViewModelBindingFactory.I factory)
            {
                // The subclass builds the binder. SetViewModel then registers this object's change
                // callback and performs a first refresh of the view, so the binding is live before
                // it is returned.
                ViewViewModelBinder.I binding = vCreateBinding(factory);
                binding.SetViewModel(this);
                return binding;
            }

            ControlInfo.I mControlInfo = null;
            /// <summary>
            /// iControlInfo must not be null, since it is dereferenced here. Every identity, image,
            /// display-name and tooltip accessor reads from it.
            /// </summary>
            protected Base(ControlInfo.I iControlInfo, String iDialogIdentifier)
            {
                mControlInfo = iControlInfo;
                mControlInfo.SetDialogName(iDialogIdentifier);
            }

            public string Id
            {
                get { return mControlInfo.Id; }
                set { mControlInfo.SetId(value); }
            }

            public String LoggingName
            {
                get { return mControlInfo.LoggingName; }
            }

            /// <summary>
            /// tells whether the logger needs to log the information from this dialog.
            /// </summary>
            public bool IsLoggingAllowed { get { return mControlInfo.IsLoggingAllowed; } }

            /// <summary>
            /// return the keeper of the ControlInformation
            /// </summary>
            /// <returns></returns>
            protected ControlInfo.I GetControlInfo()
            {
                return mControlInfo;
            }
            public string ImageFileName
            {
                get { return mControlInfo.ImageFileName; }
                set { mControlInfo.SetImageFileName(value); }
            }

            protected override string vGetDisplayName()
            {
                return mControlInfo.DisplayName;
            }
            /// <summary>
            /// Returns the cached value from the last SetIsEnabled or refresh, not a fresh call to
            /// vIsEnabled.
            /// </summary>
            protected sealed override bool vGetIsEnabled()
            {
                return mIsEnabled;
            }
            protected sealed override MELROZOToolTip vGetToolTip()
            {
                return mControlInfo.ToolTip;
            }

            protected sealed override Boolean vIsToolTipNecessary()
            {
                return mControlInfo.IsToolTipNecessary;
            }

            public void SetToolTip(MELROZOToolTip iToolTip)
            {
                mControlInfo.SetToolTip(iToolTip);
            }

            protected override string vGetTextBoxDisplayString()
            {
                return String.Empty;
            }
            /// <summary>
            /// All four item-level refreshes run before the subclass's vRefresh, so vRefresh sees
            /// the updated values. Each step may set the shared flag, but none clears it.
            /// </summary>
            protected sealed override void vRefreshState(ref bool hasChangeOccured)
            {
                RefreshIsEnabled(ref hasChangeOccured);
                RefreshLabelName(ref hasChangeOccured);
                RefreshDisplayName(ref hasChangeOccured);
                RefreshToolTip(ref hasChangeOccured);
                vRefresh(ref hasChangeOccured);
            }
            protected abstract void vRefresh(ref bool hasChangeOccured);

            void RefreshToolTip(ref bool hasChangeOccured)
            {
                if (mCreateToolTipMethod == null)
                    return;
                // Only a change of text counts as a change. A new tooltip object with the same
                // text as the stored one is not stored and does not set the flag. A null result is
                // reported through CONTRACTS.Fail and leaves the stored tooltip untouched.
                MELROZOToolTip lNewTooltip = mCreateToolTipMethod.Invoke();

                if (lNewTooltip != null)
                {
                    if (mControlInfo.ToolTip != null)
                    {
                        if (lNewTooltip.GetText() != mControlInfo.ToolTip.GetText())
                        {
                            hasChangeOccured = true;
                            mControlInfo.SetToolTip(lNewTooltip);
                        }
                    }
                    else
                    {
                        mControlInfo.SetToolTip(lNewTooltip);
                        hasChangeOccured = true;
                    }
                }
                else
                {
                    CONTRACTS.Fail("newtooltip is null");
                }
            }

            void RefreshDisplayName(ref bool hasChangeOccured)
            {
                if (mDisplayNameGetter == null)
                    return;
                string lNew = mDisplayNameGetter.Invoke();
                // The getter's value is stored even when it is unchanged. The flag is set only
                // when the string differs by value from the stored display name.
                if (lNew != mControlInfo.DisplayName)
                {
                    hasChangeOccured = true;
                }
                mControlInfo.SetDisplayName(lNew);
            }

            void RefreshLabelName(ref bool hasChangeOccured)
            {
                if (mLabelTextMethod == null)
                    return;
                // mLabelText holds the result of the previous refresh, so a getter that returns
                // the same text twice leaves the flag untouched.
                string lOld = mLabelText;
                string lNew = GetLabelText();
                if (lOld != lNew)
                {
                    hasChangeOccured = true;
                }
                mLabelText = lNew;
            }

            public void SetIsEnabled(bool isEnabled)
            {
                Boolean lHasChanged = false;
                if (mIsEnabled != isEnabled)
                {
                    lHasChanged = true;
                }
                mIsEnabled = isEnabled;

                // Raises the change callback if the value changed; the next refresh may override this value from the
                // method and vIsEnabled.
                CallChangedEventIf(lHasChanged);
            }

            void RefreshIsEnabled(ref bool hasChangeOccured)
            {
                bool lOldIsEnabled = mIsEnabled;
                bool? currentState = null;
                if (mIsEnabledMethod != null)
                {
                    // Example: a method returning false yields false without calling vIsEnabled. A
                    // method returning true, or no method at all, leaves the decision to
                    // vIsEnabled, so both must agree for the item to be enabled.
                    if (mIsEnabledMethod.Invoke() == false)
                    {
                        currentState = false;
                    }
                }
                if (currentState == null || currentState == true)
                {
                    currentState = vIsEnabled();
                }
                bool newIsEnabled = true;
                if (currentState.HasValue)
                {
                    newIsEnabled = currentState.Value;
                }
                else
                {
                    CONTRACTS.Fail("value was not set");
                }

                if (lOldIsEnabled != newIsEnabled)
                {
                    hasChangeOccured = true;
                }
                mIsEnabled = newIsEnabled;
            }
            /// <summary>
            /// Takes effect at the next RefreshFromModel; it neither refreshes nor raises the
            /// change callback itself.
            /// </summary>
            public void SetIsEnabledMethod(System.Func<bool> isEnabled)
            {
                mIsEnabledMethod = isEnabled;
            }
            /// <summary>
            /// Returns the getter's result when a getter is set, otherwise the stored text, which
            /// may be null.
            /// </summary>
            public string GetLabelText()
            {
                if (mLabelTextMethod != null)
                {
                    return mLabelTextMethod.Invoke();
                }
                else if (mLabelText != null)
                {
                    return mLabelText;
                }
                else return null;
            }
            /// <summary>
            /// Has no visible effect while a label getter is set, because GetLabelText prefers the
            /// getter and the next refresh overwrites this field.
            /// </summary>
            public void SetLabelText(string text)
            {
                mLabelText = text;
            }

            public void SetLabelTextMethod(Func<string> method)
            {
                mLabelTextMethod = method;
            }

            public void SetDisplayNameGetterMethod(Func<string> method)
            {
                mDisplayNameGetter = method;
            }
            /// <summary>
            /// Registration only, like the other setters: the getter runs on each refresh, and a
            /// null getter makes the refresh skip the tooltip.
            /// </summary>
            public void SetToolTipMethod(Func<MELROZOToolTip> iCreateToolTipMethod)
            {
                mCreateToolTipMethod = iCreateToolTipMethod;
            }
        }
    }
}
