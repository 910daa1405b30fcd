/*
 * Holds one constant: the text that opens a Download Center API error.
 */
namespace DSADownloadCenter.Resources
{
    public static class Errors
    {
        public const string ApiError = "Download Center API error:";
    }
}
