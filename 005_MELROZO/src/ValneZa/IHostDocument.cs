using System;
using System.Collections.Generic;
using System.Windows.Media.Media3D;
using SelriLia;

namespace ValneZa
{
    /// <summary>A document of the host application (Navisworks) as the product sees it.</summary>
    public interface IHostDocument : IDisposable
    {
        event EventHandler OnClose;
        event EventHandler<MELROZODocument.HostDocumentChangedArgs> OnHostDocumentChanged;
        event EventHandler<MELROZODocument.FileNameChangedArgs> OnFileNameChanged;
        /// <summary>Raised after the host saved the document (the element lookup is written first).</summary>
        event EventHandler OnFileSaved;

        Product.I GetProduct();

        /// <summary>Finds the document's elements again by GUID.</summary>
        HostElementLookup.I GetAllPreviouslyDefinedModelElements();

        /// <summary>Told the GUID of each element the lookup did not know yet.</summary>
        void SetNotifyPreviouslyUnseenElementFoundMethod(Action<Guid> iNotifyMethod);

        void SetOnCameraMovedAction(Action iMethod);

        bool IsActiveTransaction { get; }

        // elements and selection
        IList<IHostElement> GetAllModelElements();
        IList<IHostElement> GetSelection(bool fixSelectionAccordingToOriginalVerityRules, InvalidHostElementHandler.I iInvalidHostElementHandler, bool iTraverseTreeToFindItemGuidsInSet, ISet<Guid> iGuidsToFilterFor);
        IList<IHostScanCloud> GetScanClouds(InvalidHostElementHandler.I iInvalidHostElementHandler, bool iWithinSectionBox);
        IDictionary<MELROZOModelElement.I, IList<IHostModelElement>> GetChildrenItemsFromHost(IList<MELROZOModelElement.I> elements);
        void Select(IEnumerable<IHostElement> elements);
        void SelectItems(ISet<Guid> items);
        void SelectInHost(IList<IC3DElement> selection);
        void SelectAllItems();
        void SelectSelectionSet(string iIdentifier);
        void PushPropertiesToHost(IHostElement hostElement, HashSet<Property.Key.I> propertiesToRemoveFirst, IDictionary<Property.Key.I, Property.Value.IReadOnly> valuesToPush, System.Drawing.Color? colorToSetHostObjectTo);
        void EnterInspectionMode();
        void ExitInspectionMode();
        bool DoINeedToRepairMeshes();

        // view
        View3DInfo.I GetHostDocumentCameraInfo();
        void SetHostCameraStateTo(View3DInfo.I info);
        bool IsSectionBoxModeAllowedForHost();
        void SetSectionBoxMode(bool isSectionBoxModeOn, Matrix3D? iTransform, Point3D? iCenter, Vector3D? iSize);
        OrientedBoundingBox GetSectionBoxFromHost();
        bool DoesTheHostHaveASectionBox();
        void SignalMatchViewFrame(bool iIsOn);

        // the document
        Units? GetUnits();
        BoundingBox GetBoundingBoxForEntireDocument(bool iIgnoreHidden);
        string GetFileName();
        string GetFileUUID();
        bool IsDefined();
        bool TryDefineHostDocument();
        void Save();
        void OpenHostDocument(string hostProjectName);
        string AskUserForAHostProjectName(string pathToStartLookingFrom, out bool wasCanceled);
        FileNameWithTimeStampCollection.IReadOnly GetConstituentModelTimeStamps();
        FileNameWithTimeStamp.IReadOnly GetLastWriteTimeStamp();
        HostRunTimeProductInfo.I GetHostRuntimeProductName();
        MELROZOTransaction.I BeginTransaction(string name);
        IProgressBar CreateProgressBar(int totalNumberOfSteps, string iTitle = null, string iMessage = null);
    }
}
