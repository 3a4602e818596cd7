/*
 * View model for the advanced search form, holding an on/off flag and two switches for searching
 * product descriptions and tags, each labelled by a localized resource key.
 */
using Nop.Web.Framework.Models;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Zalveren.Utilities.Models
{
    public class AdvancedSearchModel
    {
        [NopResourceDisplayName("Plugins.Zalveren.Utilities.AdvancedSearch.Enabled")]
        public bool Enabled { get; set; }

        [NopResourceDisplayName("Plugins.Zalveren.Utilities.AdvancedSearch.SearchDescriptions")]
        public bool SearchProductDescriptions { get; set; }    

        [NopResourceDisplayName("Plugins.Zalveren.Utilities.AdvancedSearch.SearchTags")]
        public bool SearchProductTags { get; set; }

    }
}
