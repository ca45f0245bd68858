namespace MelveVo.Plugin.Misc.AmazonConnector
{
    /// <summary>
    /// What the order import does with an Amazon item that matches no product
    /// </summary>
    public enum NewProductAdjustment
    {
        CreateNew,
        None,
        UseOneVirtualProduct
    }
}
