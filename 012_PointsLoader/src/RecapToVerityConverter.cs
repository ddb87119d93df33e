using ValneZa.PointsLoaderJsonDefinitions.PointsLoader;
using ValneZa;
using static ValneZa.Product;

using SelriLia;
using ManagedPointsLoader;
using System.Windows.Media.Media3D;

using ValneZa.PointsLoader;

using ValneZa.SharedCode;
using System.Collections.Generic;

namespace PointsLoader
{
    internal partial class RecapToVerityConverter
    {
        /// <summary>
        /// Constructor does no work; the conversion is started through the static Convert call in
        /// Main.
        /// </summary>
        public RecapToVerityConverter()
        {
        }

        /// <summary>
        /// Converts the scan a request (JSON of ScanConversionRequest) names into point files in its
        /// output folder (voxel files and their .c3VoxDef index, or $Counter$ files), writes the log
        /// to its log file and, when there are warnings or errors, its status file.
        /// </summary>
        internal static void Convert(string iJsonRequest)
        {
            ScanConversionRequest request = new RestSharp.Serialization.Json.JsonDeserializer().Deserialize<ScanConversionRequest>(
                new RestSharp.RestResponse { Content = iJsonRequest });
            System.IO.Directory.CreateDirectory(request.OutputPath);
            Logger.SetFileName(request.LogFile);

            using (Recap.Reader.I reader = Recap.Reader.Create(request.InputFile, request.ScanId))
            {
                Units? outputUnits = Units.FromName(request.OutputUnits);
                Units? inputUnits = reader.IsNotNull() ? Units.FromName(request.InputUnits ?? reader.GetUnitTypeInMELROZOName()) : null;
                if (!reader.IsNotNull())
                {
                    Logger.WriteToLog("Cannot open scan '" + request.ScanId + "' of " + request.InputFile);
                    StatusMessageBuilder.AddToMessage(StatusMessageBuilder.ERROR_MESSAGE_TYPE, "scan file missing or unreadable");
                }
                else if (inputUnits == null || outputUnits == null)
                {
                    StatusMessageBuilder.AddToMessage(StatusMessageBuilder.ERROR_MESSAGE_TYPE, "unknown units");
                }
                else
                {
                    RequestBox box = request.FilterBox;
                    using (ManagedFilterBase filter = box == null ? null
                        : Filter.AxisAlignedBoundingBox.Create(ToPoint(box.Min), ToPoint(box.Max), ToMatrix(box.Transform), inputUnits.Value))
                    {
                        reader.Read(filter, inputUnits.Value, outputUnits.Value,
                            CreateHandler(request, reader.GetBoundingBox(), inputUnits.Value, outputUnits.Value), ToMatrix(request.Transform));
                    }
                }
            }

            StatusMessageBuilder.WriteStatusMessagesToFile(request.StatusFile);
        }

        /// <summary>The Voxelizer (over the request's voxel box, else the box of the scan's bounds as its points reach it: in output units, moved by the request's Transform) or the plain Writer (with the request's oriented box).</summary>
        private static PointNodeHandler.I CreateHandler(ScanConversionRequest iRequest, BoundingBox iScanBounds, Units iInputUnits, Units iOutputUnits)
        {
            if (iRequest.Voxelize)
            {
                RequestBox box = iRequest.VoxelBox;
                return box == null
                    ? Verity.Writer.Voxelizer.Create(iRequest.OutputPath, iRequest.OutputFileName, iOutputUnits, new BoundingBox(iScanBounds.GetCornerPoints()
                        .ConvertAll(p => ToMatrix(iRequest.Transform).Transform(p.GetValueIn(iOutputUnits, null, iInputUnits)))), iOutputUnits)
                    : Verity.Writer.Voxelizer.Create(iRequest.OutputPath, iRequest.OutputFileName, iOutputUnits, new BoundingBox(ToPoint(box.Min), ToPoint(box.Max)), iOutputUnits);
            }

            Verity.Writer.I writer = Verity.Writer.Create(iRequest.OutputPath, iRequest.OutputFileName);
            if (iRequest.OrientedBox != null)
            {
                RequestBox box = iRequest.OrientedBox;
                writer.AddBoundingBoxToFilter(new OrientedBoundingBox(new BoundingBox(ToPoint(box.Min), ToPoint(box.Max)), ToMatrix(box.Transform)));
            }
            return writer;
        }

        private static Point3D ToPoint(List<double> iXyz)
        {
            return new Point3D(iXyz[0], iXyz[1], iXyz[2]);
        }

        /// <summary>16 numbers in Matrix3D's order; null is the identity.</summary>
        private static Matrix3D ToMatrix(List<double> iValues)
        {
            return iValues == null ? Matrix3D.Identity : new Matrix3D(
                iValues[0], iValues[1], iValues[2], iValues[3], iValues[4], iValues[5], iValues[6], iValues[7],
                iValues[8], iValues[9], iValues[10], iValues[11], iValues[12], iValues[13], iValues[14], iValues[15]);
        }
    }
}
