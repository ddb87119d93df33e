/*
 * Adapts an open Navisworks document to the host-document contract of its base class. It turns
 * model items into host elements, reads and rewrites the current selection, pushes properties,
 * drives the camera, clipping planes and transparency, and saves or opens files. Most public calls
 * first pass through TryGetHostDocument or IsDefined, and IsDefined also requires at least one
 * model and a saved .nwf or .nwd file name. Element creation funnels through CreateElement and
 * CreateElementByAskingType, which hand NotifyFirstTimeElementSeenThisSession to the model manager
 * or the NavisworksModelElement factories. Handlers wired in the constructor and removed in
 * vDisposeInternalState bring host events in, and three boolean fields let Save, OpenHostDocument
 * and SetHostCameraStateTo mute file-name, close and camera notifications while they change the
 * document themselves.
 */
using System;
using System.Collections.Generic;
using System.IO;
using RestSharp;
using System.Text;
using Media3D = System.Windows.Media.Media3D;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ApplicationParts;
using Autodesk.Navisworks.Api.DocumentParts;
using ValneZa;
using SelriLia;
using Autodesk.Navisworks.Api.ComApi;
using Autodesk.Navisworks.Api.Interop.ComApi;
using View = Autodesk.Navisworks.Api.View;
using GeometryType = ValneZa.HostElement.GeometryType;
using Key = ValneZa.Property.Key;
using Value = ValneZa.Property.Value;

namespace NavisWorksServices
{
    /// <summary>
    /// The explicit IHostDocument and IDisposable members at the end forward straight to
    /// HostDocumentBase, so OnFileSaved subscriptions, the element lookup, the product and disposal
    /// are all held by the base class.
    /// </summary>
    public class NavisworksDocument : HostDocumentBase, IHostDocument, IDisposable
    {
        // -------------------------------------------------------------------
        #region Members
        // -------------------------------------------------------------------

        /// Members ///
        private static WeakReference<NavisworksDocument> sCurrentNavisworksDocument;

        /// <summary>
        /// The Navisworks document this wrapper was built for. TryGetHostDocument rejects it once
        /// it is null or disposed. IsDefined also demands that it has models and a saved .nwf or
        /// .nwd name.
        /// </summary>
        private Document mDocument;
        /// <summary>
        /// Gates CallOnClose: while this is false, the element lookup is not written and OnClose is
        /// not raised. OpenHostDocument sets it to false only for the duration of
        /// Automation.OpenFile.
        /// </summary>
        private bool mProcessOnCloseMessages = true;
        /// <summary>
        /// While false, Document_FileNameChanged ignores the host's FileNameChanged event. Save
        /// sets it to false on entry, sets it back to true on its exit paths, and raises its own
        /// notification with didDocumentChange false instead.
        /// </summary>
        private bool mProcessFileNameChangedEvents = true;
        /// <summary>
        /// Starts true, so viewpoint changes are ignored until SetHostCameraStateTo has completed
        /// once. That method also sets it to true while it moves the camera, so its own change does
        /// not fire the camera-moved action.
        /// </summary>
        private bool mIgnoreCameraChangeEvent = true;
        /// <summary>
        /// Last known file name. It is refreshed from the active document on model-collection
        /// changes, after file-name handlers run, and when Save writes under a new path.
        /// </summary>
        private string mCurrentFileName;

        /// <summary>
        /// Handles scan and point-cloud recognition, fingerprints and model-element traversal. It
        /// is created with the wrapper and never reassigned.
        /// </summary>
        private ModelManager.I mModelManager = ModelManager.Create();

        /// <summary>
        /// The last View3DInfo applied by SetHostCameraStateTo. It is passed to
        /// View3DInfoNavisworks.Create alongside the live viewpoint when the camera is read back,
        /// and stays null until the first camera set.
        /// </summary>
        private View3DInfo.I mLastSetInfo;

        /// <summary>
        /// Callback run from CurrentViewpoint_Changed; while it is null, viewpoint changes are
        /// dropped without any report.
        /// </summary>
        private Action mOnCameraMovedAction;

        // -------------------------------------------------------------------
        #endregion

        internal static NavisworksDocument GetCurrentNavisworksDocument()
        {
            // The static holds only a weak reference, so it never keeps a wrapper alive. Null
            // comes back when no instance was built, when the current one was disposed, or when it
            // has been garbage collected.
            if (sCurrentNavisworksDocument != null)
            {
                NavisworksDocument retVal = null;
                if (sCurrentNavisworksDocument.TryGetTarget(out retVal))
                {
                    return retVal;
                }
            }

            return null;
        }

        // constructor
        public NavisworksDocument(Document document, Product.I iProduct) : base(iProduct)
        {
            // The file name is captured here so HostDocumentChanged has a starting value to
            // compare against.
            mDocument = document;
            mCurrentFileName = mDocument.CurrentFileName;

            // The model-collection and viewpoint handlers attach to Application.ActiveDocument,
            // while the file-name and save handlers attach to the document argument.
            // vDisposeInternalState detaches them from the same places.
            Application.ActiveDocument.Models.CollectionChanging += Application_ActiveDocumentChanging;
            Application.ActiveDocument.Models.CollectionChanged += HostDocumentChanged;

            Application.ActiveDocument.CurrentViewpoint.Changed += CurrentViewpoint_Changed;

            // Gui may be null, so the closing handler is attached only when a GUI object exists.
            if (Application.Gui != null)
            {
                Application.Gui.Closing += Application_GuiDestroying;
            }

            document.FileNameChanged += Document_FileNameChanged;
            document.FileSaved += DocumentSaved;

            // This is set last, so the newest constructed wrapper becomes the one
            // GetCurrentNavisworksDocument returns, replacing any earlier one.
            sCurrentNavisworksDocument = new WeakReference<NavisworksDocument>(this);
        }

        /// <summary>
        /// Replaces any previous callback; passing null turns camera-moved notifications off.
        /// </summary>
        public void SetOnCameraMovedAction(Action iMethod)
        {
            mOnCameraMovedAction = iMethod;
        }

        private void CurrentViewpoint_Changed(object sender, EventArgs e)
        {
            // The order matters. The ignore flag is checked first, so a camera set by
            // SetHostCameraStateTo never reaches the callback. Next, a missing active document or
            // callback ends quietly. Only after that is a disposed wrapper reported through
            // CONTRACTS.Fail.
            if (mIgnoreCameraChangeEvent)
            {
                return;
            }

            if (Application.ActiveDocument == null || mOnCameraMovedAction == null)
            {
                return;
            }

            if (GetDisposedValue())
            {
                CONTRACTS.Fail("this document has been disposed but is still alive to process this event.");
				return;
            }

            if (mOnCameraMovedAction != null)
            {
                mOnCameraMovedAction();
            }
            else
            {
                CONTRACTS.Fail("camera moved action is null");
            }
        }

        /// <summary>
        /// Null whenever IsDefined is false, which includes a never-saved document and one with no
        /// models. Callers must handle null even while Navisworks shows a view.
        /// </summary>
        internal View ActiveView
        {
            get
            {
                View retVal = null;
                if (IsDefined())
                {
                    retVal = mDocument.ActiveView;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Forwards to the model manager; how the fingerprint is derived, and when none exists, is
        /// decided there.
        /// </summary>
        internal HostElementLookupNavisworks.NavisworksElementFingerprint TryGetFingerprint(ModelItem iModelItem)
        {
            CONTRACTS.Assert(mModelManager != null, "null manager");
            return mModelManager.TryGetFingerprint(iModelItem);
        }

        /// <summary>
        /// Reports false instead of touching mDocument when IsDefined fails, so an unsaved document
        /// reads as having no open transaction.
        /// </summary>
        public bool IsActiveTransaction
        {
            get
            {
                bool retVal = false;
                if (IsDefined())
                {
                    retVal = mDocument.IsActiveTransaction;
                }

                return retVal;
            }
        }

        /// <summary>
        /// Unlike the other accessors, this reads mDocument directly, with no IsDefined or disposal
        /// check.
        /// </summary>
        internal DocumentModels Models
        {
            get
            {
                return mDocument.Models;
            }
        }

        /// <summary>
        /// Maps an explicit geometry type to its factory: pointCloud goes to the model manager's
        /// scan factory, and Mesh to NavisworksModelElement.Create. A new dictionary is built on
        /// every call. Any other type is absent, which CreateElement reports.
        /// </summary>
        private IDictionary<GeometryType, Func<ModelItem, NavisworksDocument, Action<Guid, IHostElement, GeometryType, bool>, IHostElement>> GetElementCreators()
        {
            return new Dictionary<GeometryType, Func<ModelItem, NavisworksDocument, Action<Guid, IHostElement, GeometryType, bool>, IHostElement>>()
            {
                { GeometryType.pointCloud, mModelManager.CreateScanFrom },
                { GeometryType.Mesh, NavisworksModelElement.Create }
            };
        }

        /// <summary>
        /// Runs on every change to the active document's model collection, not only on renames.
        /// With at least one subscriber, it records the active file name and raises
        /// OnHostDocumentChanged with that name, even when the name is unchanged. Without
        /// subscribers, nothing is updated, including mCurrentFileName.
        /// </summary>
        private void HostDocumentChanged(object sender, EventArgs e)
        {
            if (OnHostDocumentChanged != null && Application.ActiveDocument != null)
            {
                string newFileName = Application.ActiveDocument.CurrentFileName;
                if (newFileName != mCurrentFileName)
                {
                    mCurrentFileName = newFileName;
                }

                MELROZODocument.HostDocumentChangedArgs args = new MELROZODocument.HostDocumentChangedArgs(newFileName);
                OnHostDocumentChanged(this, args);
            }
        }

        /// <summary>
        /// The shared gate for most public operations. It returns false and reports through
        /// CONTRACTS.Fail for a null or disposed document. Unlike IsDefined, it accepts an unsaved
        /// document or one with no models.
        /// </summary>
        private bool TryGetHostDocument(out Document document)
        {
            document = null;
            if (mDocument == null)
            {
                CONTRACTS.Fail("the host docuement was null");
                return false;
            }

            if (mDocument.IsDisposed)
            {
                CONTRACTS.Fail("the host document was disposed.");
                return false;
            }

            document = mDocument;
            return true;
        }

        /// <summary>
        /// Passes the host's FileSaved event on to the base class, which also holds the OnFileSaved
        /// event exposed through IHostDocument.
        /// </summary>
        private void DocumentSaved(object sender, FileSaveEventArgs e)
        {
            base.DocumentSaved();
        }

        /// <summary>
        /// Renames coming from Navisworks report didDocumentChange true. Save mutes this handler
        /// and announces its own rename with false.
        /// </summary>
        private void Document_FileNameChanged(object sender, EventArgs e)
        {
            if (mProcessFileNameChangedEvents)
            {
                bool didDocumentChange = true;
                CallOnFileNameChanged(didDocumentChange);
            }
        }

        /// <summary>
        /// mCurrentFileName is refreshed from the document only after the handlers run, and not at
        /// all when no handler is subscribed.
        /// </summary>
        private void CallOnFileNameChanged(bool didDocumentChange)
        {
            if (OnFileNameChanged != null)
            {
                OnFileNameChanged(this, new MELROZODocument.FileNameChangedArgs(didDocumentChange));

                mCurrentFileName = mDocument.CurrentFileName;
            }
        }

        /// <summary>
        /// When a type is given, the matching creator from GetElementCreators is tried first. If it
        /// yields null, or no type is given, CreateElementByAskingType inspects the item instead.
        /// Example: type Mesh runs NavisworksModelElement.Create, and if that returns null the item
        /// is still classified by asking. A disposed item returns null before any creator runs.
        /// </summary>
        internal IHostElement CreateElement(ModelItem item, GeometryType? type = null)
        {
            IHostElement retVal = null;
            if (item.IsDisposed)
            {
                return retVal;
            }

            if (type.HasValue)
            {
                Func<ModelItem, NavisworksDocument, Action<Guid, IHostElement, GeometryType, bool>, IHostElement> createElementMethod;
                if (GetElementCreators().TryGetValue(type.Value, out createElementMethod))
                {
                    retVal = createElementMethod(item, this, NotifyFirstTimeElementSeenThisSession);

                    if (retVal == null && item != null)
                    {
                        CONTRACTS.Fail("should have made an item");
                    }
                }
                else
                {
                    CONTRACTS.Fail("unexpected value");
                }
            }

            if (retVal == null)
            {
                retVal = CreateElementByAskingType(item);
            }

            return retVal;

        }

        /// <summary>
        /// Closing the Navisworks GUI closes the whole application controller singleton, not just
        /// this document.
        /// </summary>
        private void Application_GuiDestroying(object sender, EventArgs e)
        {
            ApplicationController.SingletonInstance.Close();
        }

        /// <summary>
        /// The element lookup is written before OnClose subscribers run. The method does nothing at
        /// all while mProcessOnCloseMessages is false.
        /// </summary>
        private void CallOnClose()
        {
            if (mProcessOnCloseMessages)
            {
                WriteElementLookupToDisk();

                if (OnClose != null)
                {
                    OnClose(this, EventArgs.Empty);
                }
            }
        }

        /// <summary>
        /// Within this class, OnClose is raised only by CallOnClose, OnHostDocumentChanged only by
        /// HostDocumentChanged, and OnFileNameChanged only by CallOnFileNameChanged.
        /// </summary>
        public event EventHandler OnClose;
        public event EventHandler<MELROZODocument.HostDocumentChangedArgs> OnHostDocumentChanged;
        public event EventHandler<MELROZODocument.FileNameChangedArgs> OnFileNameChanged;

        private void Application_ActiveDocumentChanging(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// The invalid-element handler is stored in the model manager first, so it stays set even
        /// when the document check fails and an empty list comes back. The section box is read once
        /// and passed to every model. It is null when iWithinSectionBox is false or when no enabled
        /// box can be read.
        /// </summary>
        public IList<IHostScanCloud> GetScanClouds(InvalidHostElementHandler.I iInvalidHostElementHandler, bool iWithinSectionBox)
        {
            mModelManager.SetInvalidHostElementHandler(iInvalidHostElementHandler);

            List<IHostScanCloud> retVal = new List<IHostScanCloud>();

            Document document;
            if (!TryGetHostDocument(out document))
            {
                return retVal;
            }

            OrientedBoundingBox navisworksSectionBox = null;
            if (iWithinSectionBox)
            {
                navisworksSectionBox = GetSectionBoxFromHost();
            }

            foreach (Model model in document.Models)
            {
                IList<IHostScanCloud> scans = mModelManager.GetScansFrom(model, NotifyFirstTimeElementSeenThisSession, navisworksSectionBox);
                if (scans.Count > 0)
                {
                    retVal.AddRange(scans);
                }
            }

            return retVal;
        }

        /// <summary>
        /// Compares the model translation with the scanner location using Vector3D.TolerantEquals,
        /// so small floating-point differences still count as equal. A null scanner location always
        /// yields false, because there is no position to match.
        /// </summary>
        private bool IsTheTranslationEqualToScannerLocation(Vector3D translation, Media3D.Point3D? scannerLocation)
        {
            bool doesModelHaveCorrectOffset = false;
            if (scannerLocation.HasValue)
            {
                Vector3D correctOffsetOfModelInWorldCoordinates = new Vector3D(scannerLocation.Value.X, scannerLocation.Value.Y, scannerLocation.Value.Z);
                if (Vector3D.TolerantEquals(translation, correctOffsetOfModelInWorldCoordinates))
                {
                    doesModelHaveCorrectOffset = true;
                }
                else
                {
                    doesModelHaveCorrectOffset = false;
                }
            }
            else
            {
                doesModelHaveCorrectOffset = false; // means that we don't know the scanner location and there is no valid position
            }
            return doesModelHaveCorrectOffset;
        }

        public ValneZa.Units? GetUnits()
        {
            Document document;
            if (!TryGetHostDocument(out document))
            {
                // Without a usable document there are no units.
                return null;
            }

            return NavisworksUtilities.Convert(document.Units);
        }



        /// <summary>
        /// Walks every model from its root item through the model manager and collects candidate
        /// items into one list. FilterObjects then drops hidden items and items that yield no host
        /// element. An unusable document gives an empty list, not null.
        /// </summary>
        public IList<IHostElement> GetAllModelElements()
        {
            IList<IHostElement> filteredVersionOfPreviouslySelectedItems = null;
            Document document;
            if (!TryGetHostDocument(out document))
            {
                filteredVersionOfPreviouslySelectedItems = new List<IHostElement>();
            }
            else
            {
                List<ModelItem> unfilteredPreviouslySelectedItems = new List<ModelItem>();
                foreach (Model model in document.Models)
                {
                    ModelItem rootNode = model.RootItem;
                    mModelManager.GetModelElements(rootNode, ref unfilteredPreviouslySelectedItems);
                }

                List<ModelItem> filteredNavisItems;
                filteredVersionOfPreviouslySelectedItems = FilterObjects(unfilteredPreviouslySelectedItems, out filteredNavisItems);
            }

            return filteredVersionOfPreviouslySelectedItems;
        }


        /// <summary>
        /// Returns host elements and, through the out list, the ModelItems they came from. Both are
        /// filled in the same order, so index i in one matches index i in the other. A failed
        /// document check leaves both lists empty.
        /// </summary>
        private IList<IHostElement> FilterObjects(List<ModelItem> unfilteredItems, out List<ModelItem> filteredNavisItems)
        {
            IList<IHostElement> filteredItems = new List<IHostElement>();
            filteredNavisItems = new List<ModelItem>();
            Document document;
            if (!TryGetHostDocument(out document))
            {
                return filteredItems;
            }

            foreach (ModelItem item in unfilteredItems)
            {
                // do any fitering you want here
                FilterObject(item, filteredNavisItems, filteredItems);
            }

            return filteredItems;
        }

        /// <summary>
        /// Appending variant used by GetSelection. Results go into the caller's lists instead of
        /// new ones, and there is no document check.
        /// </summary>
        private void FilterObjects(List<ModelItem> itemsToAdd, List<ModelItem> iofilteredNavisItems, IList<IHostElement> iofilteredItems)
        {
            foreach (ModelItem item in itemsToAdd)
            {
                FilterObject(item, iofilteredNavisItems, iofilteredItems);
            }
        }

        /// <summary>
        /// Hidden items are skipped outright. A visible item is recorded only if CreateElement
        /// produces an element, and then it is added to both lists together so they stay parallel.
        /// </summary>
        private void FilterObject(ModelItem item, List<ModelItem> iofilteredNavisItems, IList<IHostElement> iofilteredItems)
        {
            if (!item.IsHidden)
            {
                IHostElement newElement = CreateElement(item);
                if (newElement != null)
                {
                    iofilteredNavisItems.Add(item);
                    iofilteredItems.Add(newElement);
                }
            }
        }

        /// <summary>
        /// Classification order: a scan wins first. Next, the item's properties may decide, and any
        /// non-null answer is final: true creates a model element, while false creates nothing and
        /// skips the later checks. Only when the properties give no answer does having triangles
        /// create a model element. Anything left over is marked uninteresting, and null is
        /// returned.
        /// </summary>
        private IHostElement CreateElementByAskingType(ModelItem item)
        {
            IHostElement retVal = null;
            if (mModelManager.IsScan(item))
            {
                retVal = mModelManager.CreateScanFrom(item, this, NotifyFirstTimeElementSeenThisSession);
            }
            else if (NavisworksModelElement.UsePropertiesToDetermineIfAModelElement(item) is bool usePropertiesToDetermineIfWeMadeAModelElement)
            {
                if (usePropertiesToDetermineIfWeMadeAModelElement)
                {
                    retVal = NavisworksModelElement.Create(item, this, NotifyFirstTimeElementSeenThisSession);
                }
            }
            else if (mModelManager.HasTriangles(item))
            {
                retVal = NavisworksModelElement.Create(item, this, NotifyFirstTimeElementSeenThisSession);
            }
            else
            {
                NavisworksModelElement.MarkAsUninteresting(item);
            }

            return retVal;
        }

        /// <summary>
        /// The first two flags may not both be true, and tree traversal needs a GUID set. Either
        /// violation is reported and returns null, whereas an unusable document returns an empty
        /// list. The invalid-element handler is stored before these checks run.
        /// </summary>
        public IList<IHostElement> GetSelection(bool fixSelectionAccordingToOriginalVerityRules, InvalidHostElementHandler.I iInvalidHostElementHandler, bool iTraverseTreeToFindItemGuidsInSet, ISet<Guid> iGuidsToFilterFor)
        {
            mModelManager.SetInvalidHostElementHandler(iInvalidHostElementHandler);

            if (fixSelectionAccordingToOriginalVerityRules)
            {
                if (iTraverseTreeToFindItemGuidsInSet)
                {
                    CONTRACTS.Fail("both booleans cannot be true at the same time");
                    return null;
                }
            }

            if (iTraverseTreeToFindItemGuidsInSet && iGuidsToFilterFor == null)
            {
                CONTRACTS.Fail("set cannot be undefined if iTraverseTreeToFindItemGuidsInSet is true");
                return null;
            }

            List<IHostElement> filteredVersionOfPreviouslySelectedItems = new List<IHostElement>();

            Document document;
            if (!TryGetHostDocument(out document))
            {
                return filteredVersionOfPreviouslySelectedItems;
            }

            ModelItemCollection unfilteredPreviouslySelectedItems = document.CurrentSelection.SelectedItems;
            List<ModelItem> filteredNavisItems = new List<ModelItem>();

            // In the first mode, every selected item expands to all model elements under its
            // highest enclosing object node. Otherwise, point clouds expand the same way and other
            // items are filtered directly. With traversal on, the GUID matches found around each
            // item are filtered first, and the item itself is then always passed to FilterObject
            // as well.
            if (fixSelectionAccordingToOriginalVerityRules)
            {
                foreach (ModelItem item in unfilteredPreviouslySelectedItems)
                {
                    FixToConstituentsAndAdd(item, filteredVersionOfPreviouslySelectedItems, filteredNavisItems);
                }
            }
            else
            {
                foreach (ModelItem item in unfilteredPreviouslySelectedItems)
                {
                    if (mModelManager.IsPointCloud(item))
                    {
                        FixToConstituentsAndAdd(item, filteredVersionOfPreviouslySelectedItems, filteredNavisItems);
                    }
                    else
                    {
                        ModelItem justUseThisIfIterationListIsNull = item;
                        if (iTraverseTreeToFindItemGuidsInSet)
                        {
                            List<ModelItem> listOfItemsToFilterOn = TraverseTreeToFindItemsWithGuidsInSet(item, iGuidsToFilterFor);
                            FilterObjects(listOfItemsToFilterOn, filteredNavisItems, filteredVersionOfPreviouslySelectedItems);
                        }
                        if (justUseThisIfIterationListIsNull != null)
                        {
                            FilterObject(justUseThisIfIterationListIsNull, filteredNavisItems, filteredVersionOfPreviouslySelectedItems);
                        }
                    }
                }
            }

            // The Navisworks selection is replaced with the ModelItems actually used, so reading
            // the selection also changes it in the host.
            document.CurrentSelection.CopyFrom(filteredNavisItems);

            return filteredVersionOfPreviouslySelectedItems;
        }

        /// <summary>
        /// An item whose own GUID is in the set is returned alone. Otherwise, the result is the
        /// first matching ancestor, if any, followed by all matching descendants from the element
        /// lookup. Example: a group whose GUID is not listed, with two listed children, gives those
        /// two children plus any listed ancestor. A missing lookup is reported and returns null.
        /// </summary>
        private List<ModelItem> TraverseTreeToFindItemsWithGuidsInSet(ModelItem item, ISet<Guid> guidsToLookFor)
        {
            var hostElementLookup = GetAllPreviouslyDefinedModelElementsNavisworksCast();
            List<ModelItem> modelItems = new List<ModelItem>();
            if (hostElementLookup == null)
            {
                CONTRACTS.Fail("lookup is null");
                return null;
            }

            Guid? itemGuid = NavisworksUtilities.GetGuid(item);
            if (itemGuid != null && guidsToLookFor.Contains((Guid)itemGuid))
            {
                modelItems.Add(item);
                return modelItems;
            }

            ModelItem parentItem = hostElementLookup.GetFirstParentFor(item, guidsToLookFor);
            if (parentItem != null)
            {
                modelItems.Add(parentItem);
            }

            IList<ModelItem> allChildrenOfItem = hostElementLookup.GetAllChildrenOf(item, guidsToLookFor);
            if (allChildrenOfItem != null)
            {
                modelItems.AddRange(allChildrenOfItem);
            }

            return modelItems;
        }

        /// <summary>
        /// modelItemsBeingUsed receives every item under the top object node, including ones
        /// FilterObjects dropped as hidden or without an element. modelElements receives only the
        /// created elements.
        /// </summary>
        private void FixToConstituentsAndAdd(ModelItem item, List<IHostElement> modelElements, List<ModelItem> modelItemsBeingUsed)
        {
            List<ModelItem> objectNodesAbove = ExtractObjectNodesAbove(item);
            List<ModelItem> filteredNavisItems;
            modelElements.AddRange(FilterObjects(objectNodesAbove, out filteredNavisItems));
            foreach (ModelItem mi in objectNodesAbove)
            {
                modelItemsBeingUsed.Add(mi);
            }
        }

        /// <summary>
        /// Walks up to the root and keeps the highest ancestor the model manager treats as an
        /// object node; if none qualifies, the item itself is used. Example: for root &gt; file
        /// &gt; object A &gt; object B &gt; geometry, starting at geometry, A is kept because it is
        /// higher than B, and every model element under A is returned.
        /// </summary>
        private List<ModelItem> ExtractObjectNodesAbove(ModelItem item)
        {
            ModelItem topLevelObjectNode = item;

            ModelItem currentItem = item;
            ModelItem parent = null;

            do
            {
                parent = currentItem.Parent; // parent is 'null' if you reach the root

                if (mModelManager.IsObjectNode(parent))
                {
                    topLevelObjectNode = parent;
                }

                currentItem = parent;
            } while (parent != null);

            List<ModelItem> retVal = new List<ModelItem>();
            mModelManager.GetModelElements(topLevelObjectNode, ref retVal);
            return retVal;
        }

        public IProgressBar CreateProgressBar(int totalNumberOfSteps, string iTitle = null, string iMessage = null)
        {
            return new NavisworksProgressBar(totalNumberOfSteps, iTitle, iMessage);
        }

        /// <summary>
        /// Works on a copy of the current selection, so the user's selection is untouched. The
        /// selected items get the 0.1 transparency override. The same collection is then inverted
        /// in place to cover everything else, point clouds are removed, and the rest get 15/16 =
        /// 0.9375, leaving the selection nearly opaque and its surroundings nearly see-through.
        /// </summary>
        public void EnterInspectionMode()
        {
            Document document;
            if (!TryGetHostDocument(out document))
            {
                return;
            }

            using (Selection newSelectionSet = document.CurrentSelection.CreateCopy())
            {
                double permanentTransparency = 15.0 / 16.0;
                double temporaryTransparency = 0.1;

                ModelItemCollection currentlySelectedItems = newSelectionSet.GetSelectedItems();
                document.Models.OverridePermanentTransparency(currentlySelectedItems, temporaryTransparency);
                currentlySelectedItems.Invert(document);
                ModelItemCollection filteredCollection = FilterOutPointCloudsOutOf(currentlySelectedItems);
                document.Models.OverridePermanentTransparency(filteredCollection, permanentTransparency);
            }
        }

        /// <summary>
        /// Point clouds are detected per model. Once a model is found to be a point cloud, it is
        /// remembered in the set, and its remaining items skip the IsPointCloud call. Items of
        /// other models are checked each time and kept.
        /// </summary>
        private ModelItemCollection FilterOutPointCloudsOutOf(ModelItemCollection selectedItems)
        {
            var newParts = new ModelItemCollection();
            HashSet<Model> pointCloudsAddedToTransparencyOverride = new HashSet<Model>();
            foreach (ModelItem modelItem in selectedItems)
            {
                if (!pointCloudsAddedToTransparencyOverride.Contains(modelItem.Model))
                {
                    if (!mModelManager.IsPointCloud(modelItem.Model))
                    {
                        newParts.Add(modelItem);
                    }
                    else
                    {
                        pointCloudsAddedToTransparencyOverride.Add(modelItem.Model);
                    }
                }
            }

            return newParts;
        }

        /// <summary>
        /// Gathers the root item of every point-cloud model and resets their permanent materials in
        /// one call. The using block then disposes the temporary collection.
        /// </summary>
        private void ResetAllPointCloudsToPermanentMaterials()
        {
            Document document;
            if (!TryGetHostDocument(out document))
            {
                return;
            }

            using (ModelItemCollection pointClouds = new ModelItemCollection())
            {
                foreach (Model model in document.Models)
                {
                    if (mModelManager.IsPointCloud(model))
                    {
                        pointClouds.Add(model.RootItem);
                    }
                }
                document.Models.ResetPermanentMaterials(pointClouds);
            }
        }

        /// <summary>
        /// Sets transparency 0 on every item except those of point-cloud models, which keep
        /// whatever override they had. A selection copy is used, so SelectAll does not change the
        /// user's selection.
        /// </summary>
        public void ExitInspectionMode()
        {
            Document document;
            if (!TryGetHostDocument(out document))
            {
                return;
            }

            using (Selection newSelectionSet = document.CurrentSelection.CreateCopy())
            {
                newSelectionSet.SelectAll();

                ModelItemCollection selectedItems = newSelectionSet.GetSelectedItems();
                ModelItemCollection filteredCollection = FilterOutPointCloudsOutOf(selectedItems);
                document.Models.OverridePermanentTransparency(filteredCollection, 0);
            }
        }

        /// <summary>
        /// SectionBoxCalculator builds the clipping-plane string, and the box may be null here. A
        /// redraw is requested only when Navisworks accepts the planes; otherwise the refusal is
        /// reported and the view is left as it was.
        /// </summary>
        private void ToggleSectionBoxMode(ISectionBox iSectionBox, bool iEnable)
        {
            Document document;
            if (!TryGetHostDocument(out document))
            {
                return;
            }

            var clippingPlanesString = CreateClippingPlanesString(iSectionBox, iEnable);
            if (mDocument.ActiveView.TrySetClippingPlanes(clippingPlanesString))
            {
                mDocument.ActiveView.RequestDelayedRedraw(ViewRedrawRequests.Generate);
            }
            else
            {
                CONTRACTS.Fail("we were unsuccessful at setting clipping planes.");
            }
        }

        private string CreateClippingPlanesString(ISectionBox iSectionBox, bool iEnable)
        {
            return SectionBoxCalculator.CreateClippingPlanesString(iSectionBox, iEnable);
        }

        /// <summary>
        /// Returns CurrentFileName, or an empty string when the document check fails.
        /// </summary>
        public string GetFileName()
        {
            Document document;
            if (!TryGetHostDocument(out document))
            {
                return string.Empty;
            }

            return document.CurrentFileName;
        }

        /// <summary>
        /// A missing document or document info is reported and gives an empty string.
        /// </summary>
        public string GetFileUUID()
        {
            string retVal = string.Empty;
            Document document;
            if (!TryGetHostDocument(out document))
            {
                CONTRACTS.Fail("Unable to get host Document.");
                return retVal;
            }
            // SourceGuid is read from DocumentInfo.Value, so a null value is reported first. The
            // GUID is returned in its default hyphenated string form.
            if (document.DocumentInfo.Value is null)
            {
                CONTRACTS.Fail("Document info for host document is null.");
                return retVal;
            }
            return document.DocumentInfo.Value.SourceGuid.ToString();
        }

        /// <summary>
        /// A document counts as defined only when AreAllPointersOkay and IsSavedToDisk both hold:
        /// not null, not disposed, at least one model, and a file name ending in .nwf or .nwd. Many
        /// public methods return null or do nothing when this is false.
        /// </summary>
        public bool IsDefined()
        {
            if (!AreAllPointersOkay())
            {
                return false;
            }

            if (!IsSavedToDisk())
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// An empty or whitespace FileName means the document was never saved. The extension check
        /// is an exact, case-sensitive string comparison. Example: 'site.nwd' passes, while
        /// 'site.NWD' counts as not saved.
        /// </summary>
        private bool IsSavedToDisk()
        {
            if (mDocument == null)
            {
                return false;
            }

            string renderFileName = mDocument.FileName; // <-- this may be empty for an unsaved document

            if (string.IsNullOrWhiteSpace(renderFileName))
            {
                return false;
            }

            string extension = Path.GetExtension(renderFileName);
            CONTRACTS.Assert(extension.Contains("."), "does contain point");

            if (extension != ".nwf" && extension != ".nwd")
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Checks the document reference, its disposal state and its model collection. An open but
        /// empty document has zero models and so returns false.
        /// </summary>
        private bool AreAllPointersOkay()
        {
            if (mDocument == null)
            {
                return false;
            }

            if (mDocument.IsDisposed)
            {
                return false;
            }

            if (mDocument.Models == null)
            {
                return false;
            }

            if (mDocument.Models.Count == 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Unlike IsDefined, this does not stop at an unsaved document. The user is asked for a new
        /// .nwf path, and the result of TrySaveFile decides. Cancelling the dialog, or having no
        /// models at all, returns false.
        /// </summary>
        public bool TryDefineHostDocument()
        {
            if (!AreAllPointersOkay())
            {
                return false;
            }

            if (!IsSavedToDisk())
            {
                bool wasCanceled = false;
                string newHostDocumentProjectName = AskUserForA_NEW_HostProjectName(out wasCanceled);
                if (wasCanceled)
                {
                    return false;
                }

                return mDocument.TrySaveFile(newHostDocumentProjectName);
            }

            return true;
        }

        /// <summary>
        /// The suggested starting path is Untitled.nwf in the user's Personal folder.
        /// </summary>
        private string AskUserForA_NEW_HostProjectName(out bool wasCanceled)
        {
            string defaultPath = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Untitled.nwf";
            return MELROZOFormsPopupDialogs.ShowSaveAsDialog("Save Your Navisworks Project", "Navisworks File (*.nwf) | *.nwf", defaultPath, out wasCanceled);
        }

        /// <summary>
        /// Null when the document is not defined, and point-cloud models are left out. A model with
        /// publish properties reports its publish date; otherwise, the source file's last write
        /// time on disk is used.
        /// </summary>
        public FileNameWithTimeStampCollection.IReadOnly GetConstituentModelTimeStamps()
        {
            if (IsDefined())
            {
                FileNameWithTimeStampCollection.I newCollection = FileNameWithTimeStampCollection.Create();

                foreach (Model model in mDocument.Models)
                {
                    if (mModelManager.IsPointCloud(model))
                    {
                        continue;
                    }
                    string pathToModel = model.SourceFileName;
                    TimeStamp.I timeStampToUse = null;
                    if (model.PublishProperties != null)
                    {
                        timeStampToUse = TimeStamp.Create(model.PublishProperties.PublishDate);
                    }
                    else
                    {
                        var info = new FileInfo(pathToModel);
                        timeStampToUse = TimeStamp.Create(info.LastWriteTime);
                    }
                    FileNameWithTimeStamp.I newPair = FileNameWithTimeStamp.Create(pathToModel, timeStampToUse);
                    newCollection.Add(newPair);
                }

                return newCollection;
            }

            return null;
        }

        /// <summary>
        /// After IsDefined passes, the name is checked again and the file must still exist, so a
        /// defined document whose file was deleted or moved yields null.
        /// </summary>
        public FileNameWithTimeStamp.IReadOnly GetLastWriteTimeStamp()
        {
            if (!IsDefined())
            {
                return null;
            }

            string renderFileName = mDocument.FileName; // <-- this may be empty for an unsaved document
            if (string.IsNullOrWhiteSpace(renderFileName))
            {
                return null;
            }

            if (!File.Exists(renderFileName))
            {
                return null;
            }


            TimeStamp.I timeStamp = TimeStamp.Create(File.GetLastWriteTime(renderFileName));
            return FileNameWithTimeStamp.Create(renderFileName, timeStamp);

        }

        /// <summary>
        /// Elements that are not NavisworksElement.I, or whose ModelItem cannot be retrieved, are
        /// reported and skipped. The selection is cleared only after the loop and then filled, so
        /// an empty or fully rejected input leaves nothing selected.
        /// </summary>
        public void Select(IEnumerable<IHostElement> elements)
        {
            if (!IsDefined())
            {
                return;
            }
            DocumentCurrentSelection navisworksSelectedItems = mDocument.CurrentSelection;

            List<ModelItem> itemsAddedToSelection = new List<ModelItem>();
            foreach (var element in elements)
            {
                if (!(element is NavisworksElement.I navisworksElement))
                {
                    CONTRACTS.Fail("element null");
                    continue;
                }

                ModelItem item = null;
                if (!navisworksElement.TryGetHostObject(out item))
                {
                    CONTRACTS.Fail("no navis object");
                    item = null;
                }

                if (item != null)
                {
                    itemsAddedToSelection.Add(item);
                }
            }

            navisworksSelectedItems.Clear();
            navisworksSelectedItems.AddRange(itemsAddedToSelection);
        }

        /// <summary>
        /// Requires a defined document and a NavisworksModelElement. A transaction with the fixed
        /// name is opened only when none is active; otherwise the work joins the transaction
        /// already open, because BeginTransaction returns null inside one.
        /// </summary>
        public void PushPropertiesToHost(IHostElement hostElement, HashSet<Key.I> propertiesToRemoveFirst, IDictionary<Key.I, Value.IReadOnly> valuesToPush, System.Drawing.Color? colorToSetHostObjectTo)
        {
            if (!IsDefined())
            {
                return;
            }

            string transactionName = "Verity Properties Push";
            if (!(hostElement is NavisworksModelElement element))
            {
                CONTRACTS.Fail("element is not a navisworks element");
                return;
            }

            // Null and empty collections are both treated as empty, so the worker never enumerates
            // a null.
            bool isValuesToSetEmpty = false;
            if (valuesToPush == null || valuesToPush.Count < 1)
            {
                isValuesToSetEmpty = true;
            }

            bool isRemoveListEmpty = false;
            if (propertiesToRemoveFirst == null || propertiesToRemoveFirst.Count < 1)
            {
                isRemoveListEmpty = true;
            }

            if (!mDocument.IsActiveTransaction)
            {
                using (var transaction = BeginTransaction(transactionName))
                {
                    PushPropsToHostNoTransaction(propertiesToRemoveFirst, valuesToPush, colorToSetHostObjectTo, element, isValuesToSetEmpty, isRemoveListEmpty);
                }
            }
            else
            {
                PushPropsToHostNoTransaction(propertiesToRemoveFirst, valuesToPush, colorToSetHostObjectTo, element, isValuesToSetEmpty, isRemoveListEmpty);
            }
        }

        /// <summary>
        /// The order is fixed: removals first, then the colour, then the new values. Example: a key
        /// present in both propertiesToRemoveFirst and valuesToPush is removed and then set again,
        /// so it ends with the pushed value.
        /// </summary>
        private static void PushPropsToHostNoTransaction(HashSet<Key.I> propertiesToRemoveFirst, IDictionary<Key.I, Value.IReadOnly> valuesToPush, System.Drawing.Color? colorToSetHostObjectTo, NavisworksModelElement element, bool isValuesToSetEmpty, bool isRemoveListEmpty)
        {
            if (!isRemoveListEmpty)
            {
                foreach (Key.I propertyToRemoveFirst in propertiesToRemoveFirst)
                {
                    element.RemoveProperty(propertyToRemoveFirst);
                }
            }

            if (colorToSetHostObjectTo != null)
            {
                element.SetColor((System.Drawing.Color)colorToSetHostObjectTo);
            }

            if (!isValuesToSetEmpty)
            {
                foreach (KeyValuePair<Key.I, Value.IReadOnly> valuePair in valuesToPush)
                {
                    element.SetProperty(valuePair.Key, valuePair.Value);
                }
            }
        }

        /// <summary>
        /// For each element backed by a NavisworksModelElement, descends to the first tree level
        /// holding several children and collects those that have triangles. Only elements that end
        /// up with two or more children enter the map. Elements backed by any other host type are
        /// reported and skipped.
        /// </summary>
        public IDictionary<MELROZOModelElement.I, IList<IHostModelElement>> GetChildrenItemsFromHost(IList<MELROZOModelElement.I> elements)
        {
            Dictionary<MELROZOModelElement.I, IList<IHostModelElement>> mapOfGuidsToChildren = new Dictionary<MELROZOModelElement.I, IList<IHostModelElement>>();
            foreach (MELROZOModelElement.I element in elements)
            {
                if (!(element.HostObject is NavisworksModelElement navisworksModelElement))
                {
                    CONTRACTS.Fail("bad cast?");
                    continue;
                }

                List<IHostModelElement> allParents = new List<IHostModelElement>();
                GetChildrenAtLevelInTreeWhereThereAreMoreThanOne(navisworksModelElement.HostObject, ref allParents);
                if (allParents != null)
                {
                    if (allParents.Count > 1)
                    {
                        mapOfGuidsToChildren.Add(element, allParents);
                    }
                }
            }

            return mapOfGuidsToChildren;
        }

        /// <summary>
        /// Recurses down single-child chains and stops at the first level with at least two
        /// children. It then creates a model element for each child there that has triangles.
        /// Example: A &gt; B &gt; {C, D, E}, where C and D have triangles, gives C and D. A leaf
        /// adds nothing.
        /// </summary>
        private void GetChildrenAtLevelInTreeWhereThereAreMoreThanOne(ModelItem navisElement, ref List<IHostModelElement> childrenElements)
        {
            var children = navisElement.Children;

            int count = 0;
            foreach (ModelItem child in children)
            {
                count++;
            }

            if (count == 0)
            {
                CONTRACTS.Assert(childrenElements.Count == 0, "this is an assumption");
                return;
            }

            if (count == 1)
            {
                GetChildrenAtLevelInTreeWhereThereAreMoreThanOne(children.First, ref childrenElements);
                return;
            }

            foreach (ModelItem child in children)
            {
                if (mModelManager.HasTriangles(child))
                {
                    childrenElements.Add(NavisworksModelElement.Create(child, this, NotifyFirstTimeElementSeenThisSession));
                }
            }

            return;
        }

        /// <summary>
        /// The cast gives null when the base lookup is not the Navisworks kind;
        /// TraverseTreeToFindItemsWithGuidsInSet reports that case.
        /// </summary>
        private HostElementLookupNavisworks.I GetAllPreviouslyDefinedModelElementsNavisworksCast()
        {
            return GetAllPreviouslyDefinedModelElements() as HostElementLookupNavisworks.I;
        }

        /// <summary>
        /// Saves to the current file, or asks for an .nwf path when the document was never saved.
        /// File-name events from Navisworks are muted throughout. A rename is announced here with
        /// didDocumentChange false, and only when the save succeeded under a name different from
        /// the starting one.
        /// </summary>
        public void Save()
        {
            mProcessFileNameChangedEvents = false;
            bool wasCanceled = false;
            string renderFileName = mDocument.FileName; // <-- this may be empty for an unsaved document
            if (string.IsNullOrWhiteSpace(renderFileName))
            {
                renderFileName = MELROZOFormsPopupDialogs.ShowSaveAsDialog("Save", "Navisworks File Set (*.nwf)| *.nwf", null, out wasCanceled);
            }

            if (wasCanceled)
            {
                mProcessFileNameChangedEvents = true;
                return;
            }

            try
            {
                string prevFileName = renderFileName;
                var fileSaved = mDocument.TrySaveFile(renderFileName);
                // A failed save falls back to a Save As dialog. The proposed path is the current
                // one, or Untitled in the Personal folder when the path is relative. An extension
                // shorter than 7 characters counted from its dot is stripped, and .nwf is
                // appended. Example: 'C:\Projects\plan.nwd' has length 20 and its last dot at
                // index 16; 20 - 16 = 4 < 7, so the dialog proposes 'C:\Projects\plan.nwf'.
                if (!fileSaved)
                {
                    var path = renderFileName;
                    if (!Path.IsPathRooted(path))
                    {
                        path = System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + Path.DirectorySeparatorChar + "Untitled";
                    }

                    int lastDotIndex = path.LastIndexOf('.');
                    if (path.Length - lastDotIndex < 7)
                    {
                        path = path.Substring(0, lastDotIndex);
                    }
                    path += ".nwf";
                    renderFileName = MELROZOFormsPopupDialogs.ShowSaveAsDialog("Save", "Navisworks File Set (*.nwf)| *.nwf", path, out wasCanceled);
                    if (wasCanceled)
                    {
                        mProcessFileNameChangedEvents = true;
                        return;
                    }

                    fileSaved = mDocument.TrySaveFile(renderFileName);
                }

                if (fileSaved && (prevFileName != renderFileName))
                {
                    mCurrentFileName = renderFileName;
                    bool didDocumentChange = false;
                    CallOnFileNameChanged(didDocumentChange);
                }

                CONTRACTS.Assert(fileSaved, "must be successful");
            }
            catch (Exception e)
            {
                // Exceptions from saving are shown to the user instead of propagating, and
                // execution continues on to re-enable file-name events.
                MELROZOFormsPopupDialogs.ShowDialog("Error : " + e.Message, GetProduct());
            }

            mProcessFileNameChangedEvents = true;
        }

        /// <summary>
        /// Nothing happens when a defined document already has the requested file name. If any open
        /// document has content, the user must confirm first, because opening replaces it. While
        /// OpenFile runs, mProcessOnCloseMessages is false, so CallOnClose does nothing during that
        /// time.
        /// </summary>
        public void OpenHostDocument(string hostProjectName)
        {
            bool shouldReturn = false;
            if (IsDefined())
            {
                if ((hostProjectName == GetFileName()))
                {
                    shouldReturn = true;
                }
            }

            if (!shouldReturn)
            {
                bool isAnOpenDocumentNotClear = false;
                // Set when some document is not clear, meaning it has content.
                foreach (Document doc in Autodesk.Navisworks.Api.Application.Documents)
                {
                    if (!doc.IsClear)
                    {
                        isAnOpenDocumentNotClear = true;
                        break;
                    }
                }
                bool shouldOpenDocument = true;
                if (isAnOpenDocumentNotClear)
                {
                    StringBuilder messageForUser = new StringBuilder();
                    messageForUser.AppendLine("Do you want to open the Navisworks document which corresponds to the Verity Project?");
                    messageForUser.AppendLine();
                    messageForUser.AppendLine("NOTE: This will close your current Navisworks document.");
                    bool cancelled = false;
                    if (!MELROZOFormsPopupDialogs.AskUserYesNo(messageForUser.ToString(), GetProduct()) || cancelled)
                    {
                        shouldOpenDocument = false;
                    }
                }

                if (shouldOpenDocument)
                {
                    ApplicationAutomation automation = Autodesk.Navisworks.Api.Application.Automation;
                    mProcessOnCloseMessages = false;
                    automation.OpenFile(hostProjectName);
                    mProcessOnCloseMessages = true;
                }
            }
        }

        /// <summary>
        /// Returns null when the document is undefined or a transaction is already active.
        /// Transactions are not nested, which is why PushPropertiesToHost checks
        /// IsActiveTransaction before calling this.
        /// </summary>
        public MELROZOTransaction.I BeginTransaction(string name)
        {
            if (!IsDefined())
            {
                return null;
            }

            if (mDocument.IsActiveTransaction)
            {
                return null;
            }

            return MELROZOTransaction.Create(NavisworksTransaction.Create(mDocument, name));
        }

        /// <summary>
        /// Builds the target viewpoint on a copy of the active one and applies it with a single
        /// CopyViewpointFrom, with camera-change events muted throughout. Position, look-at point
        /// and up vector come from info. The focal distance is the length from position to focal
        /// point. The copy's current projection type chooses which view extents are requested.
        /// </summary>
        public void SetHostCameraStateTo(View3DInfo.I info)
        {
            mIgnoreCameraChangeEvent = true;
            using (var finalViewpoint = mDocument.ActiveView.CreateViewpointCopy())
            {
                Media3D.Point3D position = info.GetPosition();
                finalViewpoint.Position = new Point3D(position.X, position.Y, position.Z);

                Media3D.Point3D focalPoint = info.GetFocalPoint();
                finalViewpoint.PointAt(new Point3D(focalPoint.X, focalPoint.Y, focalPoint.Z));

                Media3D.Vector3D upDirection = info.GetUpDirection();
                finalViewpoint.AlignUp(new Vector3D(upDirection.X, upDirection.Y, upDirection.Z));

                Media3D.Vector3D focalVector = (focalPoint - position);
                finalViewpoint.FocalDistance = focalVector.Length;

                View3DInfo.FocalPointWindowRectangle frustum = null;
                if (finalViewpoint.Projection == ViewpointProjection.Orthographic)
                {
                    frustum = info.GetSizeOfViewAtFocalDistance(View3DInfo.ViewMode.Orthographic);
                }
                else
                {
                    frustum = info.GetSizeOfViewAtFocalDistance(View3DInfo.ViewMode.Perspective);
                }

                if (frustum != null)
                {
                    if (frustum.Width.HasValue)
                    {
                        if (frustum.Height.HasValue)
                        {
                            // The frustum size is enlarged along the longer screen side by the
                            // viewpoint's aspect ratio. Example: ratio 1.5 with 10 x 8 gives 15 x
                            // 8, and ratio 0.5 with 10 x 8 gives 10 x 16.
                            double aspectRatio = finalViewpoint.AspectRatio;
                            double horizontalDistance = (double)frustum.Width;
                            double verticalDistance = (double)frustum.Height;
                            // Constrain view based on aspect ratio, to ensure a horizontal distance always.
                            if (aspectRatio > 1.0)
                            {
                                horizontalDistance *= aspectRatio;
                            }
                            else
                            {
                                verticalDistance *= (1 / aspectRatio);
                            }
                            finalViewpoint.SetExtentsAtFocalDistance(horizontalDistance, verticalDistance);
                        }
                        else
                        {
                            CONTRACTS.Fail("height is null.");
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("width is null");
                    }
                }
                else
                {
                    CONTRACTS.Fail("vertical distance is null");
                }

                // mLastSetInfo is updated only after the viewpoint has been applied to the active
                // view.
                mDocument.ActiveView.CopyViewpointFrom(finalViewpoint, ViewChange.FitToWindow);

                mLastSetInfo = info.GetCopy();
            }
            // Set back to false only here, so camera-moved notifications start after the first
            // completed camera set.
            mIgnoreCameraChangeEvent = false;
            return;
        }

        /// <summary>
        /// The file dialog is filtered to .nwf files, and wasCanceled reports a dismissed dialog.
        /// </summary>
        public string AskUserForAHostProjectName(string pathToStartLookingFrom, out bool wasCanceled)
        {
            return MELROZOFormsPopupDialogs.ShowOpenFileDialog("Open Existing Navisworks Project", "Navisworks File (*.nwf) | *.nwf", pathToStartLookingFrom, out wasCanceled);
        }

        public void SelectAllItems()
        {
            if (IsDefined())
            {
                Document document = null;
                if (TryGetHostDocument(out document))
                {
                    document.CurrentSelection.SelectAll();
                }
            }
        }

        public HostRunTimeProductInfo.I GetHostRuntimeProductName()
        {
            return HostRunTimeProductInfo.Create(Autodesk.Navisworks.Api.Application.Version.RuntimeProductName);
        }

        /// <summary>
        /// Only the direct children of the selection-set root are searched by display name, so sets
        /// inside folders fall outside this lookup. A matching entry that is not a SelectionSet is
        /// reported as a bad cast. A found set replaces the current selection with its explicit
        /// items.
        /// </summary>
        public void SelectSelectionSet(string iIdentifier)
        {
            if (!IsDefined())
            {
                return;
            }
            Document document = null;
            if (!TryGetHostDocument(out document))
            {
                return;
            }
            var selectionSets = document.SelectionSets.RootItem.Children;
            if (selectionSets != null)
            {
                int index = selectionSets.IndexOfDisplayName(iIdentifier);
                if ((index >= 0) && (index < selectionSets.Count))
                {
                    SelectionSet selectionSetToUse = selectionSets[index] as SelectionSet;
                    if (selectionSetToUse != null)
                    {
                        document.CurrentSelection.Clear();
                        document.CurrentSelection.CopyFrom(selectionSetToUse.ExplicitModelItems);
                    }
                    else
                    {
                        CONTRACTS.Fail("bad cast");
                    }
                }
                else
                {
                    CONTRACTS.Fail("selection set was not found");
                }
            }
        }

        /// <summary>
        /// mDocument must be non-null and open, since nothing is checked first. The API viewpoint
        /// copy, the COM bridge camera of the current view and the last set info are combined into
        /// one View3DInfo.
        /// </summary>
        public View3DInfo.I GetHostDocumentCameraInfo()
        {
            InwNvCamera cameraInfo = Autodesk.Navisworks.Api.ComApi.ComApiBridge.State.CurrentView.ViewPoint.Camera;
            return View3DInfoNavisworks.Create(mDocument.ActiveView.CreateViewpointCopy(), cameraInfo, mLastSetInfo);
        }

        /// <summary>
        /// GUIDs are resolved through the element lookup, and unknown GUIDs or null entries are
        /// reported and skipped. The elements found go to Select, which replaces the current
        /// selection.
        /// </summary>
        public void SelectItems(ISet<Guid> items)
        {
            if (!IsDefined())
            {
                return;
            }

            IList<IHostElement> ItemsToSelect = new List<IHostElement>();

            HostElementLookup.I allPreviouslyDefinedModelElements = GetAllPreviouslyDefinedModelElements();
            IHostElement newItem = null;
            bool isScan = false;
            foreach (Guid guid in items)
            {
                if (!allPreviouslyDefinedModelElements.TryGetValue(guid, ref newItem, ref isScan))
                {
                    CONTRACTS.Fail("Item not found");
                    continue;
                }

                if (newItem != null)
                {
                    ItemsToSelect.Add(newItem);
                }
                else
                {
                    CONTRACTS.Fail("null item");
                }
            }

            Select(ItemsToSelect);
        }

        /// <summary>
        /// Null or empty input returns without touching the selection. Otherwise, element
        /// identifiers are collected into a set, which removes duplicates, before SelectItems runs.
        /// </summary>
        public void SelectInHost(IList<IC3DElement> selection)
        {
            if (selection == null || selection.Count <= 0)
            {
                return;
            }

            ISet<System.Guid> guids = new HashSet<Guid>();
            foreach (IC3DElement element in selection)
            {
                guids.Add(element.ElementIdentifier);
            }

            SelectItems(guids);
        }

        /// <summary>
        /// Always true, so the allowance checks in SetSectionBoxMode and DoesTheHostHaveASectionBox
        /// never stop those methods.
        /// </summary>
        public bool IsSectionBoxModeAllowedForHost()
        {
            return true;
        }

        /// <summary>
        /// The section box is converted only when transform, center and size are all supplied.
        /// Otherwise, a null box is passed on together with the on/off flag.
        /// </summary>
        public void SetSectionBoxMode(bool isSectionBoxModeOn, Media3D.Matrix3D? iTransform, Media3D.Point3D? iCenter, Media3D.Vector3D? iSize)
        {
            if (!IsSectionBoxModeAllowedForHost())
            {
                return;
            }

            ISectionBox convertedSectionBox = null;
            if (iTransform != null && iCenter != null && iSize != null)
            {
                convertedSectionBox = NavisworksSectionBox.ConvertToNavisworksSectionBox(iTransform, iCenter, iSize);
            }

            ToggleSectionBoxMode(convertedSectionBox, isSectionBoxModeOn);
        }

        /// <summary>
        /// The validity flag is discarded; callers get null for a disabled, unreadable or
        /// unconvertible box.
        /// </summary>
        public OrientedBoundingBox GetSectionBoxFromHost()
        {
            bool isValid = false; // sets the value by reference
            return GetSectionBoxWithInfoForValidity(out isValid);
        }

        /// <summary>
        /// The clipping-plane JSON from the active view is wrapped in a RestResponse so RestSharp's
        /// JsonDeserializer can parse it. A disabled box, a parse error (which is reported) or a
        /// failed conversion all give null. isValid is true only when a box comes back.
        /// </summary>
        private OrientedBoundingBox GetSectionBoxWithInfoForValidity(out bool isValid)
        {
            isValid = false;
            string rawData = mDocument.ActiveView.GetClippingPlanes();

            NavisworksSectionBox deserializedClippingPlanes;
            try
            {
                RestResponse toDeserialize = new RestResponse() { Content = rawData };
                deserializedClippingPlanes = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<NavisworksSectionBox>(toDeserialize);

                if (!deserializedClippingPlanes.Enabled)
                {
                    deserializedClippingPlanes = null;
                }
            }
            catch (Exception)
            {
                CONTRACTS.Fail("Couldn't deserialize the JSON string.");
                deserializedClippingPlanes = null;
            }

            OrientedBoundingBox boxToReturn = null;
            if (deserializedClippingPlanes != null)
            {
                boxToReturn = deserializedClippingPlanes.ConvertToOrientedBoundingBox();
                if (boxToReturn == null)
                {
                    isValid = false;
                }
                else
                {
                    isValid = true;
                }
            }
            return boxToReturn;
        }

        /// <summary>
        /// True only when an enabled section box can be read and converted; the box itself is
        /// thrown away.
        /// </summary>
        public bool DoesTheHostHaveASectionBox()
        {
            if (!IsSectionBoxModeAllowedForHost())
            {
                return false;
            }

            bool isOk = false;
            var info = GetSectionBoxWithInfoForValidity(out isOk);
            return isOk;
        }

        /// <summary>
        /// iIgnoreHidden is passed straight to Navisworks, and the box corners are copied into the
        /// shared Point and BoundingBox types. The result is null only when the document check
        /// fails.
        /// </summary>
        public BoundingBox GetBoundingBoxForEntireDocument(bool iIgnoreHidden)
        {
            Document document = null;
            if (!TryGetHostDocument(out document))
            {
                return null;
            }
            BoundingBox3D navisworksBoundingBox = document.GetBoundingBox(iIgnoreHidden);
            Point min = new Point(navisworksBoundingBox.Min.X, navisworksBoundingBox.Min.Y, navisworksBoundingBox.Min.Z);
            Point max = new Point(navisworksBoundingBox.Max.X, navisworksBoundingBox.Max.Y, navisworksBoundingBox.Max.Z);

            return new BoundingBox(min, max);
        }

        /// <summary>
        /// Supplies the base class with the Navisworks-specific element lookup, bound to this
        /// wrapper.
        /// </summary>
        protected override HostElementLookup.I vGetHostElementLookup()
        {
            return HostElementLookupNavisworks.Create(this);
        }

        /// <summary>
        /// Detaches the handlers attached in the constructor. The model and viewpoint handlers are
        /// removed from the document that is active at this moment, and the file handlers from
        /// mDocument.
        /// </summary>
        protected override void vDisposeInternalState()
        {
            Application.ActiveDocument.Models.CollectionChanging -= Application_ActiveDocumentChanging;
            Application.ActiveDocument.Models.CollectionChanged -= HostDocumentChanged;


            Application.ActiveDocument.CurrentViewpoint.Changed -= CurrentViewpoint_Changed;

            if (Application.Gui != null)
            {
                Application.Gui.Closing -= Application_GuiDestroying;
            }

            if(mDocument != null)
            {
                mDocument.FileNameChanged -= Document_FileNameChanged;
                mDocument.FileSaved -= DocumentSaved;
            }

            // Only this document stops being the current one; a newer one stays current.
            if (GetCurrentNavisworksDocument() == this)
            {
                sCurrentNavisworksDocument = null;
            }

        }

        /// <summary>
        /// Needs a non-empty name and a document with content. Otherwise, oErrors carries the
        /// reason, it is reported, and false is returned. Success means Automation.SaveFile
        /// returned without throwing. The OnDisposeAction sets mProcessOnCloseMessages to true when
        /// the using block ends, even if SaveFile throws.
        /// </summary>
        internal bool SaveNavisworksDocumentAs(string iName, out string oErrors)
        {
            oErrors = null;
            bool retVal = false;
            var automation = Autodesk.Navisworks.Api.Application.Automation;
            if (!string.IsNullOrEmpty(iName))
            {
                if (!mDocument.IsClear)
                {
                    mProcessOnCloseMessages = true;
                    using (var watcher = new OnDisposeAction(() => { mProcessOnCloseMessages = true; }))
                    {
                        automation.SaveFile(iName);
                        retVal = true;
                    }
                }
                else
                {
                    var str = @"Cannot save an clear Navisworks Document";
                    oErrors = str;
                    CONTRACTS.Fail(str);
                }
            }
            else
            {
                var str = @"Invalid string";
                oErrors = str;
                CONTRACTS.Fail(str);
            }

            return retVal;
        }

        /// <summary>
        /// The path must exist on disk before Automation.AppendFile is called; a missing file gives
        /// false, with the path in oErrors. Success means AppendFile returned without throwing.
        /// </summary>
        internal bool AppendModelToNavisworks(string iPathToModel, out string oErrors)
        {
            oErrors = null;
            bool retVal = false;
            mProcessOnCloseMessages = true;
            if (File.Exists(iPathToModel))
            {
                var automation = Autodesk.Navisworks.Api.Application.Automation;
                using (var watcher = new OnDisposeAction(() => { mProcessOnCloseMessages = true; }))
                {
                    automation.AppendFile(iPathToModel);
                    retVal = true;
                }
            }
            else
            {
                var str = $"{iPathToModel} does not exist on disk";
                oErrors = str;
                CONTRACTS.Fail(str);
            }

            return retVal;
        }

        /// <summary>
        /// Wraps the single path in a one-element array for the list version.
        /// </summary>
        internal bool SelectLoadedModelWithPath(string iPathToModel, out string oErrors)
        {
            string[] modelPathList = { iPathToModel };
            return SelectAListOfModelsInNavisworks(modelPathList, out oErrors);
        }

        /// <summary>
        /// Models are matched by exact file-name string through a dictionary built from the loaded
        /// models, so Dictionary.Add throws if two loaded models share a FileName. The selection is
        /// cleared first. Processing stops at the first path that is missing on disk or not loaded,
        /// leaving earlier roots selected and the message in oErrorString. Example: paths [a, b]
        /// with b not loaded selects a's root and returns false.
        /// </summary>
        internal bool SelectAListOfModelsInNavisworks(string[] iListOfModels, out string oErrorString)
        {
            oErrorString = null;
            bool retVal = false;
            mProcessOnCloseMessages = true;
            if (iListOfModels.Length != 0)
            {
                Dictionary<string, Model> pathToModelMap = new Dictionary<string, Model>();
                foreach (Model model in mDocument.Models)
                {
                    pathToModelMap.Add(model.FileName, model);
                }

                var automation = Autodesk.Navisworks.Api.Application.Automation;
                using (var watcher = new OnDisposeAction(() => { mProcessOnCloseMessages = true; }))
                {
                    // clear the selection.
                    mDocument.CurrentSelection.Clear();
                    foreach (string loadedModelPath in iListOfModels)
                    {
                        if (File.Exists(loadedModelPath))
                        {
                            if (pathToModelMap.TryGetValue(loadedModelPath, out var model))
                            {
                                mDocument.CurrentSelection.Add(model.RootItem);
                            }
                            else
                            {
                                retVal = false;
                                oErrorString = loadedModelPath + " is not loaded in Navsiworks.";
                                CONTRACTS.Fail(oErrorString);
                                break;
                            }
                        }
                        else
                        {
                            retVal = false;
                            oErrorString = loadedModelPath + " doesn't exist.";
                            CONTRACTS.Fail(oErrorString);
                            break;
                        }
                    }

                    retVal = oErrorString == null;
                }
            }
            else
            {
                retVal = false;
                oErrorString = "iListOfModelPath is empty.";
                CONTRACTS.Fail(oErrorString);
            }

            return retVal;
        }

        public bool DoINeedToRepairMeshes()
        {
            // This is true for now.
            return true;
        }

        public void SignalMatchViewFrame(bool iIsOn)
        {
            CONTRACTS.Warn("Currently we don't care about the match view frame being on.");
        }

        #region Interface
        // ------------------------------------------------------------------------------------
        #region Generated_Methods
        event EventHandler IHostDocument.OnFileSaved
        {
            add
            {
                // Subscriptions go to the base class event, so the interface and the base share
                // one subscriber list.
                base.OnFileSaved += value;
            }

            remove
            {
                base.OnFileSaved -= value;
            }
        }

        HostElementLookup.I IHostDocument.GetAllPreviouslyDefinedModelElements()
        {
            // The lookup comes from the base class, which builds it through vGetHostElementLookup.
            return base.GetAllPreviouslyDefinedModelElements();
        }

        void IHostDocument.SetNotifyPreviouslyUnseenElementFoundMethod(Action<Guid> notifyMethod)
        {
            base.SetNotifyPreviouslyUnseenElementFoundMethod(notifyMethod);
        }

        Product.I IHostDocument.GetProduct()
        {
            return base.GetProduct();
        }

        void IDisposable.Dispose()
        {
            // Disposal through IDisposable is handed entirely to the base class.
            base.Dispose();
        }
        // ------------------------------------------------------------------------------------
        #endregion
        #endregion
    }
}
