/*
 * Binds point clouds loaded from .rcs scan files to scan clouds that are located by their scanner
 * origin rather than by a point-set getter. A model counts as valid only when its file ends in
 * .rcs, while a model item also passes when its nearest model ends in .rcp. For a scan, the origin
 * is read from the item's Reality Capture property and moved into world space by composing every
 * ancestor's transform from the root down. It is then converted from the parent model's units to
 * the active document's units and passed to the RCS-format scan cloud with the item's source file.
 */
using System;
using System.Collections.Generic;
using ValneZa;
using ValneZa.HostElementImporter.Binding.DataSource.RecapSignature;
using ValneZa.HostElementImporter.Binding.HostApp;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;
using System.Windows.Media.Media3D;
using SelriLia;

namespace NavisWorksServices
{

    /// <summary>
    /// Getting RCS file location in real world coordinates
    /// </summary>
    internal static class HostElementImporterBinderRCSScan
    {
        /// <summary>
        /// Needs no creator, because the scan holds only the item, the file name and the origin
        /// point.
        /// </summary>
        public static HostElementImporterBindingToNavisworks.I Create()
        {
            return new Concrete();
        }

        class Concrete : HostElementImporterBindingToNavisworks.Base
        {
            public Concrete()
            {
                
            }

            protected override  NavisworksScanCloud.I vCreateFrom(ModelItem item, Action<Guid, IHostElement, 
                ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession)
            {
                return CreateRCSScanFrom(item, iNotifyFirstTimeElementSeenThisSession);
            }

            protected override bool vIsValid(global::Autodesk.Navisworks.Api.Model model)
            {
                return IsModelFromA_RCS_File(model);
            }


            /// <summary>
            /// Walks up parents until a model is found; no model up to the root gives false.
            /// </summary>
            bool IsModelItemFromA_RCS_OR_RCP_File(ModelItem iModelItem)
            {
                bool isValid = false;
                Model pModel = iModelItem.Model;
                if(pModel != null)
                {
                    isValid = IsModelFromA_RCS_File(pModel);
                    // The .rcp test runs only after the .rcs test fails, so either extension is
                    // accepted here.
                    if(!isValid)
                    {
                        isValid = HostElementImporterBindingToNavisworks.DoesModelFileNameEndWith(pModel,".rcp");
                    }
                }
                else
                {
                    ModelItem parent = iModelItem.Parent;
                    if(parent != null)
                    {
                        isValid = IsModelItemFromA_RCS_OR_RCP_File(parent);
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                return isValid;
            }

            bool IsModelFromA_RCS_File(Autodesk.Navisworks.Api.Model model)
            {
                bool isValid = false;

                isValid = HostElementImporterBindingToNavisworks.DoesModelFileNameEndWith(model,".rcs");

                return isValid;
            }
            protected override bool vIsModelItemValid(ModelItem item)
            {
                return IsModelItemFromA_RCS_OR_RCP_File(item);
            }

            private NavisworksScanCloud.I CreateRCSScanFrom(ModelItem item, Action<Guid, ValneZa.IHostElement, 
                ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession,
                ValneZa.OrientedBoundingBox iBoxToCheckAgainst = null)
            {
                NavisworksScanCloud.I rtn = null;

                

                // Null when the item lacks the origin property; no scan is made then.
                System.Windows.Media.Media3D.Point3D? pointOptional =  GetScannerLocation(item);

                if(pointOptional != null)
                {
                    ValneZa.Units unit = NavisworksUtilities.Convert(Application.ActiveDocument.Units);

                    // Units are taken from the parent's model, so an item without a parent, or
                    // whose parent has no model, gets no scan even when it has an origin.
                    Model model = item.Parent?.Model;

                    if(model != null)
                    {
                        ValneZa.Units modelUnits = NavisworksUtilities.Convert(model.Units);

                        // The origin is rescaled from the model's units into the document's units,
                        // which are also the units stored with the scan.
                        System.Windows.Media.Media3D.Point3D point = NavisworksUtilities.Convert(pointOptional.Value,
                            modelUnits, unit);

                        string fileName = NavisworksUtilities.GetSourceFile(item);

                        rtn = NavisworksScanCloud.CreateRCSFormat(item, fileName, point, unit, iNotifyFirstTimeElementSeenThisSession, null);
                    }
                    else
                    {
                        rtn = null;
                    }
                }
                else
                {
                    rtn = null;
                }



                    return rtn;
            }

            public System.Windows.Media.Media3D.Point3D? GetScannerLocation(ModelItem item)
            {
                System.Windows.Media.Media3D.Point3D? scannerLocation;
                scannerLocation = null;

                // The origin is looked up by category and property name; a missing property leaves
                // the location null.
                DataProperty dp = NavisworksUtilities.GetPropertyFromModelItem(
                    item, "AutodeskRealityCaptureProps", "AutodeskRealityCaptureOrigin");

                if (dp != null)
                {
                    VariantData vData = dp.Value;
                     CONTRACTS.Assert(vData.IsPoint3D, "uh oh");
                    global::Autodesk.Navisworks.Api.Point3D vRaw
                        = vData.ToPoint3D();
                    ModelItem pParent = item.Parent;
                    // This is the origin in the item's own coordinates; it stays as is when the
                    // item has no parent.
                    scannerLocation = NavisworksUtilities.GetLocationFrom(vRaw);

                    

                    if(pParent != null)
                    {
                        IList<ModelItem> parentsFirst = GetParentsRootFirst(item);

                        // Starts from identity and multiplies in each ancestor's transform in
                        // root-first order; an ancestor with a null transform is skipped.
                        global::Autodesk.Navisworks.Api.Transform3D shared = global::Autodesk.Navisworks.Api.Transform3D.CreateIdentity();

                        foreach(ModelItem parent in parentsFirst)
                        {
                            if(parent != null && parent.Transform != null)
                            {
                                shared =  global::Autodesk.Navisworks.Api.Transform3D.Multiply(shared, parent.Transform);
                            }
                            else
                            {
                                CONTRACTS.Fail("is a null parent or transform");
                            }
                        }

                        // Every linear entry and the translation are divided by the X scale
                        // factor, so the resulting matrix drops that scale. Example: a composed
                        // transform with linear part 2×identity, an X scale of 2 and translation
                        // (10, 0, 0) becomes identity with translation (5, 0, 0), which moves an
                        // origin of (1, 1, 1) to (6, 1, 1).
                        global::Autodesk.Navisworks.Api.Vector3D scale =     shared.Factor().Scale;
                        double[,] m = new double[3, 3];
                        for(int i = 0; i < 3; i++)
                        {
                            for (int j = 0; j < 3; j++)
                            {
                                // Entry (i, j) of the linear part goes into m[j, i], and the
                                // constructor below reads m column by column, so row i of Linear
                                // becomes row i of the WPF matrix.
                                m[j, i] = shared.Linear.Get(i, j)/scale.X;
                            }

                        }
                        global::Autodesk.Navisworks.Api.Vector3D t = shared.Translation.Multiply(1.0/scale.X);
                        // The translation goes in the bottom row, where WPF's Matrix3D keeps its
                        // offsets, and the last column is (0, 0, 0, 1), making this an affine
                        // transform.
                        Matrix3D matrix = new Matrix3D(m[0, 0], m[1, 0], m[2, 0], 0.0, m[0, 1], m[1, 1], m[2, 1], 0.0, m[0, 2], m[1, 2], m[2, 2], 0.0, t.X, t.Y, t.Z, 1.0);

                        

                         scannerLocation = matrix.Transform(scannerLocation.Value);

                    }
                } 
                
                



                return scannerLocation;
            }

            /// <summary>
            /// Excludes the item itself. For an item C under B under root A, the walk collects B
            /// and then A, and reversing gives A, B. The loop stops after 100 levels, so a deeper
            /// chain keeps only the 100 nearest parents.
            /// </summary>
            static IList<ModelItem> GetParentsRootFirst(ModelItem item)
            {
                List<ModelItem> rtn = new List<ModelItem>();

                int maxLoop = 100;
                ModelItem next = item;
                for(int i = 0; i < maxLoop; i++)
                {
                    if(next.Parent == null)
                    {
                        break;
                    }
                    else
                    {
                        rtn.Add(next.Parent);
                        
                        next = next.Parent;
                    }
                }

                rtn.Reverse();

                return rtn;
            }
        }
        
    }
}
