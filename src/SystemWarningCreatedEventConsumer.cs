/*
 * Adds a licence warning to the admin system warnings list when the platform raises the
 * system-warning event and the injected plugin returns a non-empty message.
 */
using Nop.Services.Events;
using Nop.Web.Areas.Admin.Models.Common;
using System.Threading.Tasks;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription
{
    /// <summary>
    /// System warning 'Created' event consumer
    /// </summary>
    public class SystemWarningCreatedEventConsumer : IConsumer<SystemWarningCreatedEvent>
    {
        #region Fields

        private readonly TestDataPlugin _testDataPlugin;

        #endregion

        #region Ctor

        public SystemWarningCreatedEventConsumer(TestDataPlugin vsn)
        {
            _testDataPlugin = vsn;
        }
     
        #endregion

        public async Task HandleEventAsync(SystemWarningCreatedEvent eventMessage)
        {
            var licenceMessage = await _testDataPlugin.GetMessageAboutLicenceAsync();
            // A null or empty message means there is nothing to report, so no warning is added.
            if (string.IsNullOrEmpty(licenceMessage))
                return;

            // Setting DontEncode to true shows the text, prefixed with the plugin's system name,
            // without HTML encoding.
            eventMessage.SystemWarnings.Add(new SystemWarningModel
            {
                Level = SystemWarningLevel.CopyrightRemovalKey,
                Text = PluginLog.SystemName + " plugin: " + licenceMessage,
                DontEncode = true
            });
        }
    }
}
