/*
 * Holds the plugin's stored settings: a global on/off flag, switches for searching descriptions
 * and tags, a menu product-count switch, an advanced settings flag and the free shipping widget
 * zone string.
 */
using Nop.Core.Configuration;

namespace Nop.Plugin.Zalveren.Utilities
{
    public class ZalverenUtilitiesSettings : ISettings
    {
        public bool Enabled {  get; set; }

        #region Advanced Settings

        public bool SearchProductDescriptions { get; set; }    

        public bool SearchProductTags { get; set; }    

        public bool DisplayProductCountsInMainMenu { get; set; }    

        public bool AdvancedSettingsEnabled { get; set; }

        public string FreeShippingMessageWidgetZones { get; set; }

        #endregion
    }
}
