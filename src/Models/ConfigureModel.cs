/*
 * Holds the settings form for a newsletter-subscription promotion plugin as a record built on the
 * Nop framework's base model, with settings and localization interfaces. Most settings come as a
 * value plus a matching `_OverrideForStore` flag, which keeps a per-store choice beside each
 * value. The drop-down option lists are kept next to the settings they serve. Per-language texts
 * live in `Locales`. `ToString` and `PrintMembers` are written out by hand in the same "Name {
 * Member = value, ... }" shape a record would generate, so the printed form covers exactly the
 * members appended there.
 */
using System.Text;
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Models;

/// <summary>
/// Represents a plugin configuration model
/// </summary>
public record ConfigureModel : BaseNopModel, ISettingsModel, ILocalizedModel<ConfigureModel.NewsletterSubscriptionLocalizedModel>
{
    #region Ctor

    /// <summary>
    /// Starts all five collections as empty lists so code filling drop-downs or locale entries can
    /// call Add or enumerate without first checking for null. The string settings get no value here
    /// and stay null until set.
    /// </summary>
    public ConfigureModel()
    {
        AvailableDestinationValues = new List<SelectListItem>();
        Locales = new List<NewsletterSubscriptionLocalizedModel>();
        BonusTypeValues = new List<SelectListItem>();
        ActionTypeValues = new List<SelectListItem>();
        PopupTemplateValues = new List<SelectListItem>();
    }

    #endregion

    #region Properties

    /// <summary>
    /// A plain integer store scope carried with the form. The `_OverrideForStore` flags below are
    /// kept next to it, and nothing in this file reads or checks it beyond printing.
    /// </summary>
    public int ActiveStoreScopeConfiguration { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.Enabled")]
    public bool Enabled { get; set; }
    /// <summary>
    /// Every flag named `X_OverrideForStore` pairs with the setting `X` right above it. When adding
    /// a setting that should vary per store, add both members and append both in `PrintMembers`.
    /// </summary>
    public bool Enabled_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.EnablePopupWindow")]
    public bool EnablePopupWindow { get; set; }
    public bool EnablePopupWindow_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupWindow")]
    public string PopupWindow { get; set; }
    /// <summary>
    /// Option list declared between `PopupWindow` and its override flag. It is not a setting
    /// itself, so it has no display attribute and no override flag of its own.
    /// </summary>
    public IList<SelectListItem> AvailableDestinationValues { get; set; }
    public bool PopupWindow_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupTitle")]
    public string PopupTitle { get; set; }
    public bool PopupTitle_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupMessage")]
    public string PopupMessage { get; set; }
    public bool PopupMessage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupWindowManuallyClosed")]
    public bool PopupWindowManuallyClosed { get; set; }
    public bool PopupWindowManuallyClosed_OverrideForStore { get; set; }
        
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.WelcomeMessage")]
    public string WelcomeMessage { get; set; }
    public bool WelcomeMessage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.WelcomeMessageTiming")]
    public int WelcomeMessageTiming { get; set; }
    public bool WelcomeMessageTiming_OverrideForStore { get; set; }
        
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupTemplate")]
    public string PopupTemplate { get; set; }
    /// <summary>
    /// Choices for `PopupTemplate`, which is itself only a string. Nothing here ties the chosen
    /// value to an entry in this list.
    /// </summary>
    public IList<SelectListItem> PopupTemplateValues { get; set; }
    public bool PopupTemplate_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupTiming")]
    public int PopupTiming { get; set; }
    public bool PopupTiming_OverrideForStore { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.CookieName")]
    public string CookieName { get; set; }
    public bool CookieName_OverrideForStore { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.CookiesTimeout")]
    public int CookiesTimeout { get; set; }
    public bool CookiesTimeout_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.BonusType")]
    public string BonusType { get; set; }
    /// <summary>
    /// Choices for the string `BonusType`. As with the other option lists, membership of the
    /// selected value is not enforced by this type.
    /// </summary>
    public IList<SelectListItem> BonusTypeValues { get; set; }
    public bool BonusType_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.ActionType")]
    public string ActionType { get; set; }
    /// <summary>
    /// Choices for the string `ActionType`, filled by whatever code builds the form. The
    /// constructor only makes it empty.
    /// </summary>
    public IList<SelectListItem> ActionTypeValues { get; set; }
    public bool ActionType_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.RewardPointsValue")]
    public int RewardPointsValue { get; set; }
    public bool RewardPointsValue_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.DiscountPercentage")]
    public decimal DiscountPercentage { get; set; }
    public bool DiscountPercentage_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.DiscountAmount")]
    public decimal DiscountAmount { get; set; }
    public bool DiscountAmount_OverrideForStore { get; set; }

    /// <summary>
    /// Carries no display attribute and no override flag, unlike the discount settings around it.
    /// It is a separate value carried alongside them.
    /// </summary>
    public string PrimaryStoreCurrencyCode { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.CouponExpiryTime")]
    public int CouponExpiryTime { get; set; }
    public bool CouponExpiryTime_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.CouponPrefix")]
    public string CouponPrefix { get; set; }
    public bool CouponPrefix_OverrideForStore { get; set; }

    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.CouponSufix")]
    public string CouponSufix { get; set; }
    public bool CouponSufix_OverrideForStore { get; set; }

    /// <summary>
    /// `SerialNumber`, `showDebugInfo` and `StoreUrl` have display names but no `_OverrideForStore`
    /// partner, so this model offers no per-store switch for them.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.SerialNumber")]
    public string SerialNumber { get; set; }
    
    /// <summary>
    /// The lower-case name is used as is, both for the property and in the text that `PrintMembers`
    /// appends.
    /// </summary>
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.showDebugInfo")]
    public bool showDebugInfo { get; set; }
    
    [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.StoreUrl")]
    public string StoreUrl { get; set; }

    /// <summary>
    /// The two template ids, `LicenseStatus` and `TrialPeriodEnd`, have neither display attribute
    /// nor override flag. `TrialPeriodEnd` is a string, so it is printed exactly as stored rather
    /// than formatted as a date.
    /// </summary>
    public int StoreOwnerNotificationMessageTemplateId { get; set; }
    public int CouponMessageTemplateId { get; set; }
    public LicenseStatus LicenseStatus { get; set; }
    public string TrialPeriodEnd { get; set; }
    #endregion

    #region Locales

    /// <summary>
    /// Holds one `NewsletterSubscriptionLocalizedModel` per language entry, as required by
    /// `ILocalizedModel`. It starts empty from the constructor.
    /// </summary>
    public IList<NewsletterSubscriptionLocalizedModel> Locales { get; set; }
    /// <summary>
    /// Only the popup title, popup message and welcome message are localizable. Every other setting
    /// exists once on the outer model, and `LanguageId` tells which language an entry's three texts
    /// belong to.
    /// </summary>
    public class NewsletterSubscriptionLocalizedModel : ILocalizedLocaleModel
    {
        public int LanguageId { get; set; }

        /// <summary>
        /// Reuses the same resource keys as the outer `PopupTitle`, `PopupMessage` and
        /// `WelcomeMessage`, so localized fields get the same labels as their store-level
        /// counterparts.
        /// </summary>
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupTitle")]
        public string PopupTitle { get; set; }

        [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.PopupMessage")]
        public string PopupMessage { get; set; }
        [NopResourceDisplayName("Admin.MelveVo.Plugin.Promotion.NewsletterSubscription.Settings.WelcomeMessage")]
        public string WelcomeMessage { get; set; }
    }

    #endregion

    #region Methods

        /// <summary>
        /// Returns a string that represents the current object.
        /// </summary>
        /// <returns>A string that represents the current object.</returns>
        public override string ToString()
        {
            // Builds the same shape a record prints by default, with the type name written as a
            // fixed literal. For example, with an all-default model and nothing printed by the
            // base, the text starts "ConfigureModel { ActiveStoreScopeConfiguration = 0, Enabled =
            // False, ..." and ends "Locales = System.Collections.Generic.List`1[...] }".
            var builder = new StringBuilder();

            builder.Append("ConfigureModel");
            builder.Append(" { ");
            // `PrintMembers` here returns true on every path, so the space before the closing
            // brace is always added.
            if (PrintMembers(builder))
                builder.Append(' ');

            builder.Append('}');

            return builder.ToString();
        }
        /// <summary>
        /// Replaces the member printing a record would otherwise generate. A property added to the
        /// class appears in `ToString` output only if it is also appended here. Members come out in
        /// declaration order, each after a ", " separator.
        /// </summary>
        protected override bool PrintMembers(StringBuilder builder)
    {
        // The separator is written only when the base record printed something, so the list never
        // starts with a stray comma when the base prints nothing.
        if (base.PrintMembers(builder))
            builder.Append(", ");

        builder.Append("ActiveStoreScopeConfiguration");
        builder.Append(" = ");
        // `int.ToString()` and `bool.ToString()` produce text such as "3", "-1", "True" or
        // "False".
        builder.Append(ActiveStoreScopeConfiguration.ToString());

        builder.Append(", ");
        builder.Append("Enabled");
        builder.Append(" = ");
        builder.Append(Enabled.ToString());

        builder.Append(", ");
        builder.Append("Enabled_OverrideForStore");
        builder.Append(" = ");
        builder.Append(Enabled_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("EnablePopupWindow");
        builder.Append(" = ");
        builder.Append(EnablePopupWindow.ToString());

        builder.Append(", ");
        builder.Append("EnablePopupWindow_OverrideForStore");
        builder.Append(" = ");
        builder.Append(EnablePopupWindow_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PopupWindow");
        builder.Append(" = ");
        // Strings go straight to `Append`. A null `PopupWindow` appends nothing, which prints
        // "PopupWindow = ," rather than failing.
        builder.Append(PopupWindow);

        builder.Append(", ");
        builder.Append("AvailableDestinationValues");
        builder.Append(" = ");
        // The `Append(object)` overload calls the list's own `ToString`, which for `List<T>` gives
        // its type name, not the items. The same applies to the other option lists and to
        // `Locales`.
        builder.Append(AvailableDestinationValues);

        builder.Append(", ");
        builder.Append("PopupWindow_OverrideForStore");
        builder.Append(" = ");
        builder.Append(PopupWindow_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PopupTitle");
        builder.Append(" = ");
        builder.Append(PopupTitle);

        builder.Append(", ");
        builder.Append("PopupTitle_OverrideForStore");
        builder.Append(" = ");
        builder.Append(PopupTitle_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PopupMessage");
        builder.Append(" = ");
        builder.Append(PopupMessage);

        builder.Append(", ");
        builder.Append("PopupMessage_OverrideForStore");
        builder.Append(" = ");
        builder.Append(PopupMessage_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PopupWindowManuallyClosed");
        builder.Append(" = ");
        builder.Append(PopupWindowManuallyClosed.ToString());

        builder.Append(", ");
        builder.Append("PopupWindowManuallyClosed_OverrideForStore");
        builder.Append(" = ");
        builder.Append(PopupWindowManuallyClosed_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("WelcomeMessage");
        builder.Append(" = ");
        builder.Append(WelcomeMessage);

        builder.Append(", ");
        builder.Append("WelcomeMessage_OverrideForStore");
        builder.Append(" = ");
        builder.Append(WelcomeMessage_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("WelcomeMessageTiming");
        builder.Append(" = ");
        builder.Append(WelcomeMessageTiming.ToString());

        builder.Append(", ");
        builder.Append("WelcomeMessageTiming_OverrideForStore");
        builder.Append(" = ");
        builder.Append(WelcomeMessageTiming_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PopupTemplate");
        builder.Append(" = ");
        builder.Append(PopupTemplate);

        builder.Append(", ");
        builder.Append("PopupTemplateValues");
        builder.Append(" = ");
        builder.Append(PopupTemplateValues);

        builder.Append(", ");
        builder.Append("PopupTemplate_OverrideForStore");
        builder.Append(" = ");
        builder.Append(PopupTemplate_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PopupTiming");
        builder.Append(" = ");
        builder.Append(PopupTiming.ToString());

        builder.Append(", ");
        builder.Append("PopupTiming_OverrideForStore");
        builder.Append(" = ");
        builder.Append(PopupTiming_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("CookieName");
        builder.Append(" = ");
        builder.Append(CookieName);

        builder.Append(", ");
        builder.Append("CookieName_OverrideForStore");
        builder.Append(" = ");
        builder.Append(CookieName_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("CookiesTimeout");
        builder.Append(" = ");
        builder.Append(CookiesTimeout.ToString());

        builder.Append(", ");
        builder.Append("CookiesTimeout_OverrideForStore");
        builder.Append(" = ");
        builder.Append(CookiesTimeout_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("BonusType");
        builder.Append(" = ");
        builder.Append(BonusType);

        builder.Append(", ");
        builder.Append("BonusTypeValues");
        builder.Append(" = ");
        builder.Append(BonusTypeValues);

        builder.Append(", ");
        builder.Append("BonusType_OverrideForStore");
        builder.Append(" = ");
        builder.Append(BonusType_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("ActionType");
        builder.Append(" = ");
        builder.Append(ActionType);

        builder.Append(", ");
        builder.Append("ActionTypeValues");
        builder.Append(" = ");
        builder.Append(ActionTypeValues);

        builder.Append(", ");
        builder.Append("ActionType_OverrideForStore");
        builder.Append(" = ");
        builder.Append(ActionType_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("RewardPointsValue");
        builder.Append(" = ");
        builder.Append(RewardPointsValue.ToString());

        builder.Append(", ");
        builder.Append("RewardPointsValue_OverrideForStore");
        builder.Append(" = ");
        builder.Append(RewardPointsValue_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("DiscountPercentage");
        builder.Append(" = ");
        // `decimal.ToString()` uses the current culture. For example, 12.5 prints as "12.5" under
        // an invariant-style culture but as "12,5" where the comma is the decimal separator, so
        // the output can differ between servers.
        builder.Append(DiscountPercentage.ToString());

        builder.Append(", ");
        builder.Append("DiscountPercentage_OverrideForStore");
        builder.Append(" = ");
        builder.Append(DiscountPercentage_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("DiscountAmount");
        builder.Append(" = ");
        builder.Append(DiscountAmount.ToString());

        builder.Append(", ");
        builder.Append("DiscountAmount_OverrideForStore");
        builder.Append(" = ");
        builder.Append(DiscountAmount_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("PrimaryStoreCurrencyCode");
        builder.Append(" = ");
        builder.Append(PrimaryStoreCurrencyCode);

        builder.Append(", ");
        builder.Append("CouponExpiryTime");
        builder.Append(" = ");
        builder.Append(CouponExpiryTime.ToString());

        builder.Append(", ");
        builder.Append("CouponExpiryTime_OverrideForStore");
        builder.Append(" = ");
        builder.Append(CouponExpiryTime_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("CouponPrefix");
        builder.Append(" = ");
        builder.Append(CouponPrefix);

        builder.Append(", ");
        builder.Append("CouponPrefix_OverrideForStore");
        builder.Append(" = ");
        builder.Append(CouponPrefix_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("CouponSufix");
        builder.Append(" = ");
        builder.Append(CouponSufix);

        builder.Append(", ");
        builder.Append("CouponSufix_OverrideForStore");
        builder.Append(" = ");
        builder.Append(CouponSufix_OverrideForStore.ToString());

        builder.Append(", ");
        builder.Append("SerialNumber");
        builder.Append(" = ");
        // `SerialNumber` is appended exactly as stored, with no masking.
        builder.Append(SerialNumber);

        builder.Append(", ");
        builder.Append("showDebugInfo");
        builder.Append(" = ");
        builder.Append(showDebugInfo.ToString());

        builder.Append(", ");
        builder.Append("StoreUrl");
        builder.Append(" = ");
        builder.Append(StoreUrl);

        builder.Append(", ");
        builder.Append("StoreOwnerNotificationMessageTemplateId");
        builder.Append(" = ");
        builder.Append(StoreOwnerNotificationMessageTemplateId.ToString());

        builder.Append(", ");
        builder.Append("CouponMessageTemplateId");
        builder.Append(" = ");
        builder.Append(CouponMessageTemplateId.ToString());

        builder.Append(", ");
        // `nameof(LicenseStatus)` yields the same "LicenseStatus" text as the string literals used
        // for the other names.
        builder.Append(nameof(LicenseStatus));
        builder.Append(" = ");
        // Calling `ToString` on `LicenseStatus` puts its own text form into the output, whatever
        // that type defines.
        builder.Append(LicenseStatus.ToString());

        builder.Append(", ");
        builder.Append("TrialPeriodEnd");
        builder.Append(" = ");
        builder.Append(TrialPeriodEnd);

        builder.Append(", ");
        builder.Append("Locales");
        builder.Append(" = ");
        builder.Append(Locales);
        // Returning true tells `ToString`, or any derived record's printer, that members were
        // written, so a separator or trailing space is added.
        return true;
    }

    #endregion
}
