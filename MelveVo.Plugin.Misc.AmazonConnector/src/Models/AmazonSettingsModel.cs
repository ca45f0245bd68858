/*
 * Carries the Amazon connector's configuration between the admin settings form and the code that
 * loads and saves it. Each editable value is a property labelled through a localization key, and
 * most have a matching _OverrideForStore flag that records whether the value is set for the
 * current store scope. Three select-list collections hold the dropdown options for the
 * marketplace, new-product and product-key choices.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using System;
using System.Collections.Generic;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Misc.AmazonConnector.Models
{
    /// <summary>
    /// As a record it compares by value, property by property, but the list properties compare by
    /// reference. So two models with identical dropdown contents held in different list objects are
    /// not equal.
    /// </summary>
    public record AmazonSettingsModel : BaseNopModel, ISettingsModel
    {
        /// <summary>
        /// Creating the three lists here means a view can enumerate them before anything fills
        /// them. A later setter can still assign null.
        /// </summary>
        public AmazonSettingsModel()
        {
            MarketPlaceValues = new List<SelectListItem>();
            AvailableNewProducts = new List<SelectListItem>();
            AvailableProductKeys = new List<SelectListItem>();   
        }

        /// <summary>
        /// The store whose scope the _OverrideForStore flags below describe.
        /// </summary>
        public int ActiveStoreScopeConfiguration { get; set; }

        /// <summary>
        /// The label comes from this resource key, so renaming the key and its resource entry must
        /// happen together; the same holds for every attribute below.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.Enabled")]
        public bool Enabled { get; set; }
        public bool Enabled_OverrideForStore { get; set; }

        /// <summary>
        /// Has no override flag, so it is one value for every store scope, unlike the credential
        /// fields that follow.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.LastUpdated")]
        public DateTime LastUpdated { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.AccessKey")]
        public string AccessKey { get; set; }
        public bool AccessKey_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.SecretKey")]
        public string SecretKey { get; set; }
        public bool SecretKey_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.RoleArn")]
        public string RoleArn { get; set; }
        public bool RoleArn_OverrideForStore { get; set; }


        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.Region")]
        public string Region { get; set; }
        public bool Region_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.ClientId")]
        public string ClientId { get; set; }
        public bool ClientId_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.ClientSecret")]
        public string ClientSecret { get; set; }
        public bool ClientSecret_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.RefreshToken")]
        public string RefreshToken { get; set; }
        public bool RefreshToken_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.MarketPlace")]
        public string MarketPlaceIds { get; set; }
        public bool MarketPlace_OverrideForStore { get; set; }
        
        public IList<SelectListItem> MarketPlaceValues { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.UseSandbox")]
        public bool UseSandbox { get; set; }
        public bool UseSandbox_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.AccessPersonallyIdentifiableInformation")]
        public bool AccessPersonallyIdentifiableInformation { get; set; }
        public bool AccessPersonallyIdentifiableInformation_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.UseOneCustomerForAllOrders")]
        public bool UseOneCustomerForAllOrders { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.NewProduct")]
        public string NewProduct { get; set; }
        /// <summary>
        /// Options for NewProduct; NewProduct holds only the chosen value as a string.
        /// </summary>
        public IList<SelectListItem> AvailableNewProducts { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.VirtualEmailAddress")]
        public string VirtualEmailAddress { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.SendTrackNumber")]
        public bool SendTrackNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.NotImportProducts")]
        public bool NotImportProducts { get; set; }

        /// <summary>
        /// Whole numbers only, defaulting to 0 when the form leaves it unset.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.PriceMarkup")]
        public int PriceMarkup { get; set; }
        public bool PriceMarkup_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.UploadPrice")]
        public bool UploadPrice { get; set; }
        public bool UploadPrice_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.UploadStockQuantity")]
        public bool UploadStockQuantity { get; set; }
        public bool UploadStockQuantity_OverrideForStore { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.ProductKey")]
        public string ProductKey { get; set; }
        public bool ProductKey_OverrideForStore { get; set; }
        /// <summary>
        /// Options for ProductKey, created empty by the constructor.
        /// </summary>
        public IList<SelectListItem> AvailableProductKeys { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.SerialNumber")]
        public string SerialNumber { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.showDebugInfo")]
        public bool showDebugInfo { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Misc.AmazonConnector.Settings.StoreUrl")]
        public string StoreUrl { get; set; }

        /// <summary>
        /// Carries no display attribute, so it has no localized label. It defaults to false on a
        /// fresh model.
        /// </summary>
        public bool IsRegisted { get; set; }
    }
}
