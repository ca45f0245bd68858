/*
 * Registers AutoMapper maps between the stored Amazon ASIN records and settings and their admin
 * models, in both directions. Members marked Ignore are not written by the map, so the code that
 * builds or saves these objects must fill them. Mapping otherwise matches properties by name.
 */
using AutoMapper;
using MelveVo.Plugin.Misc.AmazonConnector.Domain;
using MelveVo.Plugin.Misc.AmazonConnector.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Misc.AmazonConnector.Mapper;

public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    public AdminMapperConfiguration()
    {
        // CustomProperties is left as the model's own default instead of being copied from the
        // entity.
        CreateMap<AmazonASIN, AmazonASINModel>()
          .ForMember(dest => dest.CustomProperties, mo => mo.Ignore());
        
        // Reverse direction for saving edits; only entity members with a same-named model member
        // are set.
        CreateMap<AmazonASINModel, AmazonASIN>();

        // These override flags, lists and store details are not filled by the map, so after
        // mapping they keep their defaults until the caller sets them.
        CreateMap<AmazonSettings, AmazonSettingsModel>()
            .ForMember(model => model.StoreUrl, mo => mo.Ignore())
            .ForMember(model => model.IsRegisted, mo => mo.Ignore())
            .ForMember(model => model.ActiveStoreScopeConfiguration, mo => mo.Ignore())
            .ForMember(model => model.CustomProperties, mo => mo.Ignore())
            .ForMember(model => model.Enabled_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.AccessKey_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.SecretKey_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.RoleArn_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.Region_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.ClientId_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.ClientSecret_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.RefreshToken_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.MarketPlaceValues, mo => mo.Ignore())
            .ForMember(model => model.MarketPlace_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.UseSandbox_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.AvailableProductKeys, mo => mo.Ignore())
            .ForMember(model => model.PriceMarkup_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.UploadPrice_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.UploadStockQuantity_OverrideForStore, mo => mo.Ignore())
            .ForMember(model => model.ProductKey_OverrideForStore, mo => mo.Ignore())
            ;

        // Version is ignored, so mapping onto an existing settings instance keeps its current
        // Version value.
        CreateMap<AmazonSettingsModel, AmazonSettings>()
            .ForMember(entity => entity.Version, mo => mo.Ignore());
    }

    /// <summary>
    /// Sort key for profile registration.
    /// </summary>
    public int Order => 0;
}
