/// <summary>
/// Holds the constants for reading .cfg files: a fixed uint key and the file format version numbers
/// 1 to 21, with no constant for 16.
/// </summary>
static class CfgConstants
{
    internal const uint CFG_FILE_KEY = 1339255083u;

    /// <summary>
    /// Each version constant equals its own number, so CFG_FILE_VERSION_n can be compared directly
    /// with a version field read as a uint.
    /// </summary>
    internal const uint CFG_FILE_VERSION_1 = 1;
    internal const uint CFG_FILE_VERSION_2 = 2;
    internal const uint CFG_FILE_VERSION_3 = 3;
    internal const uint CFG_FILE_VERSION_4 = 4;
    internal const uint CFG_FILE_VERSION_5 = 5;
    internal const uint CFG_FILE_VERSION_6 = 6;
    internal const uint CFG_FILE_VERSION_7 = 7;
    internal const uint CFG_FILE_VERSION_8 = 8;
    internal const uint CFG_FILE_VERSION_9 = 9;
    internal const uint CFG_FILE_VERSION_10 = 10;
    internal const uint CFG_FILE_VERSION_11 = 11;
    internal const uint CFG_FILE_VERSION_12 = 12;
    internal const uint CFG_FILE_VERSION_13 = 13;
    internal const uint CFG_FILE_VERSION_14 = 14;
    internal const uint CFG_FILE_VERSION_15 = 15;
    internal const uint CFG_FILE_VERSION_17 = 17;
    internal const uint CFG_FILE_VERSION_18 = 18;
    internal const uint CFG_FILE_VERSION_19 = 19;
    internal const uint CFG_FILE_VERSION_20 = 20;
    internal const uint CFG_FILE_VERSION_21 = 21;
}
