/*
 * Adds an Amazon tab to the admin product editor when the admin tab strip named "amazon" is built.
 * The tab is added only if the plugin is installed and the page's model is a product that has
 * already been saved. It looks up that product's stored ASIN and renders a partial view with it.
 * The rendered view is wrapped in tab-pane markup and appended to the event's blocks. Services are
 * resolved from the engine container on each event rather than injected.
 */
using Microsoft.AspNetCore.Html;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Core.Infrastructure;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using MelveVo.Plugin.Misc.AmazonConnector.Models;
using MelveVo.Plugin.Misc.AmazonConnector.Services;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Events;
using Nop.Web.Framework.Extensions;

namespace MelveVo.Plugin.Misc.AmazonConnector
{
    public class AdminTabStripCreatedEventConsumer : IConsumer<AdminTabStripCreated>
    {
        public void HandleEvent(AdminTabStripCreated eventMessage)
        {
            // Stops without adding anything when there is no HTML helper, because both the page
            // model and the partial rendering come from it.
            if (eventMessage?.Helper == null)
                return;

            var tabStripName = "amazon";
            // string.Equals here is an ordinal, case-sensitive match, so "Amazon" or any other tab
            // strip name is left untouched.
            if (!eventMessage.TabStripName.Equals(tabStripName))
                return;

            var pluginDescriptor = EngineContext.Current.Resolve<IPluginFinder>().GetPluginDescriptorBySystemName(PluginLog.SystemName);
            if (pluginDescriptor == null || !pluginDescriptor.Installed)
                return;

            var model = eventMessage.Helper.ViewData.Model as ProductModel;
            if (model == null)
                return;

            var productId = model.Id;

            // A product Id of zero is a product not yet saved, so no ASIN can be looked up or
            // linked to it.
            if (productId == 0)
                return;

            var localizationService = EngineContext.Current.Resolve<ILocalizationService>();
            var amazonConnectorService = EngineContext.Current.Resolve<IAmazonConnectorService>();

            var amazonAsin = amazonConnectorService.GetAmazonASINByProductId(productId);
            var amazonAsinModel = new AmazonASINModel();

            amazonAsinModel.ProductId = productId;
            // When no ASIN record exists, the model carries only the ProductId and ASIN keeps its
            // default, so the partial shows an empty entry.
            if (null != amazonAsin)
            {
                amazonAsinModel.ASIN = amazonAsin.ASIN;
            }

            var tabTitle = "amazon";
            var innerWrapperId = tabTitle + "Pane";

            // The partial is rendered to a string, then every case-sensitive "Amazon" in it, in
            // text and in attributes alike, is replaced with "ZENDATRAAmazonConnector" before it
            // is embedded. The hidden input posts the tab strip name back with the form.
            var htmlContent = new HtmlString(
                $"<div class=\"tab-pane\" id=\"{innerWrapperId}\" data-tab-name=\"{tabTitle}\">" +
                    $"<h3 class=\"adminSubTitle\">{localizationService.GetResource("Zendatra.AmazonConnector.Product.Title")}</h3>" +
                    $"<div class=\"form-group\" id=\"pnl_{tabStripName}\">" +
                        $"<div class=\"col-md-12\" id=\"{tabTitle}Content\">" +
                            $"<div class=\"panel panel-default\">" +
                                $"<div class=\"panel-body\">" +
                                    $"{eventMessage.Helper.Partial("~/Plugins/Misc.ZENDATRAAmazonConnector/Areas/Admin/Views/Product/AddAmazonData.cshtml", amazonAsinModel).RenderHtmlContent().Replace("Amazon", "ZENDATRAAmazonConnector")}" +
                                $"</div>" +
                            $"</div>" +
                        $"</div>" +
                    $"</div>" +
                    $"<input type=\"hidden\" name=\"tabStripName\" value=\"{tabStripName}\" />" +
                $"</div>");

            // The block is only added to the event's list; rendering it is up to the code that
            // raised the event.
            eventMessage.BlocksToRender.Add(htmlContent);
        }
    }
}
