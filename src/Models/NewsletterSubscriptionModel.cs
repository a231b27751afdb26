/*
 * Carries the newsletter popup's texts, timings, cookie settings and subscription state as a
 * nopCommerce view model, holding data only.
 */
using Nop.Web.Framework.Models;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Models
{
    /// <summary>
    /// Declared as a record, so two instances compare equal when their property values match.
    /// </summary>
    public record NewsletterSubscriptionModel : BaseNopModel
    {
        #region Properties

        public string PopupTitle { get; set; }

        public string PopupMessage { get; set; }

        public string WelcomeMessage { get; set; }

        public int PopupTiming { get; set; }

        public int WelcomeMessageTiming { get; set; }

        public string NewsletterEmail { get; set; }

        /// <summary>
        /// Like the flag below, this defaults to false until something sets it.
        /// </summary>
        public bool IsRegisted { get; set; }

        public bool PopupWindowManuallyClosed { get; set; }

        public string CookieName { get; set; }

        public int CookiesTimeout { get; set; }

        public string BonusValue { get; set; }

        public string BonusCaption { get; set; }

        public string PrivacyNote { get; set; }

        public string CloseText { get; set; }

        public string ErrorText { get; set; }

        #endregion
    }
}
