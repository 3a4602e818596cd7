using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Seo;
using Nop.Web.Factories;
using Nop.Web.Models.Catalog;

namespace Nop.Plugin.Zalveren.Utilities.Factories
{
    /// <summary>
    /// Represents the catalog model factory that applies the Custom Advanced Search options
    /// </summary>
    public class CustomSearch : CatalogModelFactory
    {
        #region Fields

        protected readonly ISettingService _settingService;

        #endregion

        #region Ctor

        public CustomSearch(CatalogSettings catalogSettings,
            ICategoryService categoryService,
            IProductService productService,
            IStoreContext storeContext,
            IUrlRecordService urlRecordService,
            ISettingService settingService)
            : base(catalogSettings, categoryService, productService, storeContext, urlRecordService)
        {
            _settingService = settingService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepares the search products model, searching descriptions and product tags as the plugin settings say
        /// </summary>
        /// <param name="searchModel">Search model</param>
        /// <param name="command">Model to get the catalog products</param>
        /// <returns>Search products model</returns>
        public override async Task<CatalogProductsModel> PrepareSearchProductsModelAsync(SearchModel searchModel, CatalogProductsCommand command)
        {
            var (settings, _) = await new Settings(_storeContext, _settingService).LoadSettingsAsync();
            if (settings.Enabled)
            {
                searchModel.advs = true;
                searchModel.sid |= settings.SearchProductDescriptions;
                searchModel.sit |= settings.SearchProductTags;
            }

            return await base.PrepareSearchProductsModelAsync(searchModel, command);
        }

        #endregion
    }
}
