using System.Collections.Generic;

namespace SicarX.Models
{
    /// <summary>
    /// A product as the queries return it. prices holds price 1 to 10 of the price list asked.
    /// </summary>
    public class Product
    {
        public string uuid { get; set; }
        public string sku { get; set; }
        public string description { get; set; }
        public string claveSat { get; set; }
        public decimal stock { get; set; }
        public List<decimal> prices { get; set; }
    }

    /// <summary>
    /// Price 1 to 10 of one product in one price list.
    /// </summary>
    public class ProductPrices
    {
        public string productUuid { get; set; }
        public string priceListUuid { get; set; }
        public decimal price1 { get; set; }
        public decimal price2 { get; set; }
        public decimal price3 { get; set; }
        public decimal price4 { get; set; }
        public decimal price5 { get; set; }
        public decimal price6 { get; set; }
        public decimal price7 { get; set; }
        public decimal price8 { get; set; }
        public decimal price9 { get; set; }
        public decimal price10 { get; set; }
    }

    public class ProductList
    {
        public List<Product> products { get; set; }
        public List<ProductPrices> pricesForProducts { get; set; }
        public List<Product> productList { get; set; }
    }

    public class StockForSku
    {
        public int warehouseId { get; set; }
        public decimal stock { get; set; }
    }

    public class ProductForSku
    {
        public Product productForSku { get; set; }
        public List<StockForSku> stockForSku { get; set; }
        public List<ProductPrices> pricesBySku { get; set; }
    }

    public class MixerProduct
    {
        public Product product { get; set; }
    }

    public class MixerDetails
    {
        public List<MixerProduct> products { get; set; }
    }

    public class Mixer
    {
        public decimal quantity { get; set; }
        public string productId { get; set; }
    }

    public class Mixers
    {
        public List<Mixer> mixers { get; set; }
    }

    /// <summary>
    /// The products a package is made of, and how many of each.
    /// </summary>
    public class ProductMixerDetails
    {
        public MixerDetails mixerDetails { get; set; }
        public Mixers mixers { get; set; }
    }
}
