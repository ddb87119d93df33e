/*
 * Maps Navisworks model items to stored host element records keyed by GUID, and answers "nearest
 * ancestor" and "all descendants" queries over those records. The lookup gathers GUID-bearing
 * items from each model in the document. It builds records holding an item's index path, geometry
 * type and fingerprint, and writes and reads them through a builder in a fixed field order. Parent
 * and child queries go through a search tree keyed by index path. The tree is built lazily from
 * the current host's records on the first query and cleared in vOnAdd, so the next query rebuilds
 * it. When a stored record's item has no GUID, a fingerprint comparison or a caller-supplied
 * callback decides whether the expected GUID is written onto the item.
 */
namespace NavisWorksServices
{
    using Autodesk.Navisworks.Api;
    using Autodesk.Navisworks.Api.DocumentParts;
    using SelriLia;
    using ValneZa;
    using static ValneZa.HostElementLookup;
    using static ValneZa.HostElementLookup.HostElementInfo;
    using static ValneZa.HostElementLookup.HostElementInfo.Builder;
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;

    /// <summary>   Host element lookup navisworks. </summary>
    public static partial class HostElementLookupNavisworks
    {
        /// <summary>   Creates a navisworks concrete host element lookup. </summary>
        ///
        /// <param name="iDocument">   The document to host elements in. </param>
        ///
        /// <returns>   The new navisworks concrete host element lookup. </returns>
        public static I Create(NavisworksDocument iDocument)
        {
            // Returns the lookup bound to the given document; the base constructor also receives
            // the Navisworks host identifier, and later document access casts the stored document
            // back to NavisworksDocument.
            return new Concrete(iDocument);
        }

        /// <summary>   Base class for host elements in navisworks. This keeps track of the model item that the host element refers to. </summary>
        private class Concrete : ValneZa.HostElementLookup.Base,
                                I
        {
            /// <summary>
            /// Index over all records by index path. Null means it is not built yet or was cleared;
            /// GetSearchTree builds it on demand and reuses it until vOnAdd clears it again.
            /// </summary>
            private SearchTree.I mSearchTree;

            /// <summary>   Constructor. </summary>
            ///
            /// <param name="iDocument">   The document. </param>
            public Concrete(NavisworksDocument iDocument) : base(iDocument, HostIdentifier.sNavisworksHostIdentifier)
            {
            }

            /// <summary>   Executes the #add element with identifier action after doing some work. </summary>
            protected override void vOnAdd()
            {
                // Clearing here makes the next GetFirstParentFor or GetAllChildrenOf rebuild the
                // tree from the current host's records, so those queries see the entry just added
                // rather than a stale tree.
                mSearchTree = null;
            }

            /// <summary>   Gets all previously seen elements with unique identifier. </summary>
            ///
            /// <param name="iBar">         The bar. </param>
            ///
            /// <returns>   all previously seen elements with unique identifier. </returns>
            protected override Dictionary<Guid, IHostElement> vGetAllPreviouslySeenElementsWithGuid(IProgressBar iBar)
            {
                // Returned empty when the document is not a Navisworks document or the progress
                // bar is cancelled, never partially filled.
                Dictionary<Guid, IHostElement> _dictionary = new Dictionary<Guid, IHostElement>();
                NavisworksDocument doc = GetNavisworksDocument();
                if (doc != null)
                {
                    DocumentModels docModels = doc.Models;
                    // Collection runs over every model before any element is created, so a
                    // cancellation only has to be checked between models and at the end.
                    IList<KeyValuePair<Guid, ModelItem>> items = new List<KeyValuePair<Guid, ModelItem>>();
                    foreach (Autodesk.Navisworks.Api.Model _model in docModels)
                    {
                        // The list is shared across models, so items from every model accumulate
                        // in one list in model order.
                        NavisworksUtilities.GetAllItemsWithGuids(_model.RootItem, ref items);
                        if (iBar != null)
                        {
                            // Cancellation is checked before each progress update; breaking here
                            // leaves the collected items unused because the check below sees the
                            // cancelled bar. Example: with two models and a cancel after the
                            // first, the loop breaks at the second model and the method returns an
                            // empty dictionary.
                            if (iBar.IsCanceled())
                            {
                                break;
                            }
                            iBar.Update();
                        }
                    }
                    // A null bar means no progress reporting and no cancellation, so the
                    // dictionary is always filled in that case.
                    if (iBar == null || iBar.IsCanceled() == false)
                    {
                        foreach (KeyValuePair<Guid, ModelItem> _guidItemKeyValueP in items)
                        {
                            // The element is created with no geometry type. It is created even
                            // when its GUID is already present, and the duplicate is then
                            // discarded.
                            IHostElement _element = doc.CreateElement(_guidItemKeyValueP.Value, null);
                            // Two items that report the same identifier keep the first one's element.
                            if (!_dictionary.ContainsKey(_guidItemKeyValueP.Key))
                            {
                                _dictionary.Add(_guidItemKeyValueP.Key, _element);
                            }
                        }
                    }
                }
                return _dictionary;
            }

            /// <summary>   Gets the first parent for. </summary>
            ///
            /// <param name="item">         The item. </param>
            /// <param name="guidsToLookFor">  The unique identifiers to find. </param>
            ///
            /// <returns>   The first parent for. </returns>
            public ModelItem GetFirstParentFor(ModelItem item, System.Collections.Generic.ISet<Guid> guidsToLookFor)
            {
                // Builds the tree on first use from the current host's records; a null tree after
                // that is a contract failure and yields no result.
                SearchTree.I _tree = GetSearchTree();
                if (_tree == null)
                {
                    CONTRACTS.Fail("tree is null");
                    return null;
                }

                NavisworksDocument _doc = GetNavisworksDocument();
                if (_doc == null)
                {
                    return null;
                }
                // The tree is keyed by the same document index paths that records report through
                // GetPath, so the item's own path selects its node.
                Collection<int> _indexPath = _doc.Models.CreateIndexPath(item);
                // The search starts at the item's own node, so an item that is itself a record
                // whose GUID is in the set is returned as its own "first parent". A null result
                // means no node on the way to the root matched.
                HostElementInfoNavisworks.I _parentInfo = _tree.GetFirstParent(_indexPath, guidsToLookFor);
                if (_parentInfo == null)
                {
                    return null;
                }
                return _parentInfo.GetNavisworksItem();
            }

            /// <summary>   Gets all children of. </summary>
            ///
            /// <param name="item">         The item. </param>
            /// <param name="guidsToLookFor">  The unique identifiers to find. </param>
            ///
            /// <returns>   all children of. </returns>
            public IList<ModelItem> GetAllChildrenOf(ModelItem item, System.Collections.Generic.ISet<Guid> guidsToLookFor)
            {
                SearchTree.I _tree = GetSearchTree();
                if (_tree == null)
                {
                    CONTRACTS.Fail("tree is null");
                    return null;
                }
                NavisworksDocument _doc = GetNavisworksDocument();
                if (_doc == null)
                {
                    return null;
                }
                Collection<int> _indexPath = _doc.Models.CreateIndexPath(item);
                // The walk covers the item's node and its whole subtree, so the item itself is
                // included when its GUID is in the set; an item whose path has no node gives an
                // empty list.
                IEnumerable<HostElementInfoNavisworks.I> _children = _tree.GetAllChildren(_indexPath, guidsToLookFor);
                return GetItemsFrom(_children);
            }

            /// <summary>   Gets the items from. </summary>
            ///
            /// <param name="infoList"> List of infoes. </param>
            ///
            /// <returns>   The items from. </returns>
            private IList<ModelItem> GetItemsFrom(IEnumerable<HostElementInfoNavisworks.I> infoList)
            {
                // Converts records to model items, resolving each record's path on demand. Records
                // that fail to resolve are reported through the contract and skipped, so the
                // result can be shorter than the input.
                List<ModelItem> _items = new List<ModelItem>();
                if (infoList != null)
                {
                    foreach (HostElementInfoNavisworks.I _info in infoList)
                    {
                        ModelItem _item = _info.GetNavisworksItem();
                        if (_item != null)
                        {
                            _items.Add(_item);
                        }
                        else
                        {
                            CONTRACTS.Fail("info was null");
                        }
                    }
                }
                else
                {
                    CONTRACTS.Fail("infolist is null");
                }
                return _items;
            }

            /// <summary>   Gets search tree. </summary>
            ///
            /// <returns>   The search tree. </returns>
            private SearchTree.I GetSearchTree()
            {
                // Lazy build: the tree is created from every record the base reports for this
                // host, and kept until vOnAdd sets the field back to null.
                if (mSearchTree == null)
                {
                    mSearchTree = SearchTree.Create(GetAllHostElementInfoForCurrentHost());
                }
                return mSearchTree;
            }

            /// <summary>   Gets navisworks model. </summary>
            ///
            /// <returns>   The navisworks model. </returns>
            private NavisworksDocument GetNavisworksDocument()
            {
                // A failed cast is reported and returned as null; every caller in this class
                // treats a null document as "no result" rather than throwing.
                NavisworksDocument _navisDoc = this.GetDocument() as NavisworksDocument;
                if (_navisDoc == null)
                {
                    CONTRACTS.Fail("Couldn't cast IHostDocument to NavisworksDocument.");
                }
                return _navisDoc;
            }

            /// <summary>   Gets host element information. </summary>
            ///
            /// <param name="element">  The element. </param>
            /// <param name="id">       The unique identifier. </param>
            /// <param name="type">     The type. </param>
            ///
            /// <returns>   The host element information. </returns>
            protected override ValneZa.HostElementLookup.HostElementInfo.I vGetHostElement(
                                                    ValneZa.IHostElement element, 
                                                    System.Guid id, 
                                                    System.Nullable<ValneZa.HostElement.GeometryType> type,
                                                    IHostDocument hostDocument)
            {
                // Stays null on every failure path: wrong document type, an element of another
                // type, a null element or a missing host object. The caller gets null and the
                // contract reports the reason.
                HostElementInfo.I _info = null;
                if (hostDocument is NavisworksDocument)
                {
                    NavisworksElement.I _navisElement = element as NavisworksElement.I;
                    if (_navisElement != null)
                    {
                        ModelItem _item;
                        // Only an element that can hand back its underlying ModelItem produces a
                        // record; the record is built from that live item, so its path and
                        // fingerprint are taken now.
                        if (_navisElement.TryGetHostObject(out _item))
                        {
                            _info = HostElementInfoNavisworks.Create(id, _item, type, GetNavisworksDocument());
                        }
                        else
                        {
                            CONTRACTS.Fail("Couldn't get host object.");
                        }
                    }
                    else
                    {
                        if (element != null)
                        {
                            CONTRACTS.Fail("couldn't cast IHostElement to Navisworks Element. Type = " + element.GetType().ToString());
                        }
                        else
                        {
                            CONTRACTS.Fail("element is null");
                        }
                    }
                }
                else
                {
                    CONTRACTS.Fail("Host document is not navisworks document.");
                }
                return _info;
            }

            /// <summary>   Define navisworks information builder. </summary>
            ///
            /// <returns>    A NavisworksBuilder.I. </returns>
            protected override ValneZa.HostElementLookup.HostElementInfo.Builder.I vDefineInfoBuilder()
            {
                // The base uses this builder for Navisworks records, and the records stream
                // themselves through the same builder type, so the write and read layouts come
                // from one place.
                return HostElementInfoNavisworks.Builder.Create();
            }

            /// <summary>   Executes the #add element with identifier action to add to the search tree. </summary>
            ///
            /// <param name="elementInfo">      Information describing the element. </param>
            protected override void vAddElementWithID(ValneZa.HostElementLookup.HostElementInfo.I elementInfo)
            {
                HostElementInfoNavisworks.I _elementInfo = elementInfo as HostElementInfoNavisworks.I;
                // Records of another type are ignored. When the tree has not been built or was
                // cleared, nothing is added here, because the next GetSearchTree call builds the
                // tree from the host's full record set.
                if (_elementInfo != null && mSearchTree != null)
                {
                    mSearchTree.Add(_elementInfo);
                }
            }

            /// <summary>   Gets the model count. </summary>
            ///
            /// <returns>   The model count. </returns>
            protected override int vGetModelCount()
            {
                // Zero when the document is not a Navisworks document; otherwise the number of
                // models currently loaded in it.
                int _count = 0;
                NavisworksDocument _navisDoc = GetNavisworksDocument();
                if (_navisDoc != null)
                {
                    _count = _navisDoc.Models.Count;
                }
                return _count;
            }
        }

        #region fingerprint for navisworks elements

        /// <summary>
        /// Holds one string that identifies an item's content independently of its GUID. It is
        /// compared by exact string equality and streamed as a single string.
        /// </summary>
        public class NavisworksElementFingerprint : SelriLia.MELROZOStreamable.I
        {
            /// <summary>
            /// Expected non-null (asserted in the constructor); Matches calls Equals on it
            /// directly.
            /// </summary>
            private string mFingerprintString;

            public static HostElementLookupNavisworks.NavisworksElementFingerprint Create(string iFingerprintStr)
            {
                return new HostElementLookupNavisworks.NavisworksElementFingerprint(iFingerprintStr);
            }

            private NavisworksElementFingerprint(string iFingerprintStr)
            {
                // A null string breaks the Matches call later, so the contract flags it at
                // construction.
                SelriLia.CONTRACTS.Assert(iFingerprintStr != null, "null string input.");
                mFingerprintString = iFingerprintStr;
            }

            /// <summary>
            /// Three-valued result: null when there is no fingerprint to compare against, otherwise
            /// true or false by ordinal, case-sensitive string equality.
            /// CheckFingerprintAndIfNotAvailableAskUserForRebind treats null differently from
            /// false.
            /// </summary>
            internal bool? Matches(NavisworksElementFingerprint iFingerprint)
            {
                if (iFingerprint != null)
                {
                    return mFingerprintString.Equals(iFingerprint.GetFingerprintString());
                }
                return null;
            }

            public string GetFingerprintString()
            {
                return mFingerprintString;
            }

            public void StreamTo(SelriLia.MELROZOStream.Output.IRO writer)
            {
                // Writes only the string; StreamFrom reads it back with a single ReadString, so
                // the two must stay in step.
                writer.WriteString(mFingerprintString);
            }

            internal static NavisworksElementFingerprint StreamFrom(SelriLia.MELROZOStream.Input.IRO iReader)
            {
                // Mirror of StreamTo; passed as a delegate to ReadStreamableObject when
                // unstreaming a record.
                return NavisworksElementFingerprint.Create(iReader.ReadString());
            }
        }

        #endregion

        #region host element info for navisworks

        public static partial class HostElementInfoNavisworks
        {
            /// <summary>
            /// Builds a record from a stored path, as when unstreaming. The model item is not
            /// resolved here but on first need.
            /// </summary>
            public static I Create(Guid id,
                                   Collection<int> indexPath, 
                                   HostElement.GeometryType? type,
                                   NavisworksElementFingerprint iFingerprint, 
                                   IHostDocument iDocument)
            {
                return new Concrete(id, indexPath, type, iFingerprint, iDocument);
            }

            /// <summary>
            /// Builds a record from a live item; the path and fingerprint are computed from the
            /// document immediately.
            /// </summary>
            public static I Create(Guid id, ModelItem modelItem, HostElement.GeometryType? iType, NavisworksDocument navisDocument)
            {
                return new Concrete(id, modelItem, iType, navisDocument);
            }

            /// <summary>
            /// A record that keeps the item's index path and, once resolved, the ModelItem itself.
            /// Each can be derived from the other through the document, and the fingerprint is used
            /// to confirm a GUID-less item before rebinding it.
            /// </summary>
            private class Concrete : ValneZa.HostElementLookup.HostElementInfo.Base,
                                      I
            {
                /// <summary>
                /// Position of the item in the document as a list of child indices from the model
                /// root; this is the key used by the search tree and the form that is streamed.
                /// </summary>
                private Collection<int> mIndexPath;
                /// <summary>
                /// Cached live item. It is null for records read from a stream until it is
                /// resolved, and it can become disposed, which vCreateElement checks.
                /// </summary>
                private ModelItem mModelItem;
                /// <summary>
                /// Null when the item had no fingerprint or when the stream format did not carry
                /// one; in that case the rebind decision falls to the callback.
                /// </summary>
                private NavisworksElementFingerprint mFingerprint;

                /// <summary>   Constructor when you already have the collection of indices. </summary>
                ///
                /// <param name="id">               The unique identifier. </param>
                /// <param name="indexPath">        The index path. </param>
                /// <param name="type">             The type. </param>
                /// <param name="iFingerprint">     The fingerprint. </param>
                /// <param name="iDocument">        The document. </param>
                public Concrete(Guid id, 
                                 Collection<int> indexPath, 
                                 HostElement.GeometryType? type, 
                                 NavisworksElementFingerprint iFingerprint,
                                 IHostDocument iDocument)
                    : base(iDocument, id, type)
                {
                    // The model item is left null here; GetNavisworksItem or vCreateElement
                    // resolves it from the path when needed.
                    mIndexPath = indexPath;
                    mFingerprint = iFingerprint;
                }

                /// <summary>   Constructor with a model item; calculates the item's path and fingerprint from the document.  </summary>
                ///
                /// <param name="id">                   The unique identifier. </param>
                /// <param name="modelItem">            The model item. </param>
                /// <param name="iType">                Type of the. </param>
                /// <param name="navisworksDocument">   The navisworks document. </param>
                public Concrete(Guid id, ModelItem modelItem, HostElement.GeometryType? iType, NavisworksDocument navisworksDocument)
                    : base(navisworksDocument, id, iType)
                {
                    mModelItem = modelItem;
                    // Path and fingerprint are taken from the item now, so the record can be
                    // streamed without touching the item again.
                    mIndexPath = navisworksDocument.Models.CreateIndexPath(modelItem);
                    mFingerprint = navisworksDocument.TryGetFingerprint(mModelItem);
                }

                /// <summary>   Gets the path from the root of the model to the item referred to by this information. </summary>
                ///
                /// <returns>   The index path. </returns>
                public Collection<int> GetPath()
                {
                    // Derives the path from the cached item only when none is stored. Without an
                    // item it fails the contract and returns null.
                    if (mIndexPath == null)
                    {
                        if (mModelItem != null)
                        {
                            NavisworksDocument _doc = GetNavisworksDocument();
                            if (_doc != null)
                            {
                                mIndexPath = _doc.Models.CreateIndexPath(mModelItem);
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("model item is null");
                        }
                    }
                    return mIndexPath;
                }

                /// <summary>   Gets the navisworks item. </summary>
                ///
                /// <returns>   The navisworks item. </returns>
                public ModelItem GetNavisworksItem()
                {
                    // Resolves the stored path into the document's item once and caches it; later
                    // calls return the cached item without resolving again.
                    if (mModelItem == null)
                    {
                        if (mIndexPath != null)
                        {
                            NavisworksDocument _doc = GetNavisworksDocument();
                            if (_doc != null)
                            {
                                mModelItem = _doc.Models.ResolveIndexPath(mIndexPath);
                            }
                        }
                        else
                        {
                            CONTRACTS.Fail("path is null");
                        }
                    }
                    return mModelItem;
                }

                #region private

                /// <summary>   Creates an navisworks element. </summary>
                ///
                /// <param name="elementGuidToCheckAgainst">       The guid to check against. </param>
                /// <param name="wasTheGuidTheSame">   True if guid was the same. </param>
                ///
                /// <returns>   The new element. </returns>
                protected override IHostElement vCreateElement(Guid elementGuidToCheckAgainst, 
                                                               out bool wasTheGuidTheSame,
                                                               Func<bool> iShouldRebindItemWithNoGuid)
                {
                    // Set before any early return, so every null result from the item-lookup and
                    // GUID checks reports false.
                    wasTheGuidTheSame = false;

                    ModelItem _itemToUse = null;
                    NavisworksDocument _doc = GetNavisworksDocument();

                    // The cached item is reused only while it is still alive; otherwise the stored
                    // path is resolved again against the current document.
                    if (mModelItem == null || mModelItem.IsDisposed)
                    {
                        if (_doc != null)
                        {
                            _itemToUse = _doc.Models.ResolveIndexPath(mIndexPath);
                        }

                        if (_itemToUse == null)
                        {
                            CONTRACTS.Fail("item not found");
                        }
                        else if (_itemToUse.IsDisposed)
                        { 
                            CONTRACTS.Fail("item was disposed!");
                            // A resolved but disposed item cannot be used, so no element is
                            // produced.
                            return null; 
                        }
                    }
                    else
                    {
                        _itemToUse = mModelItem;
                    }

                    if (_itemToUse == null)
                    {
                        return null;
                    }

                    // Three cases follow: the item has no GUID (check the fingerprint or ask the
                    // caller, then write the expected GUID); the item's GUID differs (reject); or
                    // it equals the expected GUID (accept).
                    Guid? _guid = NavisworksUtilities.GetGuid(_itemToUse);
                    if (_guid == null)
                    {
                        // Rejection here leaves the item untouched and returns null with
                        // wasTheGuidTheSame still false.
                        if(CheckFingerprintAndIfNotAvailableAskUserForRebind(_itemToUse, iShouldRebindItemWithNoGuid) == false)
                        {
                            return null;
                        }

                        ApplicationController _appController = ApplicationController.SingletonInstance;
                        Identifier _guidIdentifier = HostElement.GuidPropertyIdentifier;
                        ValneZa.Property.Key.I _propertyKeyToUseToSetGuid = _appController.GetProperty(_guidIdentifier.GUID);
                        // Stamps the expected GUID onto the item as a string property value, so
                        // later lookups find the item by GUID directly without another fingerprint
                        // check.
                        NavisworksUtilities.SetPropertyOnItem(_itemToUse,
                                                              _propertyKeyToUseToSetGuid,
                                                              ValneZa.Property.Value.CreateFrom(elementGuidToCheckAgainst.ToString(), null));
                        // Reported as the same because the item now carries the expected GUID; the
                        // resolved item also replaces the cache.
                        wasTheGuidTheSame = true;
                        mModelItem = _itemToUse;
                    }
                    else
                    {
                        if (_guid.Value != elementGuidToCheckAgainst)
                        {
                            // An item that already carries a different GUID is a different
                            // element, so no element is created and the flag stays false.
                            return null;
                        }
                        wasTheGuidTheSame = true;
                        mModelItem = _itemToUse;
                    }

                    IHostElement _element = null;

                    if (_doc != null)
                    {
                        // The record's stored geometry type is passed through; a record without
                        // one creates the element with a null type, as the lookup's bulk scan
                        // does.
                        HostElement.GeometryType? _type = GetGeometryType();
                        if(_type == null)
                        {
                            _element = _doc.CreateElement(_itemToUse, null);
                        }
                        else
                        {
                            _element = _doc.CreateElement(_itemToUse,_type.Value);
                        }
                    }

                    return _element;
                }

                /// <summary>   Gets navisworks model. </summary>
                ///
                /// <returns>   The navisworks model. </returns>
                private NavisworksDocument GetNavisworksDocument()
                {
                    NavisworksDocument _doc = GetHostDocument() as NavisworksDocument;
                    // Records are only created with Navisworks documents by this class, so a
                    // failed cast is a contract failure; null is still returned to the caller.
                    CONTRACTS.Assert(_doc != null, "Document was unable to case.");
                    return _doc;
                }

                /// <summary>   Gets the index path. </summary>
                ///
                /// <returns>   The index path. </returns>
                public Collection<int> GetIndexPath()
                {
                    // Returns the stored path without deriving it. Records built from an item set
                    // it in the constructor, and unstreamed records set it from the stream, so the
                    // builder can write it.
                    return mIndexPath;
                }

                public NavisworksElementFingerprint GetFingerPrint()
                {
                    return mFingerprint;
                }

                /// <summary>   Check the fingerprint from this item versus the one saved and try to resolve the difference with the user. </summary>
                ///
                /// <param name="item">             The item. </param>
                /// <param name="iShouldRebindItemWithNoGuid">  true to i should rebind item with none unique identifier. </param>
                ///
                /// <returns>   true if we should use the item, false if not. </returns>
                private bool CheckFingerprintAndIfNotAvailableAskUserForRebind(ModelItem item, Func<bool> iShouldRebindItemWithNoGuid)
                {
                    // Decision table: fingerprints equal means use the item; fingerprints differ
                    // means reject without asking; no stored fingerprint, or no document to
                    // fingerprint the item with, means the callback decides, and a missing
                    // callback means reject.
                    bool _shouldUseItem = false;
                    bool? _matches = null;
                    if (mFingerprint != null)
                    {
                        NavisworksDocument _navisDoc = GetNavisworksDocument();
                        if (_navisDoc != null)
                        {
                            NavisworksElementFingerprint _fingerprint = _navisDoc.TryGetFingerprint(item);
                            // When the current item yields no fingerprint, Matches returns null,
                            // so the choice goes to the callback as if no fingerprint had been
                            // stored.
                            _matches = mFingerprint.Matches(_fingerprint);
                        }
                    }

                    if (_matches == null)
                    {
                        if (iShouldRebindItemWithNoGuid != null)
                        {
                            // Example: a record unstreamed from a format without fingerprints has
                            // mFingerprint null, so this callback alone decides whether the
                            // GUID-less item is rebound.
                            _shouldUseItem = iShouldRebindItemWithNoGuid();
                        }
                    }
                    else if(_matches.Value == false)
                    {
                        _shouldUseItem = false;
                    }
                    else if(_matches.Value == true)
                    {
                        _shouldUseItem = true;
                    }

                    return _shouldUseItem;
                }

                protected override void vStreamTo(SelriLia.MELROZOStream.Output.IRO writer)
                {
                    // Delegates to the builder so the field order written here matches the order
                    // vUnStream reads.
                    HostElementInfoNavisworks.Builder.Create().StreamTo(this, writer);
                }
            }
            #endregion

            #region builder

            public static partial class Builder
            {
                public static I Create()
                {
                    // Each call returns a new builder; it keeps no state between calls in the code
                    // shown here.
                    return new ConcreteBuilder();
                }

                private class ConcreteBuilder :
                    ValneZa.HostElementLookup.HostElementInfo.Builder.Base,
                    I
                {
                    public ConcreteBuilder()
                    {
                    }

                    /// <summary>
                    /// Write order is GUID, path as a list of integers, geometry type, fingerprint.
                    /// vUnStream reads in exactly this order, so any change must be made in both
                    /// places.
                    /// </summary>
                    protected override void vStreamTo(ValneZa.HostElementLookup.HostElementInfo.I info, 
                                                      SelriLia.MELROZOStream.Output.IRO writer)
                    {
                        // Only this file's record class is accepted; any other record type writes
                        // nothing and fails the contract, which leaves the stream without this
                        // record's fields.
                        HostElementInfoNavisworks.Concrete _concreteInfo = info as HostElementInfoNavisworks.Concrete;
                        if (_concreteInfo != null)
                        {
                            base.WriteGuid(_concreteInfo.GetElementIdentifier(), writer);

                            // The path is copied to a List because the writer takes a List of
                            // integers; an empty path writes an empty list.
                            List<int> _intList = _concreteInfo.GetIndexPath().ToList<int>();
                            writer.WriteListOfIntegers(_intList);

                            base.WriteGeometryType(_concreteInfo.GetGeometryType(), writer);

                            writer.WriteStreamableObject(_concreteInfo.GetFingerPrint());
                        }
                        else
                        {
                            CONTRACTS.Fail("Unable to cast.");
                        }
                    }

                    protected override ValneZa.HostElementLookup.HostElementInfo.I vUnStream(
                                            SelriLia.MELROZOStream.Input.IRO reader,
                                            IHostDocument document)
                    {
                        // The read order mirrors vStreamTo: GUID, path, geometry type, and then,
                        // only when the format includes it, the fingerprint.
                        Guid _id = base.ReadGuid(reader);
                        // Wraps the integers read into the Collection type that the tree and the
                        // document's path resolution use.
                        Collection<int> _indexPath = new System.Collections.ObjectModel.Collection<int>(reader.ReadListOfInts());

                        HostElement.GeometryType? _type = base.ReadGeometryType(reader);
                        
                        // Streams whose format lacks the fingerprint field yield a record with a
                        // null fingerprint, which sends later rebind decisions to the caller's
                        // callback.
                        bool _readerIncludesFingerprint = HostElement.CheckReaderFormatIncludeFingerPrintCheck(reader);

                        NavisworksElementFingerprint _fingerprint = null;
                        if(_readerIncludesFingerprint)
                        {
                            _fingerprint = reader.ReadStreamableObject<NavisworksElementFingerprint>(
                                                                              new Func<SelriLia.MELROZOStream.Input.IRO,NavisworksElementFingerprint>(NavisworksElementFingerprint.StreamFrom));
                        }

                        // The record is rebuilt from its stored path only; its model item is
                        // resolved from the document when first needed.
                        return HostElementInfoNavisworks.Create(_id, _indexPath, _type, _fingerprint, document);
                    }
                }
            }
            #endregion

            /// <summary>
            /// Read-only access to a record's live item and its index path; each can be derived
            /// lazily from the other.
            /// </summary>
            public interface IRO
            {
                ModelItem GetNavisworksItem();
                Collection<int> GetPath();
            }
        }
        #endregion

        #region search tree 

        /// <summary>
        /// A trie over index paths. Each node stands for one path prefix, is keyed by the child
        /// index at that depth, keeps a parent link for upward searches, and may hold the record
        /// whose path ends there.
        /// </summary>
        private static class SearchTree
        {
            public static I Create(IEnumerable<HostElementInfo.I> infoItems)
            {
                return new Concrete(infoItems);
            }

            private class Concrete : I
            {
                /// <summary>
                /// The root node stands for the empty path; every record's node hangs below it at a
                /// depth equal to its path length.
                /// </summary>
                private TreeRoot mRoot = new TreeRoot();

                public Concrete(IEnumerable<HostElementInfo.I> infoItems)
                {
                    // Records of another type are reported and skipped, so the tree holds only
                    // records that can report a Navisworks path.
                    foreach (HostElementInfo.I _resultHostInfo in infoItems)
                    {
                        HostElementInfoNavisworks.I _info = _resultHostInfo as HostElementInfoNavisworks.I;
                        if (_info != null)
                        {
                            Add(_info);
                        }
                        else
                        {
                            CONTRACTS.Fail("Unable to cast hostelementinfo to hostelementinfonavisworks.");
                        }
                    }
                }

                public void Add(HostElementInfoNavisworks.I elementInfo)
                {
                    // The record is placed at the node for its path; a second record with the same
                    // path replaces the first.
                    mRoot.Add(elementInfo.GetPath(), elementInfo);
                }

                /// <summary>
                /// An unknown path gives an empty list. Otherwise the start node and its entire
                /// subtree are searched, and the result order follows dictionary enumeration, not
                /// index order.
                /// </summary>
                public IList<HostElementInfoNavisworks.I> GetAllChildren(Collection<int> path, System.Collections.Generic.ISet<Guid> guidsToLookFor)
                {
                    List<HostElementInfoNavisworks.I> _children = new List<HostElementInfoNavisworks.I>();
                    TreeNode _node = mRoot.GetNode(path);
                    if (_node != null)
                    {
                        GetChildrenOfNode(_node, _children, guidsToLookFor);
                    }
                    return _children;
                }

                /// <summary>
                /// Depth-first, pre-order walk: the node's own record is checked before its
                /// children. guidsToLookFor must be non-null, because Contains is called on it
                /// without a check.
                /// </summary>
                private void GetChildrenOfNode(TreeNode node, List<HostElementInfoNavisworks.I> childItems, System.Collections.Generic.ISet<Guid> guidsToLookFor)
                {
                    HostElementInfoNavisworks.I _info = node.Info;
                    if(_info != null)
                    {
                        Guid _id = _info.GetElementIdentifier();
                        // Only records whose GUID is in the set are collected; nodes without a
                        // record are passed through, but their children are still searched.
                        if (guidsToLookFor.Contains(_id))
                        {
                            childItems.Add(_info);
                        }
                    }

                    IEnumerable<TreeNode> _childNodes = node.ListOfChildren();

                    if (_childNodes != null)
                    {
                        foreach (TreeNode _nodeIter in _childNodes)
                        {
                            GetChildrenOfNode(_nodeIter, childItems, guidsToLookFor);
                        }
                    }
                }

                /// <summary>   Gets the closest parent for this item.  There may be many matching items but a near parent might hold a value for the guid too before we prune it to find the 'true' parent. </summary>
                ///
                /// <param name="path">         The index path of the item. </param>
                /// <param name="guidsToLookFor">  The unique identifiers to find. </param>
                ///
                /// <returns>   The first parent. </returns>
                public HostElementInfoNavisworks.I GetFirstParent(Collection<int> path, System.Collections.Generic.ISet<Guid> guidsToLookFor)
                {
                    // The exact node is preferred; when the path is not in the tree, the search
                    // starts from the deepest existing prefix. Example: with nodes up to [0,2] and
                    // a query for [0,2,5,1], the search starts at [0,2] and climbs from there.
                    HostElementInfoNavisworks.I _closestParent = null;
                    TreeNode _node = mRoot.GetNode(path); 
                    if(_node == null)
                    {
                        _node = mRoot.GetParentNodeClosestTo(path);
                    }

                    if(_node != null)
                    {
                        GetFirstParentOfNode(_node, ref _closestParent, guidsToLookFor);
                    }
                    else
                    {
                        // GetParentNodeClosestTo only returns null on its unexpected-index branch,
                        // so a null node here means the path walk went wrong.
                        CONTRACTS.Fail("should at least get the root");
                    }
                    return _closestParent;
                }

                /// <summary>
                /// Climbs parent links from the start node toward the root and stops at the first
                /// record whose GUID is in the set. The start node itself is tested first, and the
                /// recursion depth is at most the path length plus one.
                /// </summary>
                private void GetFirstParentOfNode(TreeNode node, ref HostElementInfoNavisworks.I parent, System.Collections.Generic.ISet<Guid> guidsToLookFor)
                {
                    if (node == null)
                    {
                        return;
                    }

                    // The caller passes a null reference and the walk stops as soon as it finds a
                    // match, so reaching here with a parent already set is a contract failure.
                    if(parent != null)
                    {
                        CONTRACTS.Fail("parent already found");
                        return;
                    }
                    // check the parent.
                    HostElementInfoNavisworks.I _info = node.Info;

                    if (_info != null)
                    {
                        if (guidsToLookFor.Contains(_info.GetElementIdentifier()))
                        {
                            parent = _info;
                        }
                    }
                    if (parent != null)
                    {
                        return;
                    }

                    // The root's parent is null, which ends the climb at the null check above when
                    // no node matched.
                    GetFirstParentOfNode(node.Parent, ref parent, guidsToLookFor);
                }
            }

            private class TreeRoot
            {
                /// <summary>
                /// Root of the trie; its null parent is what stops upward searches.
                /// </summary>
                private TreeNode mRootNode = new TreeNode(parent: null);

                public TreeRoot()
                {

                }

                internal void Add(Collection<int> path, HostElementInfoNavisworks.I elementInfo)
                {
                    int currentIndex = 0;
                    // Paths are consumed from index 0, one segment per tree level.
                    mRootNode.Add(path, currentIndex, elementInfo);
                }

                internal TreeNode GetNode(Collection<int> path)
                {
                    int currentIndex = 0;
                    return mRootNode.GetNode(path, currentIndex);
                }

                /// <summary>   Returns the node that is the 'closest' to this node.  it assumed you have asked for a node that does not exist, but should exist (but may contain additional, unknown, subnodes) </summary>
                ///
                /// <param name="path">         The index path of the item. </param>
                ///
                /// <returns>   The parent node closest to. </returns>
                internal TreeNode GetParentNodeClosestTo(Collection<int> path)
                {
                    int currentIndex = 0;
                    // Intended for paths that are not in the tree exactly; it returns the root
                    // when even the first segment is unknown.
                    return mRootNode.GetParentNodeClosestTo(path, currentIndex);
                }
            }

            /// <summary>   Tree node. </summary>
            private class TreeNode
            {
                private HostElementInfoNavisworks.I mInfo;
                private TreeNode mParent;
                /// <summary>
                /// Children keyed by the child index at the next path position, so lookup per level
                /// is a dictionary probe and child order is not preserved.
                /// </summary>
                private Dictionary<int, TreeNode> mDictionaryOfNodes = new Dictionary<int, TreeNode>();

                public TreeNode(TreeNode parent)
                {
                    mParent = parent;
                }

                public HostElementInfoNavisworks.I Info
                {
                    get { return mInfo; }
                    internal set { mInfo = value; }
                }

                public TreeNode Parent
                {
                    get { return mParent; }
                }

                internal void Add(Collection<int> path, int currentIndex, HostElementInfoNavisworks.I elementInfo)
                {
                    // The path is fully consumed, so this node is the record's node; an existing
                    // record here is overwritten.
                    if (path.Count == currentIndex)
                    {
                        mInfo = elementInfo;
                    }
                    else if (path.Count > currentIndex)
                    {
                        int childIndex = path[currentIndex];

                        TreeNode _treeNode = null;
                        if (mDictionaryOfNodes.TryGetValue(childIndex, out _treeNode) == false)
                        {
                            // Missing intermediate nodes are created without a record and linked
                            // to this node, so upward climbs can pass through them.
                            _treeNode = new TreeNode(this);
                            mDictionaryOfNodes.Add(childIndex, _treeNode);
                        }

                        _treeNode.Add(path, currentIndex + 1, elementInfo);
                    }
                    else
                    {
                        // Unreachable while callers start at 0 and step by one, since the index
                        // can never pass the path length.
                        CONTRACTS.Fail("unexpected value");
                    }
                }

                internal IEnumerable<TreeNode> ListOfChildren()
                {
                    // Returns the live values view of the dictionary; adding nodes while a caller
                    // enumerates it would invalidate the enumeration.
                    return mDictionaryOfNodes.Values;
                }

                /// <summary>
                /// Exact lookup: returns null as soon as any segment has no child, without falling
                /// back to a prefix.
                /// </summary>
                internal TreeNode GetNode(Collection<int> path, int currentIndex)
                {
                    if(currentIndex == path.Count)
                    {
                        return this;
                    }
                    else if (currentIndex < path.Count)
                    {
                        TreeNode _retValue = null;
                        int childIndex = path[currentIndex];
                        if(mDictionaryOfNodes.TryGetValue(childIndex, out _retValue) == false)
                        {
                            return null;
                        }
                        return _retValue.GetNode(path, currentIndex + 1);
                    }
                    else
                    {
                        CONTRACTS.Fail("unexpected value");
                        return null;
                    }
                }

                /// <summary>
                /// Prefix lookup: returns the deepest existing node along the path. Example: with
                /// nodes only for [3], the query [3,1,4] finds no child 1 at depth 1 and returns
                /// the [3] node.
                /// </summary>
                internal TreeNode GetParentNodeClosestTo(Collection<int> path, int currentIndex)
                {
                    if (currentIndex == path.Count)
                    {
                        return this;
                    }
                    else if (currentIndex < path.Count)
                    {
                        TreeNode _retValue = null;
                        int childIndex = path[currentIndex];
                        if (mDictionaryOfNodes.TryGetValue(childIndex, out _retValue) == false)
                        {
                            return this;
                        }
                        return _retValue.GetParentNodeClosestTo(path, currentIndex + 1);
                    }
                    else
                    {
                        CONTRACTS.Fail("unexpected value");
                        return null;
                    }
                }
            }

            /// <summary>
            /// Adds insertion to the read-only queries, so that vAddElementWithID can update a tree
            /// it has already built.
            /// </summary>
            public interface I : IRO
            {
                void Add(HostElementInfoNavisworks.I elementInfo);
            }

            /// <summary>
            /// The read-only queries, both keyed by document index path and filtered to the given
            /// GUID set.
            /// </summary>
            public interface IRO
            {
                HostElementInfoNavisworks.I GetFirstParent(Collection<int> path, System.Collections.Generic.ISet<Guid> guidsToLookFor);
                IList<HostElementInfoNavisworks.I> GetAllChildren(Collection<int> path, System.Collections.Generic.ISet<Guid> guidsToLookFor);
            }
        }
        #endregion

        #region HostElementLookupNavisworks.IRO

        /// <summary>
        /// Adds queries by model item to the base lookup interface; both convert the item to its
        /// index path and search the lazily built tree.
        /// </summary>
        public interface IRO : ValneZa.HostElementLookup.IRO
        {
            ModelItem GetFirstParentFor(ModelItem item, System.Collections.Generic.ISet<Guid> guidsToLookFor);
            IList<ModelItem> GetAllChildrenOf(ModelItem item, System.Collections.Generic.ISet<Guid> guidsToLookFor);
        }
        #endregion
    }
}
