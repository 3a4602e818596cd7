/*
 * Plugin entry class that makes this plugin both a misc plugin and a widget. Its configuration URL
 * comes from the named admin route in RouteProvider. Every widget zone it reports renders the same
 * free-shipping view component. The zone list is the FreeShippingMessageWidgetZones setting, read
 * through Settings, cached under a fixed key and split on semicolons. Install adds locale
 * resources, and uninstall removes them by their shared prefix.
 */
using Nop.Plugin.Zalveren.Utilities.Components;
using Nop.Core;
using Nop.Core.Caching;
using Nop.Services.Cms;
using Nop.Services.Common;
using Nop.Services.Configuration;
using Nop.Services.Plugins;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Services.Localization;

namespace Nop.Plugin.Zalveren.Utilities
{
    public class Utilities : BasePlugin, IMiscPlugin, IWidgetPlugin
    {
        private readonly ILocalizationService _localizationService;
        private readonly INopUrlHelper _nopUrlHelper;
        private readonly ISettingService _settingService;
        protected readonly IStoreContext _storeContext;
        protected readonly IStaticCacheManager _cacheManager;

        public Utilities(
            ILocalizationService localizationService,
            INopUrlHelper nopUrlHelper,
            ISettingService settingService,
            IStoreContext storeContext,
            IStaticCacheManager cacheManager)
        {
            _localizationService = localizationService;
            _nopUrlHelper = nopUrlHelper;
            _settingService = settingService;
            _storeContext = storeContext;
            _cacheManager = cacheManager;
        }

        public override string GetConfigurationPageUrl()
        {
            // The route name resolves to "Admin/ZalverenUtilities/Configure", which RouteProvider
            // maps to the ZalverenUtilities controller's Configure action in the admin area.
            return _nopUrlHelper.RouteUrl(UtilitiesDefaults.Route.Configuration);
        }

        /// <summary>
        /// Gets a value indicating whether to hide this plugin on the widget list page in the admin area
        /// </summary>
        public bool HideInWidgetList => false;

        /// <summary>
        /// Gets a component type to display</summary>
        /// <param name="widgetZone">Widget zone where it's displayed</param>
        /// <returns>View component type</returns>
        public Type GetWidgetViewComponent(string widgetZone)
        {
            // The widgetZone argument is ignored, so every zone from GetWidgetZonesAsync shows
            // this one component.
            return typeof(FreeShippingMessageViewComponent);
        }

        /// <summary>
        /// Gets widget zones where this widget should be rendered
        /// </summary>
        /// <returns>Widget zones</returns>
        public async Task<IList<string>> GetWidgetZonesAsync()
        {
            // The key holds no store ID, so the one cached string is what every call returns until
            // that cache entry is gone.
            var widgetZoneCacheKey = new CacheKey("Nop.setting.Zalveren.Utilities.FreeShippingMessageWidgetZones");

            //get settings from cache
            var widgetZones = await _cacheManager.GetAsync(widgetZoneCacheKey, async () =>
            {
                //get settings
                var (settings, _) = await new Settings(_storeContext, _settingService).LoadSettingsAsync();

                //save settings in cache
                return settings.FreeShippingMessageWidgetZones;
            });
            var parsedWidgetZones = new List<string>();
            // A null or empty setting gives an empty list, so no zone is registered.
            if(!String.IsNullOrEmpty(widgetZones))
            {
                // Entries are not trimmed and empty pieces are kept. For example, "a;b" gives
                // ["a", "b"], "a; b" gives ["a", " b"], and "a;;b" gives ["a", "", "b"].
                parsedWidgetZones = widgetZones.Split(";").ToList();
            }
            return parsedWidgetZones;
        }

        /// <summary>
        /// Install the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task InstallAsync()
        {
            // Every key starts with "Plugins.Zalveren.Utilities", the prefix that UninstallAsync
            // deletes by. A new resource needs that prefix to be removed on uninstall.
            await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
            {
                ["Plugins.Zalveren.Utilities.SearchImages"] = "Image Issues",
                ["Plugins.Zalveren.Utilities.SearchImages.Hint"] = "Find Products with certain image issues.",
                ["Plugins.Zalveren.Utilities.PageTitle"] = "Zalveren Custom Products Search",
                ["Plugins.Zalveren.Utilities.AdvancedSearch.Enabled"] = "Enable Custom Advanced Search Options",
                ["Plugins.Zalveren.Utilities.AdvancedSearch.Enabled.Hint"] = "Enable Custom Advanced Search Options",
                ["Plugins.Zalveren.Utilities.AdvancedSearch.SearchDescriptions"] = "Always Search in Descriptions",
                ["Plugins.Zalveren.Utilities.AdvancedSearch.SearchDescriptions.Hint"] = "Always Search in Descriptions",
                ["Plugins.Zalveren.Utilities.AdvancedSearch.SearchTags"] = "Always Search in Product Tags",
                ["Plugins.Zalveren.Utilities.AdvancedSearch.SearchTags.Hint"] = "Always Search in Product Tags",
            });
            // The base install runs after the resources are added.
            await base.InstallAsync();
        }

        /// <summary>
        /// Uninstall the plugin
        /// </summary>
        /// <returns>A task that represents the asynchronous operation</returns>
        public override async Task UninstallAsync()
        {
            // This deletes every locale resource whose name starts with this prefix, including all
            // of those added in InstallAsync.
            await _localizationService.DeleteLocaleResourcesAsync("Plugins.Zalveren.Utilities");
            await base.UninstallAsync();
        }
    }
}
