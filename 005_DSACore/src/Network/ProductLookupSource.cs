/*
 * Resolves a model name to a numeric product id by asking a new DownloadCenterController for the
 * English-language product record.
 */
using System;
using DSACore.Interfaces;
using DSADownloadCenter;
using DSADownloadCenter.DownloadCenterTypes;
using Environment = DSADownloadCenter.DownloadCenterTypes.Environment;

namespace DSACore.Network
{
    public class ProductLookupSource : IProductLookupSource
    {      
        public int GetProductId(string model, Environment environment)
        {
            var product = new DownloadCenterController()
                             .GetProductFromModel(model, "en", out var _, environment);

            // A missing product and a product without an id both throw, so any value returned is a
            // real id. The out value is discarded.
            if (product?.ProductId == null)
            {
                throw new ArgumentOutOfRangeException($"GetProductId returned a null product id");
            }

            return product.ProductId.Value;
        }
    }
}
