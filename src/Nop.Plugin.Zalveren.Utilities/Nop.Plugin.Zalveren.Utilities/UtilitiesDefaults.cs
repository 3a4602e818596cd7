/*
 * Holds fixed strings for the plugin: its system name, a user agent value and the route name of
 * its configuration page.
 */
using Nop.Core;

namespace Nop.Plugin.Zalveren.Utilities
{
    public class UtilitiesDefaults
    {

        public static string SystemName => "Zalveren.Utilities";

        public static string UserAgent => "nopCommerce-4.90.3";

        public class Route
        {
            public static string Configuration => "Plugin.Zalveren.Utilities.Configure";
        }
    }
}
