/*
 * Provides the shared helpers and the base class for the Navisworks scan bindings. Base implements
 * the public interface by forwarding each call to a protected abstract hook that each binding
 * overrides, and it supplies the parent walk that finds an item's source file name. The extension
 * helpers decide which file kinds a binding accepts.
 */
using System;
using Autodesk.Navisworks.Api;
using System.IO;
using SelriLia;

namespace NavisWorksServices
{
    internal static partial class HostElementImporterBindingToNavisworks
    {
        public static bool DoesModelFileNameEndWith(Model model, string iEnding)
        {
            bool rtn = false;
            if(null != model)
            {
                // A null model gives false without reading any file name.
                rtn = DoesFilenameEndWith(iEnding, model.FileName);
            }

            return rtn;
        }

        //can be used for scan cloud elements that contain geometry file extensions.
        public static bool DoesFilenameEndWith(string iEnding, string iFileName)
        {
            bool rtn = false;
            if (!string.IsNullOrEmpty(iFileName))
            {
                // Path.GetExtension keeps the dot and returns only the last extension, and only
                // that side is lowercased, so iEnding must be lowercase with its dot:
                // "scan.v2.RCS" gives ".rcs" and matches ".rcs", but "rcs" never matches.
                rtn = Path.GetExtension(iFileName).ToLower().Equals(iEnding);
            }
            return rtn;
        }

        public interface I : IRO, ValneZa.HostElementImporter.Binding.HostApp.I
        {
            #region Creator
            bool IsModelItemValid(ModelItem item);
            #endregion

            bool IsValid(Model model);

            NavisworksScanCloud.I CreateFrom(ModelItem item,
                Action<Guid, ValneZa.IHostElement, ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession,
                ValneZa.OrientedBoundingBox iBoxToCheckAgainst);
        }

        public abstract class Base : I, ValneZa.HostElementImporter.Binding.HostApp.IRO
        {
            protected abstract bool vIsModelItemValid(ModelItem item);

            protected abstract NavisworksScanCloud.I vCreateFrom(ModelItem item, 
                Action<Guid, ValneZa.IHostElement, 
                ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession);

            protected abstract bool vIsValid(Model model);
            public Base()
            {

            }

            public  NavisworksScanCloud.I CreateFrom(ModelItem item, 
                Action<Guid, ValneZa.IHostElement, 
                ValneZa.HostElement.GeometryType, bool> iNotifyFirstTimeElementSeenThisSession
                , ValneZa.OrientedBoundingBox iBoxToCheckAgainst)
            {
                return vCreateFrom(item, iNotifyFirstTimeElementSeenThisSession);
            }

           

            public bool IsModelItemValid(ModelItem item)
            {
                return vIsModelItemValid(item);
            }

            public bool IsValid(Model model)
            {
                return vIsValid(model);
            }

            /// <summary>
            /// Returns null for a null item or when no model exists up to the root; otherwise it
            /// returns the file name of the nearest model.
            /// </summary>
            protected string GetSourceFileNameFrom(ModelItem iModelItem)
            {
                string rtn = null;

                if(iModelItem != null)
                {
                    Model model = GetModelFromModelItem(iModelItem);

                    if(model != null)
                    {
                        rtn = model.FileName;
                    }
                }

                

                return rtn;
            }

            /// <summary>
            /// Recurses through parents until one has a model, so the result is the closest model
            /// at or above the item, or null at the root.
            /// </summary>
            Model GetModelFromModelItem(ModelItem iModelItem)
            {
                Model rtn = iModelItem.Model;
                if (rtn == null)
                {
                    ModelItem parent = iModelItem.Parent;
                    if (parent == null)
                    {
                        rtn = null;
                    }
                    else
                    {
                        rtn = GetModelFromModelItem(parent);
                    }
                }
                return rtn;
            }
        }
    }
}
