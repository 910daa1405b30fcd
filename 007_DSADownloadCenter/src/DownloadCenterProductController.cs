using System.Collections.Generic;
using System.Xml;

namespace DSADownloadCenter
{
    /// <summary>
    /// Reads the product that GetProductsByAlias returns: &lt;Product&gt;&lt;ProductId&gt;...&lt;/ProductId&gt;&lt;/Product&gt;.
    /// </summary>
    public class DownloadCenterProductController
    {
        /// <summary>
        /// ProductId stays null when the alias matched no product.
        /// </summary>
        public DownloadCenterProduct ReadDownloadCenterProductFromXml(XmlElement element, List<string> errors)
        {
            return new DownloadCenterProduct { ProductId = new XmlController().ReadChildValue<int>(element, "ProductId", errors) };
        }
    }
}
