using System;
using System.Collections.Generic;

namespace ValneZa
{
    /// <summary>A document of the host application (Navisworks) as the product sees it.</summary>
    public interface IHostDocument
    {
        /// <summary>Raised after the host saved the document (the element lookup is written first).</summary>
        event EventHandler OnFileSaved;

        Product.I GetProduct();

        /// <summary>Finds the document's elements again by GUID.</summary>
        HostElementLookup.I GetAllPreviouslyDefinedModelElements();

        /// <summary>Told the GUID of each element the lookup did not know yet.</summary>
        void SetNotifyPreviouslyUnseenElementFoundMethod(Action<Guid> iNotifyMethod);

        IList<IHostElement> GetSelection(bool fixSelectionAccordingToOriginalVerityRules, InvalidHostElementHandler.I iInvalidHostElementHandler, bool iTraverseTreeToFindItemGuidsInSet, ISet<Guid> iGuidsToFilterFor);

        Units? GetUnits();
        string GetFileName();
        bool IsDefined();
        IProgressBar CreateProgressBar(int totalNumberOfSteps, string iTitle = null, string iMessage = null);
    }
}
