/*
 * Checks the model name, then asks the given source for the product id in the given environment.
 */
using System;
using DSACore.Interfaces;

namespace DSACore.Network
{
    public class ProductLookup
    {       
        public int GetProductId(string model, IProductLookupSource lookupSource, DSADownloadCenter.DownloadCenterTypes.Environment environment)
        {
            // An empty string throws here. A null model still reaches the null check below, since
            // null does not equal "".
            if (model == "")
            {
                throw new ArgumentOutOfRangeException();
            }

            if (model == null)
            {
                throw new ArgumentNullException();
            }

            return lookupSource.GetProductId(model, environment);
        }
    }
}
