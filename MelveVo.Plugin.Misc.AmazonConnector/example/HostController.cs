// The host's pages that the plugin's jobs need: products (with the product page's widget zone),
// orders with their notes, marking a shipment as sent, the system warnings, uninstalling the plugin.
using Microsoft.AspNetCore.Mvc;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Cms;
using Nop.Core.Domain.Shipping;
using Nop.Core.Events;
using Nop.Data;
using Nop.Services.Catalog;
using Nop.Services.Cms;
using Nop.Services.Orders;
using Nop.Services.Plugins;
using Nop.Web.Areas.Admin.Models.Common;
using Nop.Web.Framework.Infrastructure;

/// <summary>
/// Actions without a template of their own (Products, Orders, SystemWarnings) answer at Admin/ plus
/// the action name; templates that start with a slash replace that prefix.
/// </summary>
[Route("Admin/[action]")]
public class HostController : Controller
{
    private readonly IProductService _productService;
    private readonly IOrderService _orderService;
    private readonly IEventPublisher _eventPublisher;

    public HostController(IProductService productService, IOrderService orderService, IEventPublisher eventPublisher)
    {
        _productService = productService;
        _orderService = orderService;
        _eventPublisher = eventPublisher;
    }

    /// <summary>
    /// The root path answers with a plain text list of the host pages.
    /// </summary>
    [HttpGet("/")]
    public IActionResult Index() => Content("Admin/Products, Admin/Product/{id}, Admin/Orders, Admin/Order/{id}, Admin/SystemWarnings, Admin/AmazonSettings/Configure");

    /// <summary>
    /// Returns as JSON whatever SearchProductsAsync gives with its default arguments.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> Products() => Json(await _productService.SearchProductsAsync());

    /// <summary>Adds a product, or changes one when an id is given.</summary>
    [HttpPost("/Admin/Product/{id:int?}")]
    public async Task<IActionResult> Product(int? id, string name, string sku, decimal price, int stockQuantity, string gtin, string manufacturerPartNumber)
    {
        // A new product starts published, with managed stock and a creation time. With an id, the
        // stored product is loaded instead.
        var product = id == null ? new Product { CreatedOnUtc = DateTime.UtcNow, Published = true, ManageInventoryMethod = ManageInventoryMethod.ManageStock }
            : await _productService.GetProductByIdAsync(id.Value);
        // Null is only reached when an id was given and no product has it. After this check, a
        // null name, sku, gtin or part number keeps the current value, but price and stock
        // quantity are overwritten on every call. A form that omits them binds 0 for both.
        if (product == null)
            return NotFound();
        (product.Name, product.Sku, product.Price, product.StockQuantity, product.Gtin, product.ManufacturerPartNumber, product.UpdatedOnUtc) =
            (name ?? product.Name, sku ?? product.Sku, price, stockQuantity, gtin ?? product.Gtin, manufacturerPartNumber ?? product.ManufacturerPartNumber, DateTime.UtcNow);
        // Whether the product is inserted or updated depends only on whether an id was given, not
        // on whether the product is new.
        if (id == null)
            await _productService.InsertProductAsync(product);
        else
            await _productService.UpdateProductAsync(product);
        return Json(product);
    }

    /// <summary>The product edit page: the product and the widgets of its details block.</summary>
    [HttpGet("/Admin/Product/{id:int}")]
    public async Task<IActionResult> ProductPage(int id, [FromServices] WidgetSettings widgetSettings, [FromServices] IEnumerable<PluginDescriptor> plugins)
    {
        var product = await _productService.GetProductByIdAsync(id);
        if (product == null)
            return NotFound();
        var zone = AdminWidgetZones.ProductDetailsBlock;
        var widgets = new List<string>();
        // Only plugins whose system name is in the active widget list are asked. Each must resolve
        // to an IWidgetPlugin that lists the product details zone, and its view component name is
        // collected for the view to render.
        foreach (var descriptor in plugins.Where(p => widgetSettings.ActiveWidgetSystemNames.Contains(p.SystemName)))
            if (descriptor.Instance(HttpContext.RequestServices) is IWidgetPlugin widget && (await widget.GetWidgetZonesAsync()).Contains(zone))
                widgets.Add(widget.GetWidgetViewComponentName(zone));
        // The view receives one tuple of product, zone name and component names.
        return View("~/Views/Host/Product.cshtml", (product, zone, widgets));
    }

    [HttpGet]
    public async Task<IActionResult> Orders() => Json(await _orderService.SearchOrdersAsync());

    /// <summary>
    /// Unlike Ship, Order makes no existence check, so an unknown id still answers with whatever
    /// the three service calls return.
    /// </summary>
    [HttpGet("/Admin/Order/{id:int}")]
    public async Task<IActionResult> Order(int id) => Json(new
    {
        order = await _orderService.GetOrderByIdAsync(id),
        items = await _orderService.GetOrderItemsAsync(id),
        notes = await _orderService.GetOrderNotesByOrderIdAsync(id)
    });

    /// <summary>Adds a shipment of the order with its tracking number, marks it as sent and publishes the host's event.</summary>
    [HttpPost("/Admin/Order/{id:int}/Ship")]
    public async Task<IActionResult> Ship(int id, string trackingNumber, [FromServices] IRepository<Shipment> shipmentRepository)
    {
        // The order must exist. The shipment is written straight through the repository, with
        // creation and shipped time both set to now, and only afterwards is ShipmentSentEvent
        // published, so handlers get a shipment that is already stored.
        if (await _orderService.GetOrderByIdAsync(id) == null)
            return NotFound();
        var shipment = new Shipment { OrderId = id, TrackingNumber = trackingNumber, CreatedOnUtc = DateTime.UtcNow, ShippedDateUtc = DateTime.UtcNow };
        await shipmentRepository.InsertAsync(shipment);
        await _eventPublisher.PublishAsync(new ShipmentSentEvent(shipment));
        return Json(shipment);
    }

    [HttpGet]
    public async Task<IActionResult> SystemWarnings()
    {
        // Handlers fill the published event object, and its list is read only after PublishAsync
        // has completed.
        var warningEvent = new SystemWarningCreatedEvent();
        await _eventPublisher.PublishAsync(warningEvent);
        return Json(warningEvent.SystemWarnings);
    }

    [HttpPost("/Admin/Plugin/{systemName}/Uninstall")]
    public async Task<IActionResult> Uninstall(string systemName)
    {
        // HostStartTests uses this endpoint to remove the plugin's tasks, tables, settings and
        // plugins.json entry.
        await HttpContext.RequestServices.UninstallPluginAsync(systemName);
        return Json(new { uninstalled = systemName });
    }
}
