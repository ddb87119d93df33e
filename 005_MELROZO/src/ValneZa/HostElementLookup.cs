using System;
using System.Collections.Generic;
using System.Linq;

namespace ValneZa
{
    /// <summary>
    /// Finds a document's elements again by GUID, also in a later session: it keeps one
    /// HostElementInfo per element (how the host finds the object) and streams them to a file.
    /// </summary>
    public static partial class HostElementLookup
    {
        public interface IRO
        {
            bool Contains(Guid iGuid);

            /// <summary>The element with the GUID (and whether it is a scan); false when it is not found.</summary>
            bool TryGetValue(Guid iGuid, ref IHostElement ioElement, ref bool ioIsScan);

            void StreamTo(SelriLia.MELROZOStream.Output.IRO iWriter);
        }

        public interface I : IRO
        {
            /// <summary>Records (or renews) how to find the element with this GUID.</summary>
            void AddElementWithID(Guid iGuid, IHostElement iElement, HostElement.GeometryType? iType);

            /// <summary>Reads what StreamTo wrote, keeping the infos of this lookup's host.</summary>
            void UnStream(SelriLia.MELROZOStream.Input.IRO iReader);
        }

        public abstract class Base : I
        {
            private readonly IHostDocument mDocument;
            private readonly string mHostIdentifier;
            private readonly Dictionary<Guid, HostElementInfo.I> mInfos = new Dictionary<Guid, HostElementInfo.I>();
            private HostElementInfo.Builder.I mInfoBuilder;

            protected Base(IHostDocument iDocument, string iHostIdentifier)
            {
                mDocument = iDocument;
                mHostIdentifier = iHostIdentifier;
            }

            public IHostDocument GetDocument()
            {
                return mDocument;
            }

            public List<HostElementInfo.I> GetAllHostElementInfoForCurrentHost()
            {
                return mInfos.Values.ToList();
            }

            public bool Contains(Guid iGuid)
            {
                return mInfos.ContainsKey(iGuid);
            }

            public void AddElementWithID(Guid iGuid, IHostElement iElement, HostElement.GeometryType? iType)
            {
                HostElementInfo.I info = vGetHostElement(iElement, iGuid, iType, mDocument);
                if (info != null)
                {
                    mInfos[iGuid] = info;
                    vAddElementWithID(info);
                }
            }

            /// <summary>
            /// Asks the element's info first (items that lost their GUID are bound again only when
            /// their info's fingerprint matches); when that finds nothing, looks through every host
            /// object that carries a GUID and renews the infos of what it finds.
            /// </summary>
            public bool TryGetValue(Guid iGuid, ref IHostElement ioElement, ref bool ioIsScan)
            {
                IHostElement element = null;
                HostElementInfo.I info;
                if (mInfos.TryGetValue(iGuid, out info))
                {
                    bool wasTheGuidTheSame;
                    element = info.CreateElement(iGuid, out wasTheGuidTheSame, null);
                    if (!wasTheGuidTheSame)
                    {
                        element = null;
                    }
                }

                if (element == null)
                {
                    Dictionary<Guid, IHostElement> elements;
                    using (IProgressBar bar = mDocument.CreateProgressBar(vGetModelCount(), "Verity", "Looking for elements"))
                    {
                        bar.Start();
                        elements = vGetAllPreviouslySeenElementsWithGuid(bar);
                        bar.Stop();
                    }
                    foreach (KeyValuePair<Guid, IHostElement> pair in elements)
                    {
                        HostElementInfo.I renewed = pair.Value == null ? null : vGetHostElement(pair.Value, pair.Key, GeometryTypeOf(pair.Value), mDocument);
                        if (renewed != null)
                        {
                            mInfos[pair.Key] = renewed;
                        }
                    }
                    vOnAdd();
                    elements.TryGetValue(iGuid, out element);
                }

                if (element == null)
                {
                    return false;
                }
                ioElement = element;
                ioIsScan = element is IHostScanCloud;
                return true;
            }

            /// <summary>Host id, count, then each info (as the host's info builder writes it).</summary>
            public void StreamTo(SelriLia.MELROZOStream.Output.IRO iWriter)
            {
                iWriter.WriteString(mHostIdentifier);
                iWriter.WriteInt(mInfos.Count);
                foreach (HostElementInfo.I info in mInfos.Values)
                {
                    info.StreamTo(iWriter);
                }
            }

            public void UnStream(SelriLia.MELROZOStream.Input.IRO iReader)
            {
                if (iReader.ReadString() != mHostIdentifier)
                {
                    return;
                }
                int count = iReader.ReadInt();
                for (int i = 0; i < count; i++)
                {
                    HostElementInfo.I info = GetInfoBuilder().UnStream(iReader, mDocument);
                    mInfos[info.GetElementIdentifier()] = info;
                }
                vOnAdd();
            }

            private HostElementInfo.Builder.I GetInfoBuilder()
            {
                if (mInfoBuilder == null)
                {
                    mInfoBuilder = vDefineInfoBuilder();
                }
                return mInfoBuilder;
            }

            private static HostElement.GeometryType GeometryTypeOf(IHostElement iElement)
            {
                return iElement is IHostScanCloud ? HostElement.GeometryType.PointCloud : HostElement.GeometryType.Model;
            }

            /// <summary>Called after infos were added in bulk (read from a stream or renewed from the host).</summary>
            protected abstract void vOnAdd();

            /// <summary>Every host object that carries a GUID, as an element, by GUID.</summary>
            protected abstract Dictionary<Guid, IHostElement> vGetAllPreviouslySeenElementsWithGuid(IProgressBar iBar);

            /// <summary>The info that finds the element again; null when there is none.</summary>
            protected abstract HostElementInfo.I vGetHostElement(IHostElement element, Guid id, HostElement.GeometryType? type, IHostDocument hostDocument);

            protected abstract HostElementInfo.Builder.I vDefineInfoBuilder();

            /// <summary>Called after one info was added.</summary>
            protected abstract void vAddElementWithID(HostElementInfo.I elementInfo);

            /// <summary>The number of models in the document (the steps of a search through them).</summary>
            protected abstract int vGetModelCount();
        }
    }
}
