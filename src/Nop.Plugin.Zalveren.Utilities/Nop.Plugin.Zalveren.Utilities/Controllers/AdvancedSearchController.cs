/*
 * Replaces the catalog's search-term autocomplete so that, when the plugin settings are enabled,
 * it runs its own product search. Whether that search also matches descriptions and product tags
 * follows those same settings. Settings are loaded afresh on each call through the Settings
 * helper. When they are disabled, the inherited autocomplete answers instead. The reply is a JSON
 * list of product names with root-relative URLs.
 */
using Microsoft.AspNetCore.Mvc;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Seo;
using Nop.Web.Controllers;
using Nop.Web.Factories;

namespace Nop.Plugin.Zalveren.Utilities.Controllers
{
    /// <summary>
    /// Represents the catalog controller whose search autocomplete applies the Custom Advanced Search options
    /// </summary>
    public class AdvancedSearchController : CatalogController
    {
        #region Fields

        protected readonly ISettingService _settingService;

        #endregion

        #region Ctor

        public AdvancedSearchController(CatalogSettings catalogSettings,
            ICatalogModelFactory catalogModelFactory,
            ICategoryService categoryService,
            IProductService productService,
            IStoreContext storeContext,
            IUrlRecordService urlRecordService,
            ISettingService settingService)
            : base(catalogSettings, catalogModelFactory, categoryService, productService, storeContext, urlRecordService)
        {
            _settingService = settingService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Search term autocomplete, searching descriptions and product tags as the plugin settings say
        /// </summary>
        /// <param name="term">Search term</param>
        /// <param name="categoryId">Category identifier</param>
        /// <returns>Action result</returns>
        public override async Task<IActionResult> SearchTermAutoComplete(string term, int categoryId)
        {
            var (settings, _) = await new Settings(_storeContext, _settingService).LoadSettingsAsync();
            if (!settings.Enabled)
                return await base.SearchTermAutoComplete(term, categoryId);

            // Trimming comes before the length check, so "  ab " counts as 2 characters against
            // ProductSearchTermMinimumLength; a null term stays null and gets the empty reply.
            term = term?.Trim();
            if (string.IsNullOrEmpty(term) || term.Length < _catalogSettings.ProductSearchTermMinimumLength)
                return Content("");

            // A configured count of 0 or less falls back to 10 suggestions.
            var productNumber = _catalogSettings.ProductSearchAutoCompleteNumberOfProducts > 0 ?
                _catalogSettings.ProductSearchAutoCompleteNumberOfProducts : 10;
            var store = await _storeContext.GetCurrentStoreAsync();
            var categoryIds = new List<int>();
            // With categoryId 0 or less the list stays empty, and the search shown treats an empty
            // list as no category filter.
            if (categoryId > 0)
            {
                categoryIds.Add(categoryId);
                // The chosen category is searched together with all its child categories for the
                // current store.
                categoryIds.AddRange(await _categoryService.GetChildCategoryIdsAsync(categoryId, store.Id));
            }

            // Only page 0 is fetched, so at most productNumber suggestions come back, and only
            // products visible individually are among them.
            var products = await _productService.SearchProductsAsync(0,
                pageSize: productNumber,
                categoryIds: categoryIds,
                storeId: store.Id,
                visibleIndividuallyOnly: true,
                keywords: term,
                searchDescriptions: settings.SearchProductDescriptions,
                searchProductTags: settings.SearchProductTags);

            var result = new List<object>();
            // The URL is "/" plus the product's SEO name, for example "blue-shoes" gives
            // "/blue-shoes"; one name lookup is awaited per product.
            foreach (var product in products)
                result.Add(new { label = product.Name, producturl = "/" + await _urlRecordService.GetSeNameAsync(product) });

            return Json(result);
        }

        #endregion
    }
}
