using Nop.Core;
using Nop.Core.Domain.Menus;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Seo;
using Nop.Web.Factories;
using Nop.Web.Models.Menus;

namespace Nop.Plugin.Zalveren.Utilities.Factories
{
    /// <summary>
    /// Represents the menu model factory that shows product counts in the main menu
    /// </summary>
    public class CustomMenu : MenuModelFactory
    {
        #region Fields

        protected readonly ISettingService _settingService;

        #endregion

        #region Ctor

        public CustomMenu(ICategoryService categoryService,
            IProductService productService,
            IStoreContext storeContext,
            IUrlRecordService urlRecordService,
            ISettingService settingService)
            : base(categoryService, productService, storeContext, urlRecordService)
        {
            _settingService = settingService;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Prepares the menu models, appending " (N)" to each category item of the main menu when product counts are on
        /// </summary>
        /// <param name="menuType">Menu type</param>
        /// <returns>Menu models</returns>
        public override async Task<IList<MenuModel>> PrepareMenuModelsAsync(MenuType menuType)
        {
            var menus = await base.PrepareMenuModelsAsync(menuType);
            if (menuType != MenuType.Main)
                return menus;

            var (settings, _) = await new Settings(_storeContext, _settingService).LoadSettingsAsync();
            if (!settings.AdvancedSettingsEnabled || !settings.DisplayProductCountsInMainMenu)
                return menus;

            var store = await _storeContext.GetCurrentStoreAsync();

            //append the number of products of the category and its sub-categories, children included
            async Task addProductCountsAsync(IEnumerable<MenuItemModel> items)
            {
                foreach (var item in items)
                {
                    if (item.MenuItemType == MenuItemType.Category)
                    {
                        var categoryIds = new List<int> { item.EntityId };
                        categoryIds.AddRange(await _categoryService.GetChildCategoryIdsAsync(item.EntityId, store.Id));
                        item.Title += $" ({await _productService.GetNumberOfProductsInCategoryAsync(categoryIds, store.Id)})";
                    }

                    await addProductCountsAsync(item.ChildrenItems);
                }
            }

            foreach (var menu in menus)
                await addProductCountsAsync(menu.Items);

            return menus;
        }

        #endregion
    }
}
