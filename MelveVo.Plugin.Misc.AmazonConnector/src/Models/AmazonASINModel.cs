using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AmazonConnector.Models;

/// <summary>
/// Represents the model for displaying Amazon Standard Identification Number (ASIN) information.
/// </summary>
public record AmazonASINModel : BaseNopEntityModel
{
    /// <summary>
    /// Gets or sets the associated product's ID for the Amazon Standard Identification Number (ASIN).
    /// </summary>
    public int ProductId { get; set; }

    /// <summary>
    /// Gets or sets the Amazon Standard Identification Number (ASIN).
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.ASIN")]
    public string ASIN { get; set; }
}
