/*
 * Defines file format change ids as public static fields and returns the current file version and
 * two change versions below them.
 */
using System.Security;

namespace ManagedValneZa
{
    /// <summary>
    /// The fields are mutable statics set in the static constructor, so reassigning one changes it
    /// for every later reader of this class.
    /// </summary>
    public class ManagedFileVersionId
    {
        public static int ADDED_SURFACEAREA_TO_METADATA;
        public static int MOVED_SURFACEAREA_TO_TOP;
        public static int ADDED_REPAIRED_INFO_TO_MESHMETADATA;
        public static int ADDED_GUID_TO_SCANCLOUDS;
        public static int UPGRADED_PROPERTY_SYSTEM;
        public static int ADDED_NORMALS_SAVING_TO_SCANCLOUDS;
        public static int CHANGED_DIALOGSIZE_FORMAT;
        public static int CURRENT_ANALYSIS_NOW_HOLDS_ANALYZE_RUNTIME;
        public static int ADDED_HEATMAP_IS_STALE_TO_VERITYELEMENT;
        public static int ADDED_RELATIVEPATH_TO_HOST_PROJECT;
        public static int ADDED_ANALYZE_PARAMETERS_TO_ANALYSIS;
        public static int RECORDING_VERITY_AND_HOST_VERSION_IN_PROJECT_AND_ANALYSIS;
        public static int CHANGED_THE_WAY_SPRING_COLLECTIONS_ARE_STREAMED;
        public static int ADDED_SCANS_ARE_MOBILE_FLAG_TO_ANALYSIS;
        public static int DEV_OPTIONS_PART_OF_ANALYSIS_SUMMARY_IF_IN_DEBUG;
        public static int PROCESS_PARAMETERS_NOW_HAS_MOBILE_DATA_BOOLEAN;
        public static int STREAMING_AND_UNSTREAMING_OF_HOST_AND_VERITY_VERSION_MORE_ROBUST;
        public static int ADDED_SCAN_LIST_TO_ANALYSIS_DIRECTORY;
        public static int ADDED_ACTIVE_REVIEWER_TO_PROJECT;
        public static int CHANGED_AND_ADDED_SCAN_CLOUD_FOLDER_NAME;
        public static int USING_ABBREVIATED_SCAN_CACHE_VOXEL_FILES;
        public static int ADDED_ALGORITHMVERSION_TO_PROJECT_ANALYSIS;
        public static int ADDED_EXPECTED_SCAN_NOISE_TO_ANALYZE_DIALOG;
        public static int ALLOWING_USER_DEFINED_COLUMNS_IN_TABLE;
        public static int PROPERTIES_NOW_STREAM_OUT_THEIR_KEYS;
        public static int ADDED_SURFACE_DEFORMATION_TO_ANALYZE_DIALOG;
        public static int ADDED_MIN_NUMBER_OF_POINTS_TO_ANALYZE_DIALOG;
        public static int PROJECT_ANALYSIS_NOW_STREAMS_AND_UNSTREAMS_ROMEO_TARGETS;
        public static int SUPPORTS_NULLABLE_FRAMETRANSFORM_STREAMING;
        public static int ADD_OVERRIDE_POINTSET_TO_C3DSCANCLOUD;
        public static int ADDED_MULTIPLE_ABBREVIATED_PROJECT_DIRECTORIES_TO_ANALYSIS;
        public static int ADDED_IS_STRUCTURED_SCAN_TO_C3DSCANCLOUD;
        public static int ADDED_SEARCH_OFFSET_AND_MAX_NUM_OF_POINTS_TO_ANALYZE_DIALOG;
        public static int ADDED_FINGERPRINTCHECK;
        public static int ADDED_FULLSCANFILENAME_TOSCANCLOUD;
        public static int ADDED_SOURCEFILEINFO_TO_C3DSCANCLOUD;
        public static int ADDED_FILTERS_TO_PROJECT_ANALYSIS;
        public static int ADDED_REVIT_TO_HOST_ASSOCIATION;
        public static int ADDED_USE_MULTI_THREADING_SPEED_UP_STREAMING;

        /// <summary>
        /// Assigns 39 ids from 9 to 47 (0x2f) in field order, each one more than the last, with no
        /// gaps or repeats. The mix of decimal and hex literals is one run, for example 20 sits
        /// between 0x13 (19) and 0x15 (21). The next unused number is 48.
        /// </summary>
        static ManagedFileVersionId()
        {
            // 9 is the lowest id here, so 1 to 8 belong to no field of this class, though 6 and 8
            // are returned by the two change-version methods below.
            ADDED_SURFACEAREA_TO_METADATA = 9;
            MOVED_SURFACEAREA_TO_TOP = 10;
            ADDED_REPAIRED_INFO_TO_MESHMETADATA = 11;
            ADDED_GUID_TO_SCANCLOUDS = 12;
            UPGRADED_PROPERTY_SYSTEM = 13;
            ADDED_NORMALS_SAVING_TO_SCANCLOUDS = 14;
            CHANGED_DIALOGSIZE_FORMAT = 15;
            CURRENT_ANALYSIS_NOW_HOLDS_ANALYZE_RUNTIME = 0x10;
            ADDED_HEATMAP_IS_STALE_TO_VERITYELEMENT = 0x11;
            ADDED_RELATIVEPATH_TO_HOST_PROJECT = 0x12;
            ADDED_ANALYZE_PARAMETERS_TO_ANALYSIS = 0x13;
            RECORDING_VERITY_AND_HOST_VERSION_IN_PROJECT_AND_ANALYSIS = 20;
            CHANGED_THE_WAY_SPRING_COLLECTIONS_ARE_STREAMED = 0x15;
            ADDED_SCANS_ARE_MOBILE_FLAG_TO_ANALYSIS = 0x16;
            DEV_OPTIONS_PART_OF_ANALYSIS_SUMMARY_IF_IN_DEBUG = 0x17;
            PROCESS_PARAMETERS_NOW_HAS_MOBILE_DATA_BOOLEAN = 0x18;
            STREAMING_AND_UNSTREAMING_OF_HOST_AND_VERITY_VERSION_MORE_ROBUST = 0x19;
            ADDED_SCAN_LIST_TO_ANALYSIS_DIRECTORY = 0x1a;
            ADDED_ACTIVE_REVIEWER_TO_PROJECT = 0x1b;
            CHANGED_AND_ADDED_SCAN_CLOUD_FOLDER_NAME = 0x1c;
            USING_ABBREVIATED_SCAN_CACHE_VOXEL_FILES = 0x1d;
            ADDED_ALGORITHMVERSION_TO_PROJECT_ANALYSIS = 30;
            ADDED_EXPECTED_SCAN_NOISE_TO_ANALYZE_DIALOG = 0x1f;
            ALLOWING_USER_DEFINED_COLUMNS_IN_TABLE = 0x20;
            PROPERTIES_NOW_STREAM_OUT_THEIR_KEYS = 0x21;
            ADDED_SURFACE_DEFORMATION_TO_ANALYZE_DIALOG = 0x22;
            ADDED_MIN_NUMBER_OF_POINTS_TO_ANALYZE_DIALOG = 0x23;
            PROJECT_ANALYSIS_NOW_STREAMS_AND_UNSTREAMS_ROMEO_TARGETS = 0x24;
            SUPPORTS_NULLABLE_FRAMETRANSFORM_STREAMING = 0x25;
            ADD_OVERRIDE_POINTSET_TO_C3DSCANCLOUD = 0x26;
            ADDED_MULTIPLE_ABBREVIATED_PROJECT_DIRECTORIES_TO_ANALYSIS = 0x27;
            ADDED_IS_STRUCTURED_SCAN_TO_C3DSCANCLOUD = 40;
            ADDED_SEARCH_OFFSET_AND_MAX_NUM_OF_POINTS_TO_ANALYZE_DIALOG = 0x29;
            ADDED_FINGERPRINTCHECK = 0x2a;
            ADDED_FULLSCANFILENAME_TOSCANCLOUD = 0x2b;
            ADDED_SOURCEFILEINFO_TO_C3DSCANCLOUD = 0x2c;
            ADDED_FILTERS_TO_PROJECT_ANALYSIS = 0x2d;
            ADDED_REVIT_TO_HOST_ASSOCIATION = 0x2e;
            // The highest id, 47, is the same value GetCurrentFileVersion returns.
            ADDED_USE_MULTI_THREADING_SPEED_UP_STREAMING = 0x2f;
        }

        /// <summary>
        /// Returns the literal 47 rather than reading ADDED_USE_MULTI_THREADING_SPEED_UP_STREAMING,
        /// so if an id is added the two stay equal only if this number is raised by hand.
        /// </summary>
        public static int GetCurrentFileVersion()
        {
            return 47;
        }

        /// <summary>
        /// Returns 6, lower than every field id above, for example below
        /// ADDED_SURFACEAREA_TO_METADATA at 9.
        /// </summary>
        public static int GetUnitsStreamChangeVersion()
        {
            return 6;
        }

        /// <summary>
        /// Returns 8, one below the first field id (9) and above the units change version (6).
        /// </summary>
        public static int GetAddedNumberOfAnalysesToProjectChangeVersion()
        {
            return 8;
        }
    }
}
