#region

using System;
using System.Collections.Generic;
using Autodesk.Navisworks.Api;
using SelriLia;
using ValneZa;

#endregion

namespace NavisWorksServices
{
    /// <summary>
    ///     This class is a factory for import binders.
    /// </summary>
    public static class ModelManager
    {
        #region Private Fields

        /// <summary>
        ///     The allow cloudworxs
        /// </summary>
        private const bool ALLOW_CLOUDWORXS = true;

        /// <summary>
        ///     The RECAP SDK turned on
        /// </summary>
        private const bool RECAP_SDK_TURNED_ON = false;

        #endregion

        #region Internal Methods

        /// <summary>
        ///     Factory method to create container
        /// </summary>
        /// <returns>I.</returns>
        internal static ModelManager.I Create()
        {
            // Each call builds a new manager, and that means its binder list is registered again.
            return new Concrete();
        }

        #endregion

        #region Internal Interfaces

        /// <summary>
        ///     Host element importer model manager interface (used on Navisworks side.)
        /// </summary>
        internal interface I : ValneZa.HostElementImporter.ModelManager.I,
            ValneZa.HostElementImporter.ModelManager.IRO
        {
            #region Public Methods

            /// <summary>
            ///     Creates the scan from.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="iDoc">The i document.</param>
            /// <param name="iNotifyFirstTimeElementSeenThisSession">
            ///     The i notify first time element seen this session.
            /// </param>
            /// <returns>I.</returns>
            NavisworksScanCloud.I CreateScanFrom(ModelItem item, NavisworksDocument iDoc,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession);

            /// <summary>
            ///     Gets the model elements.
            /// </summary>
            /// <param name="root">The root.</param>
            /// <param name="elements">The elements.</param>
            void GetModelElements(ModelItem root, ref List<ModelItem> elements);

            /// <summary>
            ///     Gets the scans from.
            /// </summary>
            /// <param name="model">The model.</param>
            /// <param name="notifyFirstTimeElementSeenThisSession">
            ///     The notify first time element seen this session.
            /// </param>
            /// <param name="boxToCutAgainst">The box to cut against.</param>
            /// <returns>IList&lt;IHostScanCloud&gt;.</returns>
            IList<IHostScanCloud> GetScansFrom(Model model,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> notifyFirstTimeElementSeenThisSession,
                OrientedBoundingBox boxToCutAgainst);

            /// <summary>
            ///     Tells is the item is a scan.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> if the item is a scan, <c>false</c> otherwise.</returns>
            bool IsScan(ModelItem item);

            /// <summary>
            ///     Determines whether [has triangles] [the specified item].
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> if [has triangles] [the specified item]; otherwise, <c>false</c>.</returns>
            bool HasTriangles(ModelItem item);

            /// <summary>
            ///     Determines whether a model item is a point cloud.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> has point cloud, <c>false</c> otherwise.</returns>
            bool IsPointCloud(ModelItem item);

            /// <summary>
            ///     Determines whether [is a point cloud] [the specified model].
            /// </summary>
            /// <param name="item">The model.</param>
            /// <returns><c>true</c> if [is a point cloud] [the specified model]; otherwise, <c>false</c>.</returns>
            bool IsPointCloud(Model item);

            /// <summary>
            ///     Determines whether [is object node] [the specified item].
            /// </summary>
            /// <param name="parent">The parent.</param>
            /// <returns><c>true</c> if [is object node] [the specified item]; otherwise, <c>false</c>.</returns>
            bool IsObjectNode(ModelItem parent);

            /// <summary>
            ///     Attempts to retrieve the fingerprint.
            /// </summary>
            /// <param name="iModelItem">The model item.</param>
            /// <returns>NavisworksElementFingerprint.</returns>
            HostElementLookupNavisworks.NavisworksElementFingerprint TryGetFingerprint(ModelItem iModelItem);

            #endregion
        }

        #endregion


        #region Private Classes

        /// <summary>
        ///     Host element importer model manager concrete (used on Navisworks side.)
        /// </summary>
        private class Concrete : ValneZa.HostElementImporter.ModelManager.Base, I
        {
            #region Public Constructors

            /// <summary>
            ///     Initializes a new instance of the <see cref="Concrete" /> class.
            /// </summary>
            public Concrete()
            {
                // The RCS binder is registered first, ahead of the factory binders. CreateScanFrom
                // tries binders in order and keeps the first non-null result, so this binder wins
                // whenever it accepts an item.
                this.AddBinder(HostElementImporterBinderRCSScan.Create());

                // If there is no factory, only the RCS binder is available, and the contract
                // failure reports it.
                if (this.GetFactory() != null)
                {
                    this.AddBinders(ValneZa.HostElementImporter.Manager.GetBinders(this.GetFactory()));
                }
                else
                {
                    CONTRACTS.Fail("Factory was null no binders created.");
                }
            }

            #endregion

            #region Public Methods

            /// <summary>
            ///     Gets the model elements.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="elements">The elements.</param>
            /// <exception cref="System.ArgumentNullException">item</exception>
            public void GetModelElements(ModelItem item, ref List<ModelItem> elements)
            {
                if (item != null)
                {
                    if (this.IsObjectNode(item))
                    {
                        elements.Add(item);
                    }
                    else
                    {
                        // Only a node that is not an object node is descended into, which is why
                        // leaves under a composite are not reached.
                        foreach (var child in item.Children)
                        {
                            this.GetModelElements(child, ref elements);
                        }
                    }
                }
                else
                {
                    throw new ArgumentNullException("item");
                }
            }

            /// <summary>
            ///     Determines whether [is object node] [the specified item].
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> if [is object node] [the specified item]; otherwise, <c>false</c>.</returns>
            public bool IsObjectNode(ModelItem item)
            {
                var retVal = false;

                if (item != null)
                {
                    // IsScan is evaluated last because it may scan all binders and recurse through
                    // the children, so it only runs when the cheap host flags are all false.
                    retVal = item.IsComposite || item.IsInsert || item.HasGeometry || this.IsScan(item);
                }
                else
                {
                    retVal = false;
                }

                return retVal;
            }

            /// <summary>
            ///     Tells is the item is a scan.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> if the item is a scan, <c>false</c> otherwise.</returns>
            public bool IsScan(ModelItem item)
            {
                var retVal = false;

                if (item != null)
                {
                    // An item whose parent has no model of its own is never treated as a scan,
                    // even if it holds point geometry.
                    var parent = item.Parent;
                    if (parent != null && parent.HasModel)
                    {
                        var parentModel = parent.Model;
                        // The model's format is tested first. Testing point geometry can walk the
                        // whole subtree and is only done when no binder knows the format.
                        retVal = this.IsModelFromAValidKnownFormat(parentModel) || this.IsPointCloud(item);
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else
                {
                    retVal = false;
                }

                return retVal;
            }

            /// <summary>
            ///     Determines whether a model item is a point cloud.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> has point cloud, <c>false</c> otherwise.</returns>
            public bool IsPointCloud(ModelItem item)
            {
                var retVal = false;

                if (item != null)
                {
                    var itemHasGeometry = item.HasGeometry;
                    // This value is not used. An item without children falls through the loop and
                    // keeps false.
                    var noChildren = item.Children.First == null;

                    if (itemHasGeometry)
                    {
                        retVal = IsPointGeometry(item.Geometry);
                    }
                    else
                    {
                        // This is an all-children test: the first child that is not a point cloud
                        // stops the loop with false.
                        foreach (var child in item.Children)
                        {
                            retVal = this.IsPointCloud(child);
                            if (!retVal)
                            {
                                break;
                            }
                        }
                    }
                }

                return retVal;
            }


            /// <summary>
            ///     Determines whether [has triangles in node] [the specified item].
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> if [has triangles in node] [the specified item]; otherwise, <c>false</c>.</returns>
            private bool HasTrianglesInNode(ModelItem item)
            {
                bool retVal = false;

                if (item.HasGeometry)
                {
                    PrimitiveTypes pt = item.Geometry.PrimitiveTypes;
                    // Uses HasFlag, so mixed primitive types that include triangles still count,
                    // unlike IsPointGeometry.
                    if (pt.HasFlag(PrimitiveTypes.Triangles))
                    {
                        retVal = true;
                    }
                    else
                    {
                        retVal = false;
                    }
                }
                else
                {
                    retVal = false;
                }

                return retVal;
            }

            /// <summary>
            ///     Determines whether the specified geometry is point geometry.
            /// </summary>
            /// <param name="geometry">The geometry.</param>
            /// <returns><c>true</c> if the specified geometry is point geometry; otherwise, <c>false</c>.</returns>
            public static bool IsPointGeometry(ModelGeometry geometry)
            {
                var retVal = false;

                if (geometry != null)
                {
                    // Exact equality, so geometry that mixes points with any other primitive type
                    // is not point geometry.
                    if (geometry.PrimitiveTypes != PrimitiveTypes.Points)
                    {
                        retVal = false;
                    }
                    else
                    {
                        retVal = true;
                    }
                }

                return retVal;
            }

            /// <summary>
            ///     Determines whether [has triangles] [the specified item].
            /// </summary>
            /// <param name="item">The item.</param>
            /// <returns><c>true</c> if [has triangles] [the specified item]; otherwise, <c>false</c>.</returns>
            public bool HasTriangles(ModelItem item)
            {
                bool retVal = false;
                if (item != null)
                {
                    bool hasTriangles = HasTrianglesInNode(item);
                    bool noChildren = item.Children.First == null;
                    if (hasTriangles)
                    {
                        return true;
                    }

                    // no triangle here and no children ... we can stop
                    if (noChildren)
                    {
                        return false;
                    }

                    foreach (ModelItem child in item.Children)
                    {
                        if (HasTriangles(child))
                        {
                            return true;
                        }
                    }
                }
                else
                {
                    // A null item fails the contract and then returns false, unlike
                    // GetModelElements, which throws.
                    CONTRACTS.Fail("Null item.");
                    return false;
                }


                return false;
            }

            /// <summary>
            ///     Attempts to retrieve the fingerprint.
            /// </summary>
            /// <param name="iModelItem">The model item.</param>
            /// <returns>NavisworksElementFingerprint.</returns>
            public HostElementLookupNavisworks.NavisworksElementFingerprint TryGetFingerprint(ModelItem iModelItem)
            {
                HostElementLookupNavisworks.NavisworksElementFingerprint retVal = null;
                // iterate through the list of binders
                foreach (var binder in this.GetBinders())
                {
                    var navisworksBinderCloudworx = binder as HostElementImporterBinderCloudworx.Concrete;

                    if (navisworksBinderCloudworx != null && navisworksBinderCloudworx.IsModelItemValid(iModelItem))
                    {
                        retVal = navisworksBinderCloudworx.TryGetFingerprint(iModelItem);
                    }
                }
                return retVal;
            }

            /// <summary>
            ///     Gets the scans from.
            /// </summary>
            /// <param name="model">The model.</param>
            /// <param name="iNotifyFirstTimeElementSeenThisSession">
            ///     The notify first time element seen this session.
            /// </param>
            /// <param name="iBoxToCheckAgainst">The I box to check against.</param>
            /// <returns>IList&lt;IHostScanCloud&gt;.</returns>
            public IList<IHostScanCloud> GetScansFrom(Model model,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession,
                OrientedBoundingBox iBoxToCheckAgainst = null)
            {
                IList<IHostScanCloud> retVal = new List<IHostScanCloud>();
                // Only direct children of the root become scans, one per child. Deeper structure
                // is left for the binders, and children that no binder accepts are skipped.
                if (this.IsPointCloud(model))
                {
                    ModelItem root = model.RootItem;
                    // A hidden root gives an empty list even when the model is a point cloud.
                    if (!root.IsHidden)
                    {
                        foreach (ModelItem child in root.Children)
                        {
                            NavisworksScanCloud.I pc =
                                this.CreateScanFrom(child, iNotifyFirstTimeElementSeenThisSession,
                                    iBoxToCheckAgainst);
                            if (pc != null)
                            {
                                retVal.Add(pc);
                            }
                        }
                    }
                }

                return retVal;
            }

            /// <summary>
            ///     Determines whether [is a point cloud] [the specified model].
            /// </summary>
            /// <param name="model">The model.</param>
            /// <returns><c>true</c> if [is a point cloud] [the specified model]; otherwise, <c>false</c>.</returns>
            public bool IsPointCloud(Model model)
            {
                bool retVal = false;
                if (model != null)
                {
                    if (this.IsModelFromAValidKnownFormat(model))
                    {
                        retVal = true;
                    }
                    else
                    {
                        // A model in an unknown format can still count if its root is a point
                        // cloud under the all-children rule in IsPointCloud.
                        retVal = this.IsPointCloud(model.RootItem);
                    }
                }


                return retVal;
            }

            /// <summary>
            ///     Creates scan from the specified item.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="iDoc">The i document.</param>
            /// <param name="iNotifyFirstTimeElementSeenThisSession">
            ///     The i notify first time element seen this session.
            /// </param>
            /// <returns>NavisworksScanCloud.I.</returns>
            public NavisworksScanCloud.I CreateScanFrom(ModelItem item, NavisworksDocument iDoc,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession)
            {
                // The document argument is not used, and no box is passed, so the intersection
                // test always passes.
                return this.CreateScanFrom(item, iNotifyFirstTimeElementSeenThisSession);
            }

            /// <summary>
            ///     Creates scan from the specified item.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="iNotifyFirstTimeElementSeenThisSession">
            ///     The callback on first time element seen this session.
            /// </param>
            /// <param name="iBoxToCheckAgainst">The box to check against for intersect operations.</param>
            /// <returns>NavisworksScanCloud.I.</returns>
            public NavisworksScanCloud.I CreateScanFrom(ModelItem item,
                Action<Guid, IHostElement, HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession,
                ValneZa.OrientedBoundingBox iBoxToCheckAgainst = null)
            {
                NavisworksScanCloud.I retVal = null;

                // Items outside the box are skipped without an invalid-item report. The report is
                // only for items inside the box that no binder could build.
                if (this.DoesItIntersect(item, iBoxToCheckAgainst))
                {
                    // iterate through the list of binders
                    foreach (var binder in this.GetBinders())
                    {
                        var navisworksBinder = binder as HostElementImporterBindingToNavisworks.I;

                        if (navisworksBinder == null)
                        {
                            CONTRACTS.Fail("bad cast.");
                        }
                        else if (navisworksBinder.IsModelItemValid(item))
                        {
                            retVal = navisworksBinder.CreateFrom(item, iNotifyFirstTimeElementSeenThisSession,
                                iBoxToCheckAgainst);

                            if (retVal != null)
                            {
                                // The first binder that accepts the item and builds a non-null
                                // scan wins, so the order of registration sets the priority.
                                break;
                            }
                        }
                    }

                    if (retVal == null)
                    {
                        // Reached when every binder either rejects the item or returns null.
                        this.ReportInvalidItem(item.DisplayName);
                    }
                }

                return retVal;
            }

            #endregion

            #region Private Methods

            /// <summary>
            ///     Determines whether any binder recognizes the model format.
            /// </summary>
            /// <param name="model">The model.</param>
            /// <returns><c>true</c> if a binder accepts the model, <c>false</c> otherwise.</returns>
            private bool IsModelFromAValidKnownFormat(Model model)
            {
                // A binder of the wrong type triggers a contract failure but does not stop the
                // search through the remaining binders.
                foreach (var binder in this.GetBinders())
                {
                    var navisworksBinder = binder as HostElementImporterBindingToNavisworks.I;

                    if (navisworksBinder != null)
                    {
                        if (navisworksBinder.IsValid(model))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        CONTRACTS.Fail("bad cast.");
                    }
                }

                return false;
            }

            /// <summary>
            ///     Does it intersect.
            /// </summary>
            /// <param name="item">The item.</param>
            /// <param name="iBoxToCheckAgainst">The box to check against.</param>
            /// <returns><c>true</c> if checked geometry intersect, <c>false</c> otherwise.</returns>
            private bool DoesItIntersect(ModelItem item, ValneZa.OrientedBoundingBox iBoxToCheckAgainst)
            {
                bool retVal = true;
                // A missing box means no filtering, so every item counts as intersecting.
                if (iBoxToCheckAgainst == null)
                {
                    retVal = true;
                    return retVal;
                }

                // The item's axis-aligned world box is tested against the oriented box. This is a
                // box-overlap test and can accept items whose actual points all lie outside.
                BoundingBox3D srcItemBoundingBox = item.BoundingBox();
                ValneZa.BoundingBox itemBoundingBox = new ValneZa.BoundingBox(
                    NavisworksUtilities.GetLocationFrom(srcItemBoundingBox.Min),
                    NavisworksUtilities.GetLocationFrom(srcItemBoundingBox.Max));

                if (OrientedBoundingBox.Intersect(iBoxToCheckAgainst, itemBoundingBox))
                {
                    retVal = true;
                }
                else
                {
                    retVal = false;
                }

                return retVal;
            }

            #endregion

            #region Protected Methods

            /// <summary>
            ///     vs the create factory.
            /// </summary>
            /// <returns>Factory.I.</returns>
            protected override ValneZa.HostElementImporter.Factory.I vCreateFactory()
            {
                // Supplies the factory that GetFactory returns in the constructor, and that
                // factory creates the format binders.
                return new ScanFactory();
            }

            #endregion


            #region Private Classes

            /// <summary>
            ///     Host element scan factory.
            /// </summary>
            private class ScanFactory : ValneZa.HostElementImporter.Factory.Base
            {
                #region Public Constructors

                /// <summary>
                ///     Initializes a new instance of the <see cref="ScanFactory" /> class.
                /// </summary>
                public ScanFactory()
                {
                }

                #endregion

                #region Protected Methods

                /// <summary>
                /// Leica-signature data is bound through the Cloudworx binder, which is the binder
                /// type TryGetFingerprint looks for.
                /// </summary>
                protected override ValneZa.HostElementImporter.Binding.HostApp.I vCreateLeicaScan(
                    ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.I creator)
                {
                    return HostElementImporterBinderCloudworx.Create(creator);
                }

                protected override ValneZa.HostElementImporter.Binding.HostApp.I vCreateRecapScan(
                    ValneZa.HostElementImporter.Binding.DataSource.RecapSignature.I creator)
                {
                    return HostElementImporterBinderRecap.Create(creator);
                }


                #endregion
            }

            #endregion
        }

        #endregion
    }
}
