/*
 * Wraps an action as a dialog item. Create pairs control info with the action, Execute runs it,
 * and vCreateBinding asks the binding factory to build the view binding for this item. The item
 * always reports enabled and has nothing to refresh.
 */
using System;
using SelriLia;

namespace ValneZa
{
    /// <summary>A menu item that runs an action when chosen.</summary>
    public static class ExecutableItem
    {
        public interface I : DialogItemViewModel.I
        {
            void Execute();
        }

        public static I Create(ControlInfo.I iControlInfo, Action iExecute)
        {
            return new Concrete(iControlInfo, iExecute);
        }

        private class Concrete : DialogItemViewModel.Base, I
        {
            private readonly Action mExecute;

            public Concrete(ControlInfo.I iControlInfo, Action iExecute)
                : base(iControlInfo, null)
            {
                mExecute = iExecute;
            }

            public void Execute()
            {
                // There is no null check, so a null action passed to Create only fails here, with
                // a NullReferenceException.
                mExecute();
            }

            protected override ViewViewModelBinder.I vCreateBinding(ViewViewModelBindingFactory.I factory)
            {
                return factory.CreateExecutableItemViewModelBinding(this);
            }

            protected override bool vIsEnabled()
            {
                return true;
            }

            protected override void vRefresh(ref bool hasChangeOccured)
            {
            }
        }
    }
}
