// Stand-in for the store's plugin service: the loaded plugins, their installation and their widgets.
using System.Reflection;
using Nop.Core.Domain.Cms;
using Nop.Data;
using Nop.Services.Cms;
using Nop.Services.Configuration;
using Nop.Services.Plugins;

namespace Nop.Web;

public record LoadedPlugin(PluginDescriptor Descriptor, Assembly Assembly)
{
    public Type PluginType { get; } = Assembly.GetTypes().Single(type => typeof(IPlugin).IsAssignableFrom(type) && !type.IsAbstract);
}

public class PluginManager(IReadOnlyList<LoadedPlugin> plugins, NopDataStore data, ISettingService settingService, IServiceProvider services)
{
    public IReadOnlyList<LoadedPlugin> Plugins => plugins;

    public bool IsInstalled(LoadedPlugin plugin) =>
        data.Query<InstalledPlugin>(installed => installed.SystemName == plugin.Descriptor.SystemName).Any();

    public IPlugin Create(LoadedPlugin plugin)
    {
        var instance = (IPlugin)ActivatorUtilities.CreateInstance(services, plugin.PluginType);
        instance.PluginDescriptor = plugin.Descriptor;
        return instance;
    }

    private LoadedPlugin Find(string systemName) => plugins.Single(plugin => plugin.Descriptor.SystemName == systemName);

    /// <summary>
    /// Installs at once, unlike nopCommerce, which marks the plugin and installs it when the
    /// application restarts. Uninstalling works the same way.
    /// </summary>
    public async Task InstallAsync(string systemName)
    {
        var plugin = Find(systemName);
        if (IsInstalled(plugin))
            return;
        await Create(plugin).InstallAsync();
        data.Insert(new InstalledPlugin { SystemName = systemName });
    }

    public async Task UninstallAsync(string systemName)
    {
        var plugin = Find(systemName);
        if (!IsInstalled(plugin))
            return;
        await Create(plugin).UninstallAsync();
        data.Delete<InstalledPlugin>(installed => installed.SystemName == systemName);
    }

    //view components of the installed and active widget plugins for a zone
    public async Task<IList<Type>> GetWidgetComponentsAsync(string widgetZone)
    {
        // Filters only by installed and active, whereas nopCommerce also checks each widget
        // plugin's store and customer-role limits.
        var active = (await settingService.LoadSettingAsync<WidgetSettings>()).ActiveWidgetSystemNames;
        var components = new List<Type>();
        foreach (var plugin in plugins.Where(plugin => IsInstalled(plugin) && active.Contains(plugin.Descriptor.SystemName)))
            if (Create(plugin) is IWidgetPlugin widget && (await widget.GetWidgetZonesAsync()).Contains(widgetZone))
                components.Add(widget.GetWidgetViewComponent(widgetZone));
        return components;
    }
}
