/*
 * Defines the AutoMapper maps between the plugin's settings object and its admin configuration
 * model. The first map copies settings into the model and explicitly skips members that the
 * settings do not provide. The second copies the model back into settings. The profile implements
 * IOrderedMapperProfile, which supplies the position used when the platform's mapper
 * infrastructure registers it.
 */
using AutoMapper;
using MelveVo.Plugin.Promotion.NewsletterSubscription.Models;
using Nop.Core.Infrastructure.Mapper;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Mapper;

/// <summary>
/// Represents AutoMapper configuration for newsletter subscription plugin
/// </summary>
public class AdminMapperConfiguration : Profile, IOrderedMapperProfile
{
    #region Ctor

    /// <summary>
    /// Ctor
    /// </summary>
    public AdminMapperConfiguration()
    {
        // Ignored members are never written by this map, so they keep the model's defaults and
        // must be filled elsewhere. These are the license and trial data, template ids,
        // destination list, store scope and every per-store override flag. Ignoring them also
        // keeps AutoMapper's configuration validation from reporting them as unmapped.
        CreateMap<NewsletterSubscriptionSettings, ConfigureModel>()
            .ForMember(model => model.StoreUrl, options => options.Ignore())
            .ForMember(model => model.LicenseStatus, options => options.Ignore())
            .ForMember(model => model.TrialPeriodEnd, options => options.Ignore())
            .ForMember(model => model.StoreOwnerNotificationMessageTemplateId, x => x.Ignore())
            .ForMember(model => model.CouponMessageTemplateId, x => x.Ignore())
            .ForMember(model => model.Enabled_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.EnablePopupWindow_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.PopupWindow_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.PopupTitle_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.PopupMessage_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.WelcomeMessage_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.PopupTiming_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.BonusType_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.ActionType_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.RewardPointsValue_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.DiscountPercentage_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.DiscountAmount_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.CouponExpiryTime_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.CouponPrefix_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.CouponSufix_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.AvailableDestinationValues, x => x.Ignore())
            .ForMember(model => model.CookieName_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.CookiesTimeout_OverrideForStore, x => x.Ignore())
            .ForMember(model => model.ActiveStoreScopeConfiguration, x => x.Ignore());

        // With no Ignore calls, each settings member is filled by convention from the same-named
        // model member. Model-only members such as the override flags have no destination and are
        // dropped.
        CreateMap<ConfigureModel, NewsletterSubscriptionSettings>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// Zero is the value IOrderedMapperProfile exposes for ordering this profile among other
    /// registered profiles.
    /// </summary>
    public int Order => 0;

    #endregion
}
