/*
 * Holds a submenu's executable items. The list given at creation stays until Add registers item
 * creators. From then on each refresh calls every creator in the order added, joins their lists,
 * marks a change only when the display names differ, and takes the new list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelriLia;

namespace ValneZa
{
    /// <summary>
    /// A submenu of executable items. The items given at creation are shown until item creators are
    /// added; from then on every refresh builds the items anew from them.
    /// </summary>
    public static class MenuViewModel
    {
        public interface IRO : DialogItemViewModel.I
        {
        }

        public interface I : IRO
        {
            void Add(Func<List<ExecutableItem.I>> iCreateItems);
        }

        /// <summary>iIsExecutable: the submenu itself can be chosen (an executable submenu binding).</summary>
        public static I Create(ControlInfo.I iControlInfo, List<ExecutableItem.I> iItems, DialogViewModel.I iDialogVM, bool iIsExecutable = false)
        {
            return new Concrete(iControlInfo, iItems, iDialogVM, iIsExecutable);
        }

        private class Concrete : DialogItemViewModel.Base, I
        {
            private readonly List<Func<List<ExecutableItem.I>>> mItemCreators = new List<Func<List<ExecutableItem.I>>>();
            private readonly bool mIsExecutable;
            private List<ExecutableItem.I> mItems;

            public Concrete(ControlInfo.I iControlInfo, List<ExecutableItem.I> iItems, DialogViewModel.I iDialogVM, bool iIsExecutable)
                : base(iControlInfo, iDialogVM?.Id)
            {
                // A null list becomes empty, so the name comparison in vRefresh always has a list
                // to read.
                mItems = iItems ?? new List<ExecutableItem.I>();
                mIsExecutable = iIsExecutable;
            }

            public void Add(Func<List<ExecutableItem.I>> iCreateItems)
            {
                mItemCreators.Add(iCreateItems);
            }

            protected override ViewViewModelBinder.I vCreateBinding(ViewViewModelBindingFactory.I factory)
            {
                // The flag given at creation picks the binding, so it cannot change later.
                return mIsExecutable ? factory.CreateExecutableSubMenuBinding(this) : factory.CreateSubMenuBinding(this);
            }

            protected override bool vIsEnabled()
            {
                return true;
            }

            protected override void vRefresh(ref bool hasChangeOccured)
            {
                // With no creators, refresh keeps the creation list and leaves hasChangeOccured as
                // it was.
                if (mItemCreators.Count > 0)
                {
                    // A creator returning null adds nothing: creators giving [A, B] and null yield
                    // [A, B].
                    List<ExecutableItem.I> items = mItemCreators.SelectMany(create => create() ?? new List<ExecutableItem.I>()).ToList();
                    // Only names in order are compared: old [A, B] and new [B, A] flag a change,
                    // but new item objects with the same names do not.
                    if (!items.Select(item => item.DisplayName).SequenceEqual(mItems.Select(item => item.DisplayName)))
                    {
                        hasChangeOccured = true;
                    }
                    // The list is replaced even when the names match, so the newest item objects
                    // are kept.
                    mItems = items;
                }
            }
        }
    }
}
