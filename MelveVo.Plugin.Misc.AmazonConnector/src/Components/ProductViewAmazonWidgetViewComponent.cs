/*
 * Renders the ASIN block in a product widget zone. It takes the product id from the widget's extra
 * data, looks up the stored ASIN through the connector service, and passes the id and ASIN to the
 * ProductAmazonASIN view.
 */
using MelveVo.Plugin.Misc.AmazonConnector.Models;
using MelveVo.Plugin.Misc.AmazonConnector.Services;
using Microsoft.AspNetCore.Mvc;

namespace MelveVo.Plugin.Misc.AmazonConnector.Components
{
    /// <summary>
    /// The product page's ASIN block (the name AmazonConnectorPlugin.GetWidgetViewComponentName returns)
    /// </summary>
    [ViewComponent(Name = "Misc.MelveVo.AmazonConnector_ProductViewAmazonWidget")]
    public class ProductViewAmazonWidgetViewComponent : ViewComponent
    {
        private readonly IAmazonConnectorService _amazonConnectorService;

        public ProductViewAmazonWidgetViewComponent(IAmazonConnectorService amazonConnectorService)
        {
            _amazonConnectorService = amazonConnectorService;
        }

        /// <param name="widgetZone">Widget zone name</param>
        /// <param name="additionalData">The product id, or a model with the product's <c>Id</c></param>
        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            // An int is used directly. Otherwise a public Id property is read by reflection, and a
            // missing, null or non-int Id gives 0. For example, an Id of type long yields 0.
            var productId = additionalData is int id
                ? id
                : additionalData?.GetType().GetProperty("Id")?.GetValue(additionalData) as int? ?? 0;
            // A zero or negative id renders nothing and makes no lookup.
            if (productId <= 0)
                return Content(string.Empty);

            // With no stored ASIN the model's ASIN stays null, which AsinTests sees on the page as
            // "(none)".
            var amazonASIN = await _amazonConnectorService.GetAmazonASINByProductIdAsync(productId);

            return View("~/Views/ProductAmazonASIN.cshtml", new AmazonASINModel
            {
                ProductId = productId,
                ASIN = amazonASIN?.ASIN
            });
        }
    }
}
