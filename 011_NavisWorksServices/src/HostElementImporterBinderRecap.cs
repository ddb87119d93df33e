/*
 * Binds items from ReCap files (.rcs or .rcp) to scan clouds built from a point-set getter. The
 * factory wraps a Recap data-source creator, and the base class forwards validity checks and
 * creation to the overrides here. Both the model test and the item test, which climbs parents to
 * the nearest model, accept either extension. Creation resolves the source file name, takes the
 * geometry's active transform or identity when there is none, reads the active document's units
 * and hands all three to the creator.
 */
using System;
using ValneZa;
using ValneZa.HostElementImporter.Binding.DataSource.RecapSignature;
using ValneZa.HostElementImporter.Binding.HostApp;
using SelriLia;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;
using System.Windows.Media.Media3D;

namespace NavisWorksServices
{
    public static class HostElementImporterBinderRecap
    {
        internal static ValneZa.HostElementImporter.Binding.HostApp.I Create(ValneZa.HostElementImporter.Binding.DataSource.RecapSignature.I iCreator)
        {
            return new Concrete(iCreator);
        }

        private class Concrete : HostElementImporterBindingToNavisworks.Base
        {
            /// <summary>
            /// Held for the life of the binding; every scan's point-set getter comes from it.
            /// </summary>
            readonly ValneZa.HostElementImporter.Binding.DataSource.RecapSignature.I mCreator;
            public Concrete(ValneZa.HostElementImporter.Binding.DataSource.RecapSignature.I iCreator)
            {
                mCreator = iCreator;
                SelriLia.CONTRACTS.Assert(mCreator != null, "bad cast?");
            }

            protected override  NavisworksScanCloud.I vCreateFrom(ModelItem item,
                Action<Guid, IHostElement, ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession)
            {
               return this.CreateRecapScan(item,iNotifyFirstTimeElementSeenThisSession);
            }

            protected override bool vIsModelItemValid(ModelItem iModelItem)
            {
                return IsModelItemFromAValidRecapSource(iModelItem);
            }

            protected override bool vIsValid(global::Autodesk.Navisworks.Api.Model model)
            {
                return IsModelFromAValidRecapSource(model);
            }

            bool IsModelFromAValidRecapSource(Autodesk.Navisworks.Api.Model model)
            {
                bool isValid = false;

                bool isRCS = HostElementImporterBindingToNavisworks.DoesModelFileNameEndWith(model,".rcs");
                bool isRCP = HostElementImporterBindingToNavisworks.DoesModelFileNameEndWith(model,".rcp");

                // Either extension matches, and the file's extension is lowercased first, so
                // "Room.RCP" passes.
                isValid = isRCS || isRCP;

                return isValid;
            }

            bool IsModelItemFromAValidRecapSource(ModelItem iModelItem)
            {
                bool isValid = false;

                // A null model means the item sits below its file node; the parent chain is
                // searched until a model turns up, and the result is false if none does.
                Model pModel = iModelItem.Model;
                if (null != pModel)
                {
                    isValid = IsModelFromAValidRecapSource(pModel);
                }
                else
                {
                    ModelItem pParent = iModelItem.Parent;
                    if (null != pParent)
                    {
                        isValid = IsModelItemFromAValidRecapSource(pParent);
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                return isValid;
            }

            private NavisworksScanCloud.I CreateRecapScan(ModelItem item,
                Action<Guid, IHostElement, ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession)
            {
                NavisworksScanCloud.I rtn = null;


                // Empty when no model exists up the parent chain; no scan is built then.
                string fileName = GetSourceFileNameFrom(item);

                if (string.IsNullOrWhiteSpace(fileName))
                {
                    CONTRACTS.Fail("file name is not valid!");
                    return null;
                }

                if (mCreator == null)
                {
                    CONTRACTS.Fail("creator is null");
                    return null;
                }

                // Defaults to identity, so items without geometry or without an active transform
                // still get a scan, placed untransformed.
                System.Windows.Media.Media3D.Matrix3D matrix = System.Windows.Media.Media3D.Matrix3D.Identity;

                if(null != item.Geometry)
                {
                    if(null != item.Geometry.ActiveTransform)
                    {
                        matrix = NavisworksUtilities.Transform3DtoMatrix3D(item.Geometry.ActiveTransform);
                    }
                    else
                    {
                        CONTRACTS.Warn("active transform is null, setting it to identity."); 
                    }
                }
                else
                {
                    CONTRACTS.Warn("active transform is null, setting it to identity."); 
                }
                // Document units, not the model's, are used for both the getter and the scan.
                ValneZa.Units unit = NavisworksUtilities.Convert(Application.ActiveDocument.Units);

                
                // This creator takes the unit before the matrix.
                rtn = NavisworksScanCloud.Create(mCreator.CreatePointSetGetter(fileName,
                    unit,matrix), item, fileName, unit, iNotifyFirstTimeElementSeenThisSession);
                
                return rtn;
                
            }
        }
    }
}
