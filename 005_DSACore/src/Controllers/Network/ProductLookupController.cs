/*
 * Checks a model name and passes the product id lookup to an IProductLookupSource. That source
 * defaults to the downloading DownloadCenterSourceController and can be replaced through the
 * property.
 */
using System;
using System.Threading.Tasks;
using DSACore.Interfaces;

namespace DSACore.Controllers.Network
{
    public class ProductLookupController
    {
        public IProductLookupSource ProductLookupSource { get; set; }

        public ProductLookupController()
        {
            ProductLookupSource = new DownloadCenterSourceController();
        }

        public async Task<int> GetProductId(string model, ISettings settings)
        {
            // Empty and null names are rejected before any lookup, but a name made only of
            // whitespace reaches the source.
            if (model == "")
            {
                throw new ArgumentOutOfRangeException();
            }
            if (model == null)
            {
                throw new ArgumentNullException();
            }
            return await ProductLookupSource.GetProductId(model, settings);
        }
    }
}
