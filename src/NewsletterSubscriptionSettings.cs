/*
 * Holds the plugin's configuration, which the setting service stores and loads per store.
 * InstallAsync fills it with defaults, and GetWidgetZonesAsync and the message token extension
 * read it.
 */
using Nop.Core.Configuration;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription
{
    public class NewsletterSubscriptionSettings : ISettings
    {
        public bool Enabled { get; set; }
        /// <summary>
        /// The plugin reports a widget zone only when this flag and Enabled are both true.
        /// </summary>
        public bool EnablePopupWindow { get; set; }
        public DestinationAdjustment PopupWindow { get; set; }
        public string PopupTitle { get; set; }
        public string PopupMessage { get; set; }
        public int PopupTiming { get; set; }
        public bool PopupWindowManuallyClosed { get; set; }
        public string WelcomeMessage { get; set; }
        public int WelcomeMessageTiming { get; set; }
        public string PopupTemplate { get; set; }
        public string CookieName { get; set; }
        public int CookiesTimeout { get; set; }



        #region "Discount Setting"

        /// <summary>
        /// RewardPointsValue becomes the text of the
        /// NewsletterSubscriptionDiscount.RewardPointsValue message token.
        /// </summary>
        public BonusTypeAdjustment BonusType { get; set; }
        public ActionTypeAdjustment ActionType { get; set; }
        public int RewardPointsValue { get; set; }
        public decimal DiscountPercentage { get; set; }
        public decimal DiscountAmount { get; set; }
        public int CouponExpiryTime { get; set; }
        public string CouponPrefix { get; set; }
        public string CouponSufix { get; set; }
        public bool showDebugInfo { get; set; }
        public string SerialNumber { get; set; }
        #endregion
    }
}
