using System;
using System.Linq;

namespace SelriLia
{
    /// <summary>
    /// This namespace puts all the code associated with View-View Model Bindings(the C# of MVVM) into one place.
    /// </summary>
    public static class ViewModelBinding
    {
        /// <summary>
        /// Contract for pushing view model state into a view, with a sticky rebuild request that
        /// the next refresh consumes.
        /// </summary>
        public interface I
        {
            void RefreshFromVM(Boolean needsRebuild = false);

            void SetRebuildNeeded(Boolean value);

            Boolean IsRebuildNeeded();
        }
        /// <summary>
        /// base for the ViewModelBinding
        /// </summary>
        public abstract class Base : I
        {
            Boolean mNeedsRebuild = false;

            /// <summary>
            /// Refresh View from View Model 
            /// </summary>
            /// <param name="needsRebuild">true if needs rebuild.</param>
            public void RefreshFromVM(Boolean needsRebuild = false)
            {
                // A rebuild is done when either the stored flag or the caller asks for one;
                // otherwise a plain refresh is done.
                if (mNeedsRebuild == true || needsRebuild == true)
                {
                    vRefreshFromVM(true);
                }
                else
                {
                    vRefreshFromVM(false);
                }
                // The flag is cleared after every refresh, so SetRebuildNeeded(true) forces
                // exactly one rebuild.
                SetRebuildNeeded(false);
            }

            ///<summary>Set the rebuild needed.</summary>
            public void SetRebuildNeeded(Boolean value)
            {mNeedsRebuild = value;}

            ///<summary>Is the rebuild needed.</summary>
            public Boolean IsRebuildNeeded()
            {return mNeedsRebuild;}

            ///<summary>Refresh the view from the view model.</summary>
            protected abstract void vRefreshFromVM(Boolean needsRebuild);
        }
    }
}
