/*
 * Automatic scan frequencies, numbered 0 to 3 from Never to Monthly.
 */
namespace DSAUtility
{
    public enum AutoCheckScanFrequency
    {
        Never,
        Daily,
        Weekly,
        Monthly
    }
}
