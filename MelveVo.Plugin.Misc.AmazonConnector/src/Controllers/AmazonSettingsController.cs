/*
 * Drives the plugin's admin settings page and a set of admin-only JSON and file actions. The GET
 * Configure action loads the plugin settings for the active store scope, fills the dropdown lists
 * and per-store override flags, and adds registration warnings. The POST Configure action saves
 * some settings globally and others per store scope, clears the settings cache, and then rebuilds
 * the page through the GET Configure action. The other actions clear or download the plugin log
 * file, run one of two schedule tasks on demand, and add, change or remove the ASIN record kept
 * per product. Every action first checks the ManageSettings permission and returns the
 * access-denied view if it is not granted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.Rendering;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Logger;
using MelveVo.Plugin.Misc.AmazonConnector.Models;
using MelveVo.Plugin.Misc.AmazonConnector;
using Nop.Core;
using Nop.Core.Domain.ScheduleTasks;
using Nop.Services.Configuration;
using Nop.Services.Messages;
using Nop.Services.ScheduleTasks;
using Nop.Services.Security;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Services.Localization;

namespace MelveVo.Plugin.Misc.AmazonConnector.Controllers
{
    [AuthorizeAdmin(false)]
    [Area(AreaNames.Admin)]
    public class AmazonSettingsController : BasePluginController
    {
        #region Fields
        /// <summary>
        /// The service that reads and writes the per-product ASIN records used by EditASIN and
        /// DeleteASIN.
        /// </summary>
        private readonly Services.IAmazonConnectorService _amazonConnectorService;
        private readonly ISettingService _settingService;
        private readonly ILocalizationService _localizationService;
        private readonly INotificationService _notificationService;
        private readonly IScheduleTaskService _scheduleTaskService;
        private readonly IPermissionService _permissionService;
        private readonly IStoreContext _storeContext;
        private readonly IScheduleTaskRunner _scheduleTaskRunner;
        /// <summary>
        /// The source of the expiry and registration state and the store URL shown on the page; it
        /// is created by the constructor rather than injected.
        /// </summary>
        private readonly TestDataPlugin _pluginSettings;

        /// <summary>
        /// Read once from the injected settings when the controller is built, so a change saved
        /// during this request does not reach this logger.
        /// </summary>
        private bool _debugInfoEnabled;
        private readonly ZENDATRALogger _logger;
        #endregion
        
        #region Ctor
        public AmazonSettingsController(Services.IAmazonConnectorService amazonConnectorService,
            ISettingService settingService,
            ILocalizationService localizationService,
            INotificationService notificationService,
            IScheduleTaskService scheduleTaskService,
            IPermissionService permissionService,
            IStoreContext storeContext,
            IScheduleTaskRunner taskRunner,
            AmazonSettings pluginSettings
            )
        {
            _amazonConnectorService = amazonConnectorService;
            _settingService = settingService;
            _localizationService = localizationService;
            _notificationService = notificationService;
            _scheduleTaskService = scheduleTaskService;
            _permissionService = permissionService;
            _storeContext = storeContext;
            _scheduleTaskRunner = taskRunner;
            // The injected settings are used only to read the debug flag that the logger is built
            // with.
            _debugInfoEnabled = pluginSettings.showDebugInfo;
            _logger = new ZENDATRALogger(_debugInfoEnabled);
            _pluginSettings = new TestDataPlugin();
        }
        #endregion

        /// <summary>
        /// Wraps the notification service; by default the message is kept for the next request, so
        /// it still shows after a redirect or re-render.
        /// </summary>
        private void ErrorNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.ErrorNotification(message, persistForTheNextRequest);
        }

        private void SuccessNotification(string message, bool persistForTheNextRequest = true)
        {
            _notificationService.SuccessNotification(message, persistForTheNextRequest);
        }

        /// <summary>
        /// Builds the view name by joining the plugin system name, the key and ".Fields"; for
        /// example, "Configure" gives SystemName + "Configure.Fields".
        /// </summary>
        private string GetViewName(string key)
        {
            return AmazonConnectorDefaults.SystemName + key + ".Fields";
        }
        /// <summary>
        /// Adds at most one error notification: the expiry check comes first and returns early, so
        /// an expired plugin never also shows the registration error.
        /// </summary>
        private async Task PrepareToViewAsync()
        {
            if (_pluginSettings.IsExpired)
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.AmazonConnector.Version"));
                return;
            }

            if (!_pluginSettings.IsRegisted)
            {
                ErrorNotification(await _localizationService.GetResourceAsync("Plugins.MelveVo.AmazonConnector.Domain"));
                return;
            }
        }

        #region Methods

        /// <summary>
        /// Builds the settings form for the current store scope; the POST action also calls it to
        /// redisplay the page.
        /// </summary>
        public async Task<IActionResult> Configure()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // Runs on every load of the page, before any localized text for it is read.
            await InstallLocaleResources.UpdateAsync();
           
            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            // With a store scope greater than zero, nopCommerce returns the store's own value
            // where one exists and otherwise the value shared by all stores.
            var settings = await _settingService.LoadSettingAsync<AmazonSettings>(storeScope);
            var model = settings.ToSettingsModel<AmazonSettingsModel>();
            model.ActiveStoreScopeConfiguration = storeScope;

            model.IsRegisted = _pluginSettings.IsRegisted;
            model.StoreUrl = _pluginSettings.StoreUrl;

            // Adds one option for each enum member; the member name is the value, so POST can turn
            // it back with Enum.Parse.
            foreach (NewProductAdjustment adjust in Enum.GetValues(typeof(NewProductAdjustment)))
            {
                model.AvailableNewProducts.Add(new SelectListItem()
                {
                    Text = CommonHelper.ConvertEnum(adjust.ToString()),
                    Value = adjust.ToString(),
                    Selected = adjust == settings.NewProduct
                });
            }

            // Maps display names to marketplace IDs; the ID is the option value that is posted
            // back and stored in MarketPlaceIds.
            Dictionary<string, string> marketPlaces = new Dictionary<string, string>()
            {
                {"Australia","AN1VRQENFRJN5"},
                {"Canada","A2EUQ1WTGCTBG2"},
                {"France", "A13V1IB3VIYZZH"},
                {"Germany","A1PA6795UKMFR9"},
                {"Italy","APJ6JRA9NG5V4"},
                {"Japan","A1VC38T7YXB528"},
                {"Mexico","A1AM78C64UM0Y8"},
                {"Spain","A1RKKUPIHCS9HS"},
                {"United Kingdom","A1F83G8C2ARO7P"},
                {"United States","ATVPDKIKX0DER"},
                {"Brazil","A2Q3Y263D00KWC"},
                {"India","A21TJRUUN4KGV"},
                {"Saudi Arabia","A17E79C6D8DWNP"},
                {"Turkey","A33AVAJ2PDY3EV"},
                {"UAE","A2VIGQ35RCS4UG"},
                {"Singapore","A19VAU5U5O7RUS"},
                {"Poland","A1C3SOZRARQ6R3"},
                {"Netherlands","A1805IZSGTT6HS"},
                {"Sweden","A2NODRKZP88ZB9"}
            };

            // An option is marked selected only when the stored MarketPlaceIds string equals its
            // ID exactly.
            foreach (KeyValuePair<string, string> item in marketPlaces)
            {
                model.MarketPlaceValues.Add(new SelectListItem()
                {
                    Text = item.Key,
                    Value = item.Value,
                    Selected = item.Value == settings.MarketPlaceIds
                });
            }

            foreach (ProductKey key in Enum.GetValues(typeof(ProductKey)))
            {
                model.AvailableProductKeys.Add(new SelectListItem()
                {
                    Text = CommonHelper.ConvertEnum(key.ToString()),
                    Value = key.ToString(),
                    Selected = key == settings.ProductKey
                });
            }

            // Scope 0 means all stores, where there is nothing to override, so the override flags
            // keep their model defaults.
            if (storeScope > 0)
            {
                model.Enabled_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Enabled, storeScope);
                model.AccessKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AccessKey, storeScope);
                model.SecretKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.SecretKey, storeScope);
                model.RoleArn_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RoleArn, storeScope);
                model.Region_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.Region, storeScope);
                model.ClientId_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientId, storeScope);
                model.ClientSecret_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ClientSecret, storeScope);
                model.RefreshToken_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.RefreshToken, storeScope);
                model.MarketPlace_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.MarketPlaceIds, storeScope);
                model.UseSandbox_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UseSandbox, storeScope);
                model.AccessPersonallyIdentifiableInformation_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.AccessPersonallyIdentifiableInformation, storeScope);
                model.PriceMarkup_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.PriceMarkup, storeScope);
                model.UploadPrice_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UploadPrice, storeScope);
                model.UploadStockQuantity_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.UploadStockQuantity, storeScope);
                model.ProductKey_OverrideForStore = await _settingService.SettingExistsAsync(settings, x => x.ProductKey, storeScope);
            }
            // Runs last so the registration warnings are added whether or not any override flags
            // were filled.
            await PrepareToViewAsync();

            return View(GetViewName("Configure"), model);
        }

        /// <summary>
        /// Saves the posted settings and then rebuilds the page with the GET action instead of
        /// redirecting.
        /// </summary>
        [HttpPost]
        public async Task<IActionResult> Configure(AmazonSettingsModel model)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // An invalid post redisplays the form from the stored settings, so the values just
            // entered are not kept.
            if (!ModelState.IsValid)
            {
                return await Configure();
            }

            //load settings for a chosen store scope
            var storeScope = await _storeContext.GetActiveStoreScopeConfigurationAsync();
            var settings = await _settingService.LoadSettingAsync<AmazonSettings>(storeScope);
            // Copies the mapped model fields onto the loaded settings, which are then saved field
            // by field below.
            settings = model.ToSettings(settings);

            // A null serial number is stored as an empty string; otherwise the value is trimmed.
            settings.SerialNumber = string.IsNullOrEmpty(model.SerialNumber) ? "" : model.SerialNumber.Trim();
            // An empty address is replaced by a fixed default, and a given one is trimmed.
            settings.VirtualEmailAddress = string.IsNullOrEmpty(model.VirtualEmailAddress) ? "amznUS-888" : model.VirtualEmailAddress.Trim();
            // An empty value keeps the stored choice; a name that matches no enum member makes
            // Enum.Parse throw, and nothing here catches it.
            if (!string.IsNullOrEmpty(model.NewProduct))
                settings.NewProduct = (NewProductAdjustment)Enum.Parse(typeof(NewProductAdjustment), model.NewProduct);

            // Unlike NewProduct, an empty product key does not keep the stored value but resets it
            // to Sku.
            ProductKey productKey = ProductKey.Sku;
            if (!string.IsNullOrEmpty(model.ProductKey))
                productKey = (ProductKey)Enum.Parse(typeof(ProductKey), model.ProductKey);

            settings.ProductKey = productKey;

            // These fields are saved for store 0, so they are shared by all stores whatever scope
            // is chosen. The false argument skips clearing the cache on each save, and the cache
            // is cleared once after all saves.
            await _settingService.SaveSettingAsync(settings, x => x.showDebugInfo, 0, false);
            await _settingService.SaveSettingAsync(settings, x => x.SerialNumber, 0, false);
            await _settingService.SaveSettingAsync(settings, x => x.UseOneCustomerForAllOrders, 0, false);
            await _settingService.SaveSettingAsync(settings, x => x.NewProduct, 0, false);
            await _settingService.SaveSettingAsync(settings, x => x.LastUpdated, 0, false);
            await _settingService.SaveSettingAsync(settings, x => x.VirtualEmailAddress, 0, false);
            await _settingService.SaveSettingAsync(settings, x => x.SendTrackNumber, 0, false);

            //now save for store scope
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Enabled, model.Enabled_OverrideForStore, storeScope, false);
            // With scope 0 the value is saved as the shared default; with a store chosen, the
            // matching override flag decides whether a store-specific value is saved or removed.
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AccessKey, model.AccessKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.SecretKey, model.SecretKey_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RoleArn, model.RoleArn_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.Region, model.Region_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ClientId, model.ClientId_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ClientSecret, model.ClientSecret_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.RefreshToken, model.RefreshToken_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.MarketPlaceIds, model.MarketPlace_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UseSandbox, model.UseSandbox_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.AccessPersonallyIdentifiableInformation, model.AccessPersonallyIdentifiableInformation_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.PriceMarkup, model.PriceMarkup_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UploadPrice, model.UploadPrice_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.UploadStockQuantity, model.UploadStockQuantity_OverrideForStore, storeScope, false);
            await _settingService.SaveSettingOverridablePerStoreAsync(settings, x => x.ProductKey, model.ProductKey_OverrideForStore, storeScope, false);

            //now clear settings cache
            await _settingService.ClearCacheAsync();

            // Called after the cache is cleared and before the form is rebuilt.
            await _pluginSettings.RefreshRegisterAsync();
            var msg = await _localizationService.GetResourceAsync("Admin.Plugins.Saved");
            SuccessNotification(msg);

            // The success message is kept for the next request, so it is shown on the page that
            // this call rebuilds.
            return await Configure();
        }

        /// <summary>
        /// Clears the logger's file and returns to the settings page.
        /// </summary>
        public async Task<IActionResult> ClearLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            _logger.ClearLogFile();
            return RedirectToAction("Configure", "AmazonSettings", new { area = AreaNames.Admin });
        }

        /// <summary>
        /// Get log file.
        /// </summary>
        /// <returns></returns>
        public async Task<IActionResult> GetLogFile()
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings)) return AccessDeniedView();

            // A null result means there is nothing to send, and the user is sent back to the
            // settings page.
            byte[] fileContent = await _logger.ReadAllBytesAsync();

            if (fileContent != null)
                return File(fileContent, "text/plain", Path.GetFileName(_logger.GetLogFilePath()));
            return RedirectToAction("Configure", "AmazonSettings", new { area = AreaNames.Admin });
        }

        [HttpPost]
        public async Task<IActionResult> ManualRunTask(int taskid)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            try
            {
                ScheduleTask scheduleTask = null;
                if (taskid == 0)
                    scheduleTask = await _scheduleTaskService.GetTaskByTypeAsync(typeof(AmazonPriceQuantityTask).FullName);
                if (taskid == 1)
                    scheduleTask = await _scheduleTaskService.GetTaskByTypeAsync(AmazonConnectorDefaults.SyncTaskType);

                if (scheduleTask == null)
                    throw new Exception("Schedule task cannot be loaded");

                // The arguments force the run, make task errors throw so the catch below reports
                // them, and do not limit the task to one run per period.
                await _scheduleTaskRunner.ExecuteAsync(scheduleTask, true, true, false);
            }
            catch (Exception ex)
            {
                // Failures come back as JSON with success set to false, and the exception message
                // is placed in the "respons" field.
                return Json(new
                {
                    success = false,
                    respons = $"Task run failed [{ex.Message}]"
                });
            }
            return Json(new
            {
                success = true,
                respons = "Task has run successfully"
            });
        }

        [HttpPost]
        public async Task<IActionResult> EditASIN(int productId, string asin)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            // A null, empty or whitespace-only ASIN is rejected; any other value is stored as
            // posted, without trimming.
            if (!string.IsNullOrWhiteSpace(asin))
            {
                try
                {
                    var recordasin = await _amazonConnectorService.GetAmazonASINByProductIdAsync(productId);
                    // With no record for the product a new one is inserted; otherwise the existing
                    // record's ASIN is replaced.
                    if (recordasin == null)
                    {
                        recordasin = new AmazonASIN
                        {
                            ProductId = productId,
                            ASIN = asin
                        };
                        await _amazonConnectorService.InsertAmazonASINAsync(recordasin);
                    }
                    else
                    {
                        recordasin.ASIN = asin;
                        await _amazonConnectorService.UpdateAmazonASINAsync(recordasin);
                    }

                    return Json(new
                    {
                        success = true,
                        respons = "Done"
                    });
                }
                catch (Exception ex)
                {
                    return Json(new
                    {
                        success = false,
                        respons = "ASIN save failed [" + ex.Message + "]."
                    });
                }
            
            }
            return Json(new
            {
                success = false,
                respons = "ASIN can't be null! Please enter ASIN"
            });
        }

        [HttpPost]
        public async Task<IActionResult> DeleteASIN(int productId)
        {
            if (!await _permissionService.AuthorizeAsync(StandardPermissionProvider.ManageSettings))
                return AccessDeniedView();

            var recordasin = await _amazonConnectorService.GetAmazonASINByProductIdAsync(productId);
            if (recordasin != null)
            {
                await _amazonConnectorService.DeleteAmazonASINAsync(recordasin);
            }
            return Json(new
            {
                success = true,
                respons = "Done"
            });
        }
        #endregion
    }
}
