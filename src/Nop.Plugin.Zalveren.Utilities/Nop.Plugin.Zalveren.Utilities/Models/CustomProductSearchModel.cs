/*
 * Extends the admin product search model with a SKU filter and an image filter, whose choices come
 * from a drop-down list built on first use. SearchImages is a plain string, so a chosen Value such
 * as BrokenImages fits it directly, and any code reading it must compare against these exact Value
 * strings.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework.Mvc.ModelBinding;

namespace Nop.Plugin.Zalveren.Utilities.Models
{
    /// <summary>
    /// Represents a product search model
    /// </summary>
    public record CustomProductSearchModel : ProductSearchModel
    {
        #region Fields
        private List<SelectListItem> _searchImagesSelectList;
        #endregion Fields
        #region Properties

        [NopResourceDisplayName("Admin.Catalog.Products.Fields.Sku")]
        public string SearchSKU { get; set; }

        [NopResourceDisplayName("Plugins.Zalveren.Utilities.SearchImages")]
        public string SearchImages { get; set; }
        public IList<SelectListItem> ImageSearchOptions
        {
            get
            {
                // Built only on the first read and then reused, so every later read of the same
                // instance returns the same list, and changes made to its items stay for that
                // instance's lifetime.
                if (_searchImagesSelectList == null)
                {
                    _searchImagesSelectList = new()
                    {
                        new SelectListItem
                        {
                            // Makes None the default choice when the drop-down is rendered.
                            Selected = true,
                            Text = "None",
                            Value = "None"
                        },
                        new SelectListItem
                        {
                            Text = "Broken Images",
                            Value = "BrokenImages"
                        },
                        new SelectListItem
                        {
                            Text = "Missing Images",
                            Value = "MissingImages"
                        },
                    };
                }
                return _searchImagesSelectList;
            }
        }
        #endregion Properties
    }
}
