// Stand-in for Unity IAP: ProductCatalogItem only carries a product id; nothing is bought through it.
using System;

namespace UnityEngine.Purchasing
{
    [Serializable]
    public class ProductCatalogItem
    {
        public string id;
    }
}
