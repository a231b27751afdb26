/*
 * Maps a view name to a relative file path. It adds ".cshtml" if the name lacks it, then probes
 * theme override folders before the plugin's own folders. The resolved path is cached per theme
 * and file through the static cache manager, so the file-existence probes run once per key.
 */
using MelveVo.Plugin.Promotion.NewsletterSubscription.Infrastructure.Cache;

using Nop.Core.Caching;
using Nop.Core.Infrastructure;
using Nop.Web.Framework.Themes;

namespace MelveVo.Plugin.Promotion.NewsletterSubscription.Helpers;

public class ResolveViewPathHelper
{
    /// <summary>
    /// The extension check ignores case, so "Info.CSHTML" stays as it is, while "Info" becomes
    /// "Info.cshtml".
    /// </summary>
    public static async Task<string> GetViewPathAsync(string viewname)
    {
        if (!viewname.EndsWith(".cshtml", StringComparison.InvariantCultureIgnoreCase))
        {
            viewname += ".cshtml";
        }

        return await GetThemesPathAsync(viewname);
    }

    public static async Task<string> GetThemesPathAsync(string file)
    {
        var currentThemeName = await EngineContext.Current.Resolve<IThemeContext>().GetWorkingThemeNameAsync();
        IStaticCacheManager staticCacheManager = EngineContext.Current.Resolve<IStaticCacheManager>();
        // The theme name and file fill the two placeholders of THEMES_PATH, so each theme caches
        // its own path for the same view.
        CacheKey cacheKey = staticCacheManager.PrepareKeyForDefaultCache(ModelCacheEventConsumer.THEMES_PATH_CacheKey, currentThemeName, file);

        return await staticCacheManager.GetAsync(cacheKey, () =>
        {
            var fileProvider = EngineContext.Current.Resolve<INopFileProvider>();
            // first, we have the option to load theme and plugin stuff
            // 1. /Plugins/Themes/{your-theme}/Views/{controller-name}/{action-name}.cshtml
            // 2. /Plugins/Themes/Views/{controller-name}/{action-name}.cshtml

            var filePath = $"Plugins\\Themes\\{currentThemeName}\\Views\\{file}";
            // Probe order: themed override, shared override, themed plugin folder, then the
            // plugin's Views folder. That last candidate is used without checking that it exists.
            if (!fileProvider.FileExists(fileProvider.MapPath(filePath)))
            {
                filePath = $"Plugins\\Themes\\Views\\{file}";
                if (!fileProvider.FileExists(fileProvider.MapPath(filePath)))
                {
                    filePath = $"{PluginLog.Folder}\\{currentThemeName}\\Views\\{file}";
                    if (!fileProvider.FileExists(fileProvider.MapPath(filePath)))
                    {
                        filePath = $"{PluginLog.Folder}\\Views\\{file}";
                    }
                }
            }
            return filePath;
        });
    }

}
