/*
 * Describes a stored host element by its GUID, an optional geometry type and the document it
 * belongs to, and defines how such an entry is written and read. The info Base keeps those three
 * values fixed and forwards CreateElement and StreamTo to v-methods. The Builder Base forwards
 * StreamTo and UnStream the same way and adds helpers for the GUID and the nullable geometry type.
 * A builder's vUnStream must read fields in the order its vStreamTo wrote them, because the
 * helpers read values back one after another.
 */
using System;

namespace ValneZa
{
    public static partial class HostElementLookup
    {
        /// <summary>How the host finds one element again: its GUID, geometry type and whatever the host keeps.</summary>
        public static partial class HostElementInfo
        {
            public interface IRO
            {
                Guid GetElementIdentifier();

                /// <summary>Null when not known.</summary>
                HostElement.GeometryType? GetGeometryType();

                IHostDocument GetHostDocument();
            }

            public interface I : IRO
            {
                /// <summary>
                /// The element this info points at, when it still carries elementGuidToCheckAgainst
                /// (wasTheGuidTheSame) or may be bound to it (an object without a GUID is bound when
                /// the host's check or iShouldRebindItemWithNoGuid agrees); else null.
                /// </summary>
                IHostElement CreateElement(Guid elementGuidToCheckAgainst, out bool wasTheGuidTheSame, Func<bool> iShouldRebindItemWithNoGuid);

                void StreamTo(SelriLia.MELROZOStream.Output.IRO iWriter);
            }

            public abstract class Base : I
            {
                /// <summary>
                /// All three fields are set once in the constructor, and the getters return them
                /// unchanged.
                /// </summary>
                private readonly IHostDocument mDocument;
                private readonly Guid mGuid;
                private readonly HostElement.GeometryType? mType;

                protected Base(IHostDocument iDocument, Guid iGuid, HostElement.GeometryType? iType)
                {
                    mDocument = iDocument;
                    mGuid = iGuid;
                    mType = iType;
                }

                public Guid GetElementIdentifier()
                {
                    return mGuid;
                }

                /// <summary>
                /// Null means no type was recorded; ReadGeometryType returns it when the stored
                /// flag is false.
                /// </summary>
                public HostElement.GeometryType? GetGeometryType()
                {
                    return mType;
                }

                public IHostDocument GetHostDocument()
                {
                    return mDocument;
                }

                public IHostElement CreateElement(Guid elementGuidToCheckAgainst, out bool wasTheGuidTheSame, Func<bool> iShouldRebindItemWithNoGuid)
                {
                    // wasTheGuidTheSame is an out parameter, so each v-implementation must assign
                    // it on every path, including the paths that return null.
                    return vCreateElement(elementGuidToCheckAgainst, out wasTheGuidTheSame, iShouldRebindItemWithNoGuid);
                }

                public void StreamTo(SelriLia.MELROZOStream.Output.IRO iWriter)
                {
                    vStreamTo(iWriter);
                }

                /// <summary>
                /// The subclass decides here whether the host object still matches; the public
                /// CreateElement only forwards to it.
                /// </summary>
                protected abstract IHostElement vCreateElement(Guid elementGuidToCheckAgainst, out bool wasTheGuidTheSame, Func<bool> iShouldRebindItemWithNoGuid);

                protected abstract void vStreamTo(SelriLia.MELROZOStream.Output.IRO writer);
            }

            /// <summary>Writes and reads one host's infos; the shared fields are written by the helpers here.</summary>
            public static partial class Builder
            {
                public interface I
                {
                    void StreamTo(HostElementInfo.I iInfo, SelriLia.MELROZOStream.Output.IRO iWriter);

                    HostElementInfo.I UnStream(SelriLia.MELROZOStream.Input.IRO iReader, IHostDocument iDocument);
                }

                public abstract class Base : I
                {
                    public void StreamTo(HostElementInfo.I iInfo, SelriLia.MELROZOStream.Output.IRO iWriter)
                    {
                        vStreamTo(iInfo, iWriter);
                    }

                    public HostElementInfo.I UnStream(SelriLia.MELROZOStream.Input.IRO iReader, IHostDocument iDocument)
                    {
                        return vUnStream(iReader, iDocument);
                    }

                    /// <summary>
                    /// WriteGuid and ReadGuid form a pair: a builder that writes the GUID at some
                    /// point in its record must read it at the same point.
                    /// </summary>
                    protected void WriteGuid(Guid iGuid, SelriLia.MELROZOStream.Output.IRO iWriter)
                    {
                        iWriter.WriteGuid(iGuid);
                    }

                    protected Guid ReadGuid(SelriLia.MELROZOStream.Input.IRO iReader)
                    {
                        return iReader.ReadGuid();
                    }

                    /// <summary>Whether there is a type, then the type.</summary>
                    protected void WriteGeometryType(HostElement.GeometryType? iType, SelriLia.MELROZOStream.Output.IRO iWriter)
                    {
                        // The flag comes first so the reader knows whether an int follows. For
                        // example, Model writes true then 0, while null writes only false.
                        iWriter.WriteBool(iType.HasValue);
                        if (iType.HasValue)
                        {
                            // The enum's number is written, so Mesh writes 0 like Model and
                            // pointCloud writes 1 like PointCloud; once read back, the two names
                            // of a pair cannot be told apart.
                            iWriter.WriteInt((int)iType.Value);
                        }
                    }

                    protected HostElement.GeometryType? ReadGeometryType(SelriLia.MELROZOStream.Input.IRO iReader)
                    {
                        // False means no int was written, so none is read.
                        if (!iReader.ReadBool())
                        {
                            return null;
                        }
                        // The cast does not check the value: an int that matches no member, such
                        // as 7, comes back as GeometryType 7.
                        return (HostElement.GeometryType)iReader.ReadInt();
                    }

                    protected abstract void vStreamTo(HostElementInfo.I info, SelriLia.MELROZOStream.Output.IRO writer);

                    protected abstract HostElementInfo.I vUnStream(SelriLia.MELROZOStream.Input.IRO reader, IHostDocument document);
                }
            }
        }
    }
}
