/*
 * Prepares a local rules file and connects the jump-list monitor to app settings. The configurator
 * builds one JumpListRecentFileRetriever and one CustomTitleRetreiver and registers them as
 * singletons, so the plugin constructor receives those same instances. On construction the plugin
 * applies the current settings and subscribes to later changes. It then moves a rules file from
 * the data directory into the local rules path and writes a default rules file if none exists.
 * Disposal ends the subscription and disposes the title retriever.
 */
using System;
using System.IO;
using Finkit.ManicTime.Shared;
using Finkit.ManicTime.Shared.AppSettings;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.Plugins;
using Finkit.ManicTime.Shared.Plugins.ServiceProviders.Manager;
using ManicTime;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;
using Microsoft.Extensions.DependencyInjection;
using Resource = Plugins.CustomTitle.CustomTitlePlugin.Texts;

namespace Plugins.CustomTitle;

[Plugin]
public partial class CustomTitlePlugin : IDisposable
{
    private readonly CustomTitleRetreiver _customTitleRetriever;
    private readonly JumpListRecentFileRetriever _jumpListRecentFileRetriever;
    private readonly IDisposable _settingsSubscription;

    public CustomTitlePlugin(
        GlobalAppSettings appSettings,
        JumpListRecentFileRetriever jumpListRecentFileRetriever,
        CustomTitleRetreiver customTitleRetreiver)
    {
        _jumpListRecentFileRetriever = jumpListRecentFileRetriever;
        _customTitleRetriever = customTitleRetreiver;

        var settingsSnapshot = appSettings.GetSnapshot();
        _settingsSubscription = appSettings.SafeSubscribe(ApplySettings);

        // Applies the snapshot taken before subscribing, so the monitor's state is set at startup
        // without waiting for a settings change.
        ApplySettings(settingsSnapshot);

        // Runs before ApplyRulesFile so that a migrated file is already in place and no default
        // gets written over it.
        SyncRecentRulesFile(Path.Combine(settingsSnapshot.DataDir(), Resource.RecentRulesFileName), customTitleRetreiver.GetLocalRulesFilePath());
        ApplyRulesFile(customTitleRetreiver.GetLocalRulesFilePath());
    }

    private void ApplySettings(IGlobalAppSettingsSnapshot settings)
    {
        // A missing or null setting falls back to false, leaving the monitor disabled.
        var isJumpListRecentFileMonitorEnabled = settings.Get<bool?>(Resource.SettingsKeyJumpListRecentFileMonitorEnabled) ?? default;
        _jumpListRecentFileRetriever.SetIsEnabled(isJumpListRecentFileMonitorEnabled);
    }

    private void SyncRecentRulesFile(string recentRulesFilePath, string rulesFilePath)
    {
        try
        {
            if (!File.Exists(recentRulesFilePath))
            {
                return;
            }

            // A recent file with only default content is dropped. Otherwise it is moved in when no
            // rules file exists, or replaces one that holds only default content. If the rules
            // file is customized, both files stay untouched.
            if (File.ReadAllText(recentRulesFilePath) == Resource.NewRulesFileContent)
            {
                File.Delete(recentRulesFilePath);
            }
            else if (!File.Exists(rulesFilePath))
            {
                EnsureDirectoryExist(rulesFilePath);
                File.Move(recentRulesFilePath, rulesFilePath);
            }
            else if (File.ReadAllText(rulesFilePath) == Resource.NewRulesFileContent)
            {
                File.Delete(rulesFilePath);
                File.Move(recentRulesFilePath, rulesFilePath);
            }
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }

    private void ApplyRulesFile(string rulesFilePath)
    {
        try
        {
            // An existing rules file is never overwritten; only a missing one gets default
            // content.
            if (File.Exists(rulesFilePath))
            {
                return;
            }

            EnsureDirectoryExist(rulesFilePath);
            File.WriteAllText(rulesFilePath, Resource.NewRulesFileContent);
            ApplicationLog.WriteInfo(Resource.ApplyingRulesFileToWatcherInfo, rulesFilePath);
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }
    }
    private static void EnsureDirectoryExist(string filePath)
    {
        var directoryPath = Path.GetDirectoryName(filePath);
        // GetDirectoryName returns null for a root path, and there is then nothing to create.
        if (directoryPath == null || Directory.Exists(directoryPath))
        {
            return;
        }

        Directory.CreateDirectory(directoryPath);
    }

    public void Dispose()
    {
        _settingsSubscription.Dispose();
        _customTitleRetriever.Dispose();
    }
}

public class CustomTitlePluginServiceConfigurator : IServiceConfigurator
{
    private readonly PluginContext _pluginContext;

    public CustomTitlePluginServiceConfigurator(PluginContext pluginContext)
    {
        _pluginContext = pluginContext;
    }

    public void ConfigureServices(IServiceCollection services)
    {
        var jumpListRecentFileRetriever = new JumpListRecentFileRetriever();
        var customTitleRetreiver = new CustomTitleRetreiver(_pluginContext.AssemblyDir, _pluginContext.ContentDir, jumpListRecentFileRetriever);

        // The same instance is passed into CustomTitleRetreiver, so SetIsEnabled in the plugin
        // affects the monitor that retriever uses.
        services.AddSingleton<JumpListRecentFileRetriever>(jumpListRecentFileRetriever);
        services.AddSingleton(customTitleRetreiver);
        // Registers the one retriever under two service types, so resolving either returns the
        // same object.
        services.AddSingleton<IDocumentRetreiver>(customTitleRetreiver);
    }
}
