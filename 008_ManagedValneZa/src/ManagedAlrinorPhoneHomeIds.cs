/// <summary>
/// Holds integer ids as public static fields set once in the static constructor. Ids 1 to 8 run in
/// order from EXPIRATION_DATE to TOTAL_LICENSE_IN_USE. The six feature ids run from 0x3e8 (1000,
/// VERITY_FEATURE) to 0x3ed (1005, TRAINING_FEATURE), and LIST_OF_KNOWNFEATURES is 0x7d0 (2000).
/// The fields are not readonly, so other code can reassign them.
/// </summary>
public class ManagedAlrinorPhoneHomeIds
{
    public static int EXPIRATION_DATE;
    public static int ENTITLEMENT_ID;
    public static int ISSUE_DATE;
    public static int FEATURE_NAME;
    public static int FEATURE_START_DATE;
    public static int LICENSE_TYPE;
    public static int TOTAL_AVAILABLE_LICENSE;
    public static int TOTAL_LICENSE_IN_USE;
    public static int VERITY_FEATURE;
    public static int VERITY_MAINTENANCE_FEATURE;
    public static int DEMO_INT_FEATURE;
    public static int DEMO_EXT_FEATURE;
    public static int EVAL_FEATURE;
    public static int TRAINING_FEATURE;
    public static int LIST_OF_KNOWNFEATURES;

    static ManagedAlrinorPhoneHomeIds()
    {
        LIST_OF_KNOWNFEATURES = 0x7d0;
        TRAINING_FEATURE = 0x3ed;
        EVAL_FEATURE = 0x3ec;
        DEMO_EXT_FEATURE = 0x3eb;
        DEMO_INT_FEATURE = 0x3ea;
        VERITY_MAINTENANCE_FEATURE = 0x3e9;
        VERITY_FEATURE = 0x3e8;
        TOTAL_LICENSE_IN_USE = 8;
        TOTAL_AVAILABLE_LICENSE = 7;
        LICENSE_TYPE = 6;
        FEATURE_START_DATE = 5;
        FEATURE_NAME = 4;
        ISSUE_DATE = 3;
        ENTITLEMENT_ID = 2;
        EXPIRATION_DATE = 1;
    }
}
