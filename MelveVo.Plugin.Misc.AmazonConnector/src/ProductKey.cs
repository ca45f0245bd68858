namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// The product field that matches Amazon's seller SKU
    /// </summary>
    public enum ProductKey
    {
        Id,
        Sku,
        ManufacturerPartNumber,
        Gtin,
        ASIN
    }
}
