namespace DSADownloadCenter
{
    /// <summary>
    /// A product (board) found by its model alias.
    /// </summary>
    public class DownloadCenterProduct
    {
        public int? ProductId { get; set; }
    }
}
