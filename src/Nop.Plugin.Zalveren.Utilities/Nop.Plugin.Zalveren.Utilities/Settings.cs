/*
 * Loads this plugin's settings object for one store, either the one passed in or the active store
 * scope. It then re-reads six of its properties one by one by setting key, with a fallback to the
 * shared value when the store has none. It returns those values together with the store ID that
 * was actually used.
 */
using System.Linq.Expressions;
using Nop.Core;
using Nop.Services.Configuration;

namespace Nop.Plugin.Zalveren.Utilities
{
    public class Settings 
    {
        private readonly ISettingService _settingService;
        private readonly IStoreContext _storeContext;

        public Settings(IStoreContext storeContext, ISettingService settingService)
        {
            _settingService = settingService;
            _storeContext = storeContext;
        }

        /// <summary>
        /// When storeId is null, the active store scope configuration is used. The tuple carries
        /// that resolved ID back, so callers know which store the values belong to.
        /// </summary>
        public async Task<(ZalverenUtilitiesSettings settings, int storeId)> LoadSettingsAsync(int? storeId = null)
        {
            storeId ??= await _storeContext.GetActiveStoreScopeConfigurationAsync();

            //try to get settings by store ID
            var settings = await _settingService.LoadSettingAsync<ZalverenUtilitiesSettings>(storeId.Value);

            //get settings (performance optimized)
            async Task<TPropType> getSettingAsyncByKey<TPropType>(Expression<Func<ZalverenUtilitiesSettings, TPropType>> keySelector) =>
                await _settingService.GetSettingByKeyAsync<TPropType>(
                    _settingService.GetSettingKey(settings, keySelector),
                    storeId: storeId.Value, loadSharedValueIfNotFound: true);

            // Each assignment overwrites the value from LoadSettingAsync with the by-key value, so
            // only these six properties get the shared-value fallback.
            settings.Enabled = await getSettingAsyncByKey(setting => setting.Enabled);
            settings.SearchProductTags = await getSettingAsyncByKey(setting => setting.SearchProductTags);
            settings.SearchProductDescriptions = await getSettingAsyncByKey(setting => setting.SearchProductDescriptions);
            settings.AdvancedSettingsEnabled = await getSettingAsyncByKey(setting => setting.AdvancedSettingsEnabled);
            settings.DisplayProductCountsInMainMenu= await getSettingAsyncByKey(setting => setting.DisplayProductCountsInMainMenu);
            settings.FreeShippingMessageWidgetZones = await getSettingAsyncByKey(setting => setting.FreeShippingMessageWidgetZones);
            return (settings, storeId.Value);
        }
    }
}
