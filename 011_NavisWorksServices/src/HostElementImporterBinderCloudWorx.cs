/*
 * Binds Navisworks model items loaded from .cwprj project files to scan clouds. The factory wraps
 * a data-source creator, and the shared base class routes IsValid, IsModelItemValid and CreateFrom
 * to the overrides here. An item qualifies when the nearest model found by walking up its parents
 * has a .cwprj file name. CreateFrom then builds a point-set getter from that file name, the
 * item's geometry transform and the active document's units, and wraps it with the item in a scan
 * cloud.
 */
using System;
using ValneZa;
using ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature;
using ValneZa.HostElementImporter.Binding.HostApp;
using SelriLia;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace NavisWorksServices
{
    internal static class HostElementImporterBinderCloudworx
    {
        /// <summary>
        /// Returns the binding as the host-app interface; the creator is the only state it holds
        /// and is kept for every later scan creation.
        /// </summary>
        public static ValneZa.HostElementImporter.Binding.HostApp.I Create(ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.I iCreator)
        {
            return new Concrete(iCreator);
        }

        internal class Concrete : HostElementImporterBindingToNavisworks.Base
        {
            /// <summary>
            /// Supplies the point-set getter for each scan; it is set once in the constructor and
            /// never replaced.
            /// </summary>
            readonly ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.I mCreator;
            public Concrete(ValneZa.HostElementImporter.Binding.DataSource.LeicaSignature.I iCreator)
            {
                mCreator = iCreator;
                CONTRACTS.Assert(mCreator != null, "bad cast?");
            }

            protected override  NavisworksScanCloud.I vCreateFrom(ModelItem item,
                Action<Guid, IHostElement, ValneZa.HostElement.GeometryType, bool>iNotifyFirstTimeElementSeenThisSession)
            {
                return this.CreateCloudWorxScan(item, iNotifyFirstTimeElementSeenThisSession);
            }

            protected override  bool vIsModelItemValid(ModelItem item)
            {
                return IsModelItemFromA_Cloudworx_File(item);
            }

            protected override bool vIsValid(global::Autodesk.Navisworks.Api.Model model)
            {
                return IsModelFromAValidCloudWorxSource(model);
            }

            bool IsModelFromAValidCloudWorxSource(Autodesk.Navisworks.Api.Model model)
            {
                bool isValid = false;

                // The file's extension is lowercased before comparing, so "Site.CWPRJ" passes,
                // while a null model or an empty file name gives false.
                isValid = HostElementImporterBindingToNavisworks.DoesModelFileNameEndWith(model,".cwprj");

                return isValid;
            }

            bool IsModelItemFromA_Cloudworx_File(ModelItem iModelItem)
            {
                bool isValid = false;

                // Items below a file node can have no model of their own, so the check climbs
                // parent by parent until one has a model; reaching the root without one gives
                // false.
                Model pModel = iModelItem.Model;
                if (pModel != null)
                {
                    isValid = IsModelFromAValidCloudWorxSource(pModel);
                }
                else
                {
                    ModelItem pParent = iModelItem.Parent;
                    if (pParent != null)
                    {
                        isValid = IsModelItemFromA_Cloudworx_File(pParent);
                    }
                    else
                    {
                        isValid = false;
                    }
                }

                return isValid;
            }

            /// <summary>
            /// Returns null when no source file name can be found, no creator is set or the item has
            /// no geometry, so callers must handle a missing scan.
            /// </summary>
            private NavisworksScanCloud.I CreateCloudWorxScan(ModelItem item,
                Action<Guid, IHostElement, ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession)
            {
                NavisworksScanCloud.I rtn = null;



                // Resolved by the same parent walk as the validity check, so an item that passed
                // validation yields its project file name.
                string fileName = GetSourceFileNameFrom(item);

                if(string.IsNullOrWhiteSpace(fileName))
                {
                    CONTRACTS.Fail("fileName is not valid!");
                    return null;
                }

                if(mCreator == null)
                {
                    CONTRACTS.Fail("creator is null");
                    return null;
                }
                // A file or group node has no geometry of its own and is no scan. Unlike the Recap
                // binder, ActiveTransform is used without a null check here.
                if (item.Geometry == null)
                {
                    return null;
                }
                // The geometry's active transform places the cloud; it is converted to a WPF
                // matrix before it is handed to the creator.
                System.Windows.Media.Media3D.Matrix3D matrix = NavisworksUtilities.Transform3DtoMatrix3D(item.Geometry.ActiveTransform);

                // Units come from the open document, not from the model, so the getter and the
                // scan share the document's unit system.
                ValneZa.Units unit = NavisworksUtilities.Convert(Application.ActiveDocument.Units);
                

                // This creator takes the matrix before the unit, the reverse of the Recap
                // creator's argument order.
                rtn =   NavisworksScanCloud.Create(mCreator.CreatePointSetGetter(fileName,
                    matrix, unit), item, fileName, unit, iNotifyFirstTimeElementSeenThisSession);

                return rtn;
            }

            internal HostElementLookupNavisworks.NavisworksElementFingerprint TryGetFingerprint(ModelItem iModelItem)
            {
                // Keyed on the display name of the first entry in the item's Ancestors collection,
                // so items sharing that ancestor give the same fingerprint.
                return HostElementLookupNavisworks.NavisworksElementFingerprint.Create(iModelItem.Ancestors.First.DisplayName);
            }
        }
       
    }
}
