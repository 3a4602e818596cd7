/*
 * View model for the advanced settings form: an on/off flag, a switch for product counts in the
 * main menu and a free-text widget zone string, each labelled by a localized resource key.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Zalveren.Utilities.Models
{
    public class AdvancedSettingsModel
    {
        [NopResourceDisplayName("Plugins.Zalveren.Utilities.AdvancedSettings.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Plugins.Zalveren.Utilities.AdvancedSettings.DisplayProductCountsInMainMenu")]
        public bool DisplayProductCountsInMainMenu { get; set; }

        [NopResourceDisplayName("Plugins.Zalveren.Utilities.AdvancedSettings.FreeShippingMessageWidgetZones")]
        public string FreeShippingMessageWidgetZones { get; set; }

    }
}
