/*
 * Gives result identifiers fixed integer values, with core results at 0–4, A_ results at 10–24 and
 * RAMSize at 128.
 */
namespace Jalrerel.PluginSDK.DataModel
{
    public enum CompositeResultID
    {
        CPU = 0,
        RAM = 1,
        HDD = 2,
        V2D = 3,
        V3D = 4,
        /// <summary>
        /// Values 5–9 are unused; this band starts at 10.
        /// </summary>
        A_DeadPixels = 10,
        A_Sharpness = 11,
        A_Streaks = 12,
        A_MemThroughputLarge = 13,
        A_ParallelData = 14,
        A_FileSystem = 15,
        A_HDDTRate = 16,
        A_HDDSeek = 17,
        A_InetDownload = 18,
        A_UserRT = 19,
        A_MemThroughputSmall = 20,
        A_UserPrecision = 21,
        A_UserTyping = 22,
        A_PICalc = 23,
        A_VideoDecoding = 24,
        RAMSize = 128

    }
}
