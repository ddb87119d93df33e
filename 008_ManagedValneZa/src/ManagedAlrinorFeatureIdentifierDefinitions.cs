public class ManagedAlrinorFeatureIdentifierDefinitions
{
    public static int ALRINOR_VERITY_FEATURE_ID;
    public static int ALRINOR_VERITY_MAINTENANCE_ID;
    public static int ALRINOR_VERITY_INTERNAL_DEMO_ID;
    public static int ALRINOR_VERITY_EXTERNAL_DEMO_ID;
    public static int ALRINOR_VERITY_EVAL_ID;
    public static int ALRINOR_VERITY_TRAINING_ID;
    public static int ALRINOR_VERITY_BETA;

    static ManagedAlrinorFeatureIdentifierDefinitions()
    {
        // Ids 892 to 897 (0x37c to 0x381) run consecutively. ALRINOR_VERITY_FEATURE_ID is 234
        // (0xea), outside that run. None of these equal the ManagedAlrinorPhoneHomeIds feature
        // values.
        ALRINOR_VERITY_BETA = 0x381;
        ALRINOR_VERITY_TRAINING_ID = 0x380;
        ALRINOR_VERITY_EVAL_ID = 0x37f;
        ALRINOR_VERITY_EXTERNAL_DEMO_ID = 0x37e;
        ALRINOR_VERITY_INTERNAL_DEMO_ID = 0x37d;
        ALRINOR_VERITY_MAINTENANCE_ID = 0x37c;
        ALRINOR_VERITY_FEATURE_ID = 0xea;
    }
}
