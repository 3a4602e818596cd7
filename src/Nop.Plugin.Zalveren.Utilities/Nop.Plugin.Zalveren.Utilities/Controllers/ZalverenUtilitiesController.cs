/*
 * Serves an admin-only plugin area with three jobs: storing the plugin's per-store settings,
 * running a product search whose extra filters find products with empty or missing pictures, and
 * deleting pictures whose stored binary is empty. Setting pages read through LoadSettingsAsync,
 * and their POST handlers write each property through SaveSettingAsync and then clear the settings
 * cache. A product grid posts to ProductList, which turns the search form into arguments for
 * SearchProductsAsync. That method builds one LINQ query directly over the repositories, counts
 * it, and pages it. Each product on the page is then mapped to a grid row.
 */
using System.Linq.Expressions;
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Routing;
using Nop.Core;
using Nop.Core.Domain.Catalog;
using Nop.Core.Domain.Directory;
using Nop.Core.Domain.Localization;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Media;
using Nop.Core.Domain.Vendors;
using Nop.Data;
using Nop.Plugin.Zalveren.Utilities.Models;
using Nop.Services.Catalog;
using Nop.Services.Configuration;
using Nop.Services.Directory;
using Nop.Services.Localization;
using Nop.Services.Logging;
using Nop.Services.Media;
using Nop.Services.Messages;
using Nop.Services.Security;
using Nop.Services.Seo;
using Nop.Services.Stores;
using Nop.Web.Areas.Admin.Factories;
using Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions;
using Nop.Web.Areas.Admin.Models.Catalog;
using Nop.Web.Framework;
using Nop.Web.Framework.Controllers;
using Nop.Web.Framework.Mvc.Filters;
using Nop.Web.Framework.Models.Extensions;

namespace Nop.Plugin.Zalveren.Utilities.Controllers
{
  [AutoValidateAntiforgeryToken]
  [AuthorizeAdmin]
  [Area(AreaNames.ADMIN)]
  [ValidateIpAddress]
  public partial class ZalverenUtilitiesController : BasePluginController
  {
    /// <summary>
    /// Injected services and repositories; the repositories are queried directly by
    /// SearchProductsAsync, the picture helpers and DeleteBroken instead of going through the
    /// product service's own search.
    /// </summary>
    private readonly ILocalizationService _localizationService;
    private readonly INotificationService _notificationService;
    private readonly ISettingService _settingService;
    private readonly IStoreContext _storeContext;
    private readonly IProductModelFactory _productModelFactory;
    private readonly IWorkContext _workContext;
    private readonly ICategoryService _categoryService;
    private readonly IProductService _productService;
    private readonly ICurrencyService _currencyService;
    private readonly CurrencySettings _currencySettings;
    private readonly IUrlRecordService _urlRecordService;
    private readonly IPictureService _pictureService;
    private readonly IPriceFormatter _priceFormatter;
    private readonly IRepository<Product> _productRepository;
    private readonly IStoreMappingService _storeMappingService;
    private readonly IAclService _aclService;
    private readonly IRepository<ProductWarehouseInventory> _productWarehouseInventoryRepository;
    private readonly ISearchPluginManager _searchPluginManager;
    private readonly ILanguageService _languageService;
    private readonly CatalogSettings _catalogSettings;
    private readonly IRepository<LocalizedProperty> _localizedPropertyRepository;
    private readonly IRepository<ProductAttributeCombination> _productAttributeCombinationRepository;
    private readonly IRepository<Category> _categoryRepository;
    private readonly IRepository<ProductCategory> _productCategoryRepository;
    private readonly IRepository<Manufacturer> _manufacturerRepository;
    private readonly IRepository<ProductManufacturer> _productManufacturerRepository;
    private readonly IRepository<ProductProductTagMapping> _productTagMappingRepository;
    private readonly IRepository<ProductTag> _productTagRepository;
    private readonly IRepository<ProductSpecificationAttribute> _productSpecificationAttributeRepository;
    private readonly IRepository<PictureBinary> _pictureBinaryRepository;
    private readonly IRepository<Picture> _pictureRepository;
    private readonly IRepository<ProductPicture> _productPictureRepository;
    private readonly ICustomerActivityService _customerActivityService;

    /// <summary>
    /// All dependencies come from the container; the constructor only copies each one into its
    /// matching readonly field.
    /// </summary>
    public ZalverenUtilitiesController(ILocalizationService localizationService,
                                       INotificationService notificationService,
                                       ISettingService settingService,
                                       IStoreContext storeContext,
                                       IProductModelFactory productModelFactory,
                                       IWorkContext workContext,
                                       ICategoryService categoryService,
                                       IProductService productService,
                                       ICurrencyService currencyService,
                                       CurrencySettings currencySettings,
                                       IUrlRecordService urlRecordService,
                                       IPictureService pictureService,
                                       IPriceFormatter priceFormatter,
                                       IRepository<Product> productRepository,
                                       IStoreMappingService storeMappingService,
                                       IAclService aclService,
                                       IRepository<ProductWarehouseInventory> productWarehouseInventoryRepository,
                                       ISearchPluginManager searchPluginManager,
                                       ILanguageService languageService,
                                       CatalogSettings catalogSettings,
                                       IRepository<LocalizedProperty> localizedPropertyRepository,
                                       IRepository<ProductAttributeCombination> productAttributeCombinationRepository,
                                       IRepository<Category> categoryRepository,
                                       IRepository<ProductCategory> productCategoryRepository,
                                       IRepository<Manufacturer> manufacturerRepository,
                                       IRepository<ProductManufacturer> productManufacturerRepository,
                                       IRepository<ProductProductTagMapping> productTagMappingRepository,
                                       IRepository<ProductTag> productTagRepository,
                                       IRepository<ProductSpecificationAttribute> productSpecificationAttributeRepository,
                                       IRepository<PictureBinary> pictureBinaryRepository,
                                       IRepository<Picture> pictureRepository,
                                       IRepository<ProductPicture> productPictureRepository,
                                       ICustomerActivityService customerActivityService)
    {
      _localizationService = localizationService;
      _notificationService = notificationService;
      _settingService = settingService;
      _storeContext = storeContext;
      _productModelFactory = productModelFactory;
      _workContext = workContext;
      _categoryService = categoryService;
      _productService = productService;
      _currencyService = currencyService;
      _currencySettings = currencySettings;
      _urlRecordService = urlRecordService;
      _pictureService = pictureService;
      _priceFormatter = priceFormatter;
      _productRepository = productRepository;
      _storeMappingService = storeMappingService;
      _aclService = aclService;
      _productWarehouseInventoryRepository = productWarehouseInventoryRepository;
      _searchPluginManager = searchPluginManager;
      _languageService = languageService;
      _catalogSettings = catalogSettings;
      _localizedPropertyRepository = localizedPropertyRepository;
      _productAttributeCombinationRepository = productAttributeCombinationRepository;
      _categoryRepository = categoryRepository;
      _productCategoryRepository = productCategoryRepository;
      _manufacturerRepository = manufacturerRepository;
      _productTagMappingRepository = productTagMappingRepository;
      _productTagRepository = productTagRepository;
      _productSpecificationAttributeRepository = productSpecificationAttributeRepository;
      _pictureBinaryRepository = pictureBinaryRepository;
      _pictureRepository = pictureRepository;
      _productPictureRepository = productPictureRepository;
      _productManufacturerRepository = productManufacturerRepository;
      _customerActivityService = customerActivityService;
    }

    #region Methods

    /// <summary>
    /// Shows the plugin's main configuration page with an empty model; the POST handlers also fall
    /// back to it when their form fails validation.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> Configure()
    {
      //prepare model
      var model = new ConfigurationModel();

      return View("~/Plugins/Zalveren.Utilities/Views/Configure.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ConfigureAdvancedSearch(AdvancedSearchModel model)
    {
      // An invalid form returns the main configuration page instead of the sub-form, so the posted
      // values are not shown back to the user.
      if (!ModelState.IsValid)
        return await Configure();

      //load settings for a chosen store scope
      var (settings, storeId) = await LoadSettingsAsync();

      //set form values
      settings.Enabled = model.Enabled;
      // Only these three form values are copied; other properties of the loaded settings object
      // keep their stored values.
      settings.SearchProductDescriptions = model.SearchProductDescriptions;
      settings.SearchProductTags = model.SearchProductTags;

      //save settings
      await SaveSettingAsync(settings, setting => setting.Enabled, storeId);
      // Each property is saved on its own so that it gets its own per-store override for the scope
      // returned by LoadSettingsAsync.
      await SaveSettingAsync(settings, setting => setting.SearchProductDescriptions, storeId);
      await SaveSettingAsync(settings, setting => setting.SearchProductTags, storeId);

      //now clear settings cache
      await _settingService.ClearCacheAsync();

      // Runs after the cache is cleared, so the success message appears only once every save has
      // finished without throwing.
      _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

      // Re-renders the same sub-form with the posted model rather than reloading it from the saved
      // settings.
      return View("~/Plugins/Zalveren.Utilities/Views/AdvancedSearch/Configure.cshtml", model);
    }

    [HttpPost]
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public async Task<IActionResult> ConfigureAdvancedSettings(AdvancedSettingsModel model)
    {
      if (!ModelState.IsValid)
        return await Configure();

      //load settings for a chosen store scope
      var (settings, storeId) = await LoadSettingsAsync();

      //set settings from form values
      settings.AdvancedSettingsEnabled = model.Enabled;
      // The form's Enabled field maps to AdvancedSettingsEnabled, which is separate from the
      // search-related Enabled setting.
      settings.DisplayProductCountsInMainMenu = model.DisplayProductCountsInMainMenu;
      // Kept as the raw string from the form; the locale hint describes it as a
      // semicolon-delimited list of widget zone names, and nothing here splits or checks it.
      settings.FreeShippingMessageWidgetZones = model.FreeShippingMessageWidgetZones;

      //save settings
      await SaveSettingAsync(settings, setting => setting.AdvancedSettingsEnabled, storeId);
      await SaveSettingAsync(settings, setting => setting.DisplayProductCountsInMainMenu, storeId);
      // Saved with the same per-store rule as the other two properties, through SaveSettingAsync.
      await SaveSettingAsync(settings, setting => setting.FreeShippingMessageWidgetZones, storeId);

      // Clearing the cache after all saves lets later reads see the new values.
      await _settingService.ClearCacheAsync();

      _notificationService.SuccessNotification(await _localizationService.GetResourceAsync("Admin.Plugins.Saved"));

      // Like the search form, this returns the posted model to the advanced settings view.
      return View("~/Plugins/Zalveren.Utilities/Views/AdvancedSettings/Configure.cshtml", model);
    }

    /// <summary>
    /// Grid data endpoint: the search form posts here and gets back a JSON page of product rows
    /// built by PrepareProductListModelAsync.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Catalog.PRODUCTS_VIEW)]
    public virtual async Task<IActionResult> ProductList(CustomProductSearchModel searchModel)
    {
      //prepare model
      ProductListModel model = await PrepareProductListModelAsync(searchModel);

      return Json(model);
    }

    /// <summary>
    /// The admin product model factory fills the plugin's own search model so the plugin's search
    /// view can render the filter inputs.
    /// </summary>
    [CheckPermission(StandardPermission.Catalog.PRODUCTS_VIEW)]
    public virtual async Task<IActionResult> ProductSearch()
    {
      //prepare model
      var model = await _productModelFactory.PrepareProductSearchModelAsync(new CustomProductSearchModel());

      return View("~/Plugins/Zalveren.Utilities/Views/ProductSearch/ProductSearch.cshtml", model);
    }

    /// <summary>
    /// Reads the current settings into the form model; the store id from the tuple is not needed
    /// for display and is discarded.
    /// </summary>
    [CheckPermission(StandardPermission.Catalog.PRODUCTS_VIEW)]
    public virtual async Task<IActionResult> AdvancedSearch()
    {
      //load settings for a chosen store scope
      var (settings, _) = await LoadSettingsAsync();
      var model = new AdvancedSearchModel()
      {
        Enabled = settings.Enabled,
        SearchProductDescriptions = settings.SearchProductDescriptions,
        SearchProductTags = settings.SearchProductTags
      };

      return View("~/Plugins/Zalveren.Utilities/Views/AdvancedSearch/Configure.cshtml", model);
    }


    /// <summary>
    /// Writes the plugin's locale strings each time the page opens; AddOrUpdate means repeat visits
    /// overwrite the same keys instead of adding duplicates.
    /// </summary>
    [CheckPermission(StandardPermission.Configuration.MANAGE_PLUGINS)]
    public virtual async Task<IActionResult> AdvancedSettings()
    {
      // Add Localization Resources
      await _localizationService.AddOrUpdateLocaleResourceAsync(new Dictionary<string, string>
        {
          ["Plugins.Zalveren.Utilities.AdvancedSettings.Enabled"] = "Enable Advanced Settings",
          ["Plugins.Zalveren.Utilities.AdvancedSettings.Enabled.Hint"] = "Enable Advanced Settings",
          ["Plugins.Zalveren.Utilities.AdvancedSettings.DisplayProductCountsInMainMenu"] = "Display Product Counts in Main Menu.",
          ["Plugins.Zalveren.Utilities.AdvancedSettings.DisplayProductCountsInMainMenu.Hint"] = "Display Product Counts in Main Menu.",
          ["Plugins.Zalveren.Utilities.AdvancedSettings.FreeShippingMessageWidgetZones"] = "Displays a message indicating X amount more qualifies for free shipping. A semi-colon demlimted list of widget zones where the free shipping message should display",
          ["Plugins.Zalveren.Utilities.AdvancedSettings.FreeShippingMessageWidgetZones.Hint"] = "Possible widget zones are: order_summary_content_before, order_summary_totals, order_summary_cart_footer, order_summary_content_deals, order_summary_content_after"
        });

      //load settings for a chosen store scope
      var (settings, _) = await LoadSettingsAsync();
      // The view model mirrors the three advanced-settings properties, so the view shows what
      // ConfigureAdvancedSettings last saved.
      var model = new AdvancedSettingsModel()
      {
        Enabled = settings.AdvancedSettingsEnabled,
        DisplayProductCountsInMainMenu = settings.DisplayProductCountsInMainMenu,
        FreeShippingMessageWidgetZones = settings.FreeShippingMessageWidgetZones
      };

      return View("~/Plugins/Zalveren.Utilities/Views/AdvancedSettings/Configure.cshtml", model);
    }

    #endregion

    #region Productive Methods

    /// <summary>
    /// Prepare paged product list model
    /// </summary>
    /// <param name="searchModel">Product search model</param>
    /// <returns>Product list model</returns>
    private async Task<ProductListModel> PrepareProductListModelAsync(CustomProductSearchModel searchModel)
    {
      // A null model stops here, before any of its filter fields are read.
      ArgumentNullException.ThrowIfNull(searchModel);

      //0 - all (according to "ShowHidden" parameter)
      //1 - published only
      //2 - unpublished only
      var overridePublished = searchModel.SearchPublishedId == 0 ? null : (bool?)(searchModel.SearchPublishedId == 1);

      // A vendor user is always limited to their own products, whatever vendor id the form sent.
      if (await _workContext.GetCurrentVendorAsync() is Vendor currentVendor)
      {
        searchModel.SearchVendorId = currentVendor.Id;
      }

      // The selected category is always added, even when it is 0; SearchProductsAsync drops ids of
      // 0 or less, so 0 means no category filter.
      var categoryIds = new List<int> { searchModel.SearchCategoryId };
      //include subcategories
      if (searchModel.SearchIncludeSubCategories && searchModel.SearchCategoryId > 0)
      {
        // Hidden child categories are included as well, matching the admin search, which shows
        // unpublished items.
        var childCategoryIds = await _categoryService.GetChildCategoryIdsAsync(parentCategoryId: searchModel.SearchCategoryId, showHidden: true);
        categoryIds.AddRange(childCategoryIds);
      }

      // SearchImages picks at most one picture filter: "BrokenImages" sets brokenImages,
      // "MissingImages" sets noImages, and any other value leaves both off.
      var brokenImages = false;
      var noImages = false;
      switch (searchModel.SearchImages)
      {
        case "BrokenImages":
          brokenImages = true;
          break;
        case "MissingImages":
          noImages = true;
          break;
      }

      //get products
      var products = await SearchProductsAsync(
        pageIndex: searchModel.Page - 1,
        pageSize: searchModel.PageSize,
        categoryIds: categoryIds,
        manufacturerIds: new List<int> { searchModel.SearchManufacturerId },
        storeId: searchModel.SearchStoreId,
        vendorId: searchModel.SearchVendorId,
        warehouseId: searchModel.SearchWarehouseId,
        productType: searchModel.SearchProductTypeId > 0 ? (ProductType?)searchModel.SearchProductTypeId : null,
        visibleIndividuallyOnly: false,
        excludeFeaturedProducts: false,
        priceMin: null,
        priceMax: null,
        productTagId: 0,
        keywords: searchModel.SearchProductName,
        searchDescriptions: false,
        searchManufacturerPartNumber: true,
        searchSku: true,
        searchProductTags: false,
        languageId: 0,
        showHidden: true,
        overridePublished: overridePublished,
        brokenImages: brokenImages,
        noImages: noImages,
        sku: searchModel.SearchSKU
      );

      // The primary currency is looked up once, outside the per-product mapping, and each row
      // reuses its code.
      var primaryStoreCurrency = await _currencyService.GetCurrencyByIdAsync(_currencySettings.PrimaryStoreCurrencyId);

      //prepare list model
      var model = await new ProductListModel().PrepareToGridAsync(searchModel, products, () =>
      {
        // Rows are produced lazily as an async sequence, which PrepareToGridAsync consumes, so the
        // per-product lookups run only for the current page of products.
        return products.SelectAwait(async product =>
        {
          //fill in model values from the entity
          var productModel = product.ToModel<ProductModel>();

          //little performance optimization: ensure that "FullDescription" is not returned
          productModel.FullDescription = string.Empty;

          //fill in additional values (not existing in the entity)
          productModel.FormattedPrice = product.ProductType == ProductType.GroupedProduct ? null : await _priceFormatter.FormatPriceAsync(product.Price);
          // Every row carries the primary store currency code, whatever currency the product was
          // priced in.
          productModel.PrimaryStoreCurrencyCode = primaryStoreCurrency.CurrencyCode;
          // Language 0 is passed together with the flag to return a default value, so the row gets
          // the standard search-engine name.
          productModel.SeName = await _urlRecordService.GetSeNameAsync(product, 0, true, false);

          // Only one picture is requested, and the first one becomes the 75-pixel thumbnail; a
          // product with no pictures passes null to the URL call.
          var defaultProductPicture = (await _pictureService.GetPicturesByProductIdAsync(product.Id, 1)).FirstOrDefault();
          (productModel.PictureThumbnailUrl, _) = await _pictureService.GetPictureUrlAsync(defaultProductPicture, 75, true);

          productModel.ProductTypeName = await _localizationService.GetLocalizedEnumAsync(product.ProductType);

          // Stock is shown only for simple products with stock tracking; every other row leaves
          // StockQuantityStr unset.
          if (product.ProductType == ProductType.SimpleProduct && product.ManageInventoryMethod == ManageInventoryMethod.ManageStock)
            productModel.StockQuantityStr = (await _productService.GetTotalStockQuantityAsync(product)).ToString();

          return productModel;
        });
      });

      return model;
    }

    /// <summary>
    /// Finds products whose linked pictures have a binary that is null, has length 0, or compares
    /// equal to a one-byte zero array. The picture id query is composed into the product-picture
    /// join, so both run as one query and ToList runs it immediately.
    /// </summary>
    private List<int> GetProductIdsWithEmptyPictures()
    {
      // The one-byte array is the third comparison value in the filter below.
      var zeroBytes = new byte[] { 0x00 };
      var emptyPictureIds = _pictureRepository.Table
        .Join(_pictureBinaryRepository.Table, p => p.Id, pb => pb.PictureId, (p, pb) => new { p, pb })
        .Where(pictureWithBinary =>
          (pictureWithBinary.pb.BinaryData == null) ||
          (pictureWithBinary.pb.BinaryData.Length == 0) ||
          pictureWithBinary.pb.BinaryData == zeroBytes)
        .Select(pictureWithBinary => pictureWithBinary.p.Id);

      // A product appears once even when several of its pictures match, because of Distinct.
      return _productPictureRepository.Table
        .Join(emptyPictureIds, pp => pp.PictureId, picId => picId, (pp, picId) => pp.ProductId)
        .Distinct().ToList();
    }

    /// <summary>
    /// Returns ids of products that have no product-picture row at all, including deleted products;
    /// the caller's query already leaves out deleted products.
    /// </summary>
    private List<int> GetProductIdsWithNoPictures()
    {
      return _productRepository.Table
        .Where(p => !_productPictureRepository.Table.Any(pp => pp.ProductId == p.Id))
        .Select(p => p.Id)
        .Distinct().ToList();
    }

    /// <summary>
    /// Search products
    /// </summary>
    /// <returns>Products</returns>
    private async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex, int pageSize, IList<int> categoryIds, IList<int> manufacturerIds,
      int storeId, int vendorId, int warehouseId, ProductType? productType, bool visibleIndividuallyOnly, bool excludeFeaturedProducts,
      decimal? priceMin, decimal? priceMax, int productTagId, string keywords, bool searchDescriptions, bool searchManufacturerPartNumber,
      bool searchSku, bool searchProductTags, int languageId, bool showHidden, bool? overridePublished, bool brokenImages, bool noImages, string sku)
    {
      // Null lists become empty and ids of 0 or less are dropped. For example, [0] becomes [] and
      // adds no category filter, while [5, 8, 0] becomes [5, 8].
      var categoryIdList = categoryIds?.Where(id => id > 0).ToList() ?? new List<int>();
      var manufacturerIdList = manufacturerIds?.Where(id => id > 0).ToList() ?? new List<int>();

      // Deleted products are always left out, whatever the other arguments say.
      var productsQuery = _productRepository.Table.Where(p => !p.Deleted);

      // With showHidden false, only published products are returned and overridePublished is
      // ignored. With showHidden true, overridePublished true or false narrows the results, and
      // null leaves them unfiltered.
      if (!showHidden)
        productsQuery = productsQuery.Where(p => p.Published);
      else if (overridePublished.HasValue)
        productsQuery = productsQuery.Where(p => p.Published == overridePublished.Value);

      // Store mapping is added through the store mapping service, which returns a new query to
      // keep composing.
      if (storeId > 0)
        productsQuery = await _storeMappingService.ApplyStoreMapping(productsQuery, storeId);

      if (vendorId > 0)
        productsQuery = productsQuery.Where(p => p.VendorId == vendorId);

      // Products stocked in several warehouses match through an inventory row for that warehouse;
      // any other product matches on its own WarehouseId.
      if (warehouseId > 0)
        productsQuery = productsQuery.Where(p => p.UseMultipleWarehouses
          ? _productWarehouseInventoryRepository.Table.Any(pwi => pwi.ProductId == p.Id && pwi.WarehouseId == warehouseId)
          : p.WarehouseId == warehouseId);

      // The enum is compared as its int value against ProductTypeId.
      if (productType.HasValue)
        productsQuery = productsQuery.Where(p => p.ProductTypeId == (int)productType.Value);

      if (visibleIndividuallyOnly)
        productsQuery = productsQuery.Where(p => p.VisibleIndividually);

      // Both price bounds are inclusive; a product priced exactly at priceMin or priceMax is kept.
      if (priceMin.HasValue)
        productsQuery = productsQuery.Where(p => p.Price >= priceMin.Value);

      if (priceMax.HasValue)
        productsQuery = productsQuery.Where(p => p.Price <= priceMax.Value);

      // Keywords are trimmed before use, and a blank or whitespace-only value adds no keyword
      // filter at all.
      if (!string.IsNullOrWhiteSpace(keywords))
      {
        keywords = keywords.Trim();
        // Only the name is a substring match; part number, SKU, attribute-combination SKU and tag
        // name must equal the keywords exactly. Each of these checks runs only when its flag is
        // set.
        productsQuery = productsQuery.Where(p => p.Name.Contains(keywords)
          || (searchDescriptions && ((p.ShortDescription != null && p.ShortDescription.Contains(keywords))
            || (p.FullDescription != null && p.FullDescription.Contains(keywords))))
          || (searchManufacturerPartNumber && p.ManufacturerPartNumber == keywords)
          || (searchSku && (p.Sku == keywords
            || _productAttributeCombinationRepository.Table.Any(pac => pac.ProductId == p.Id && pac.Sku == keywords)))
          || (searchProductTags && _productTagMappingRepository.Table.Any(ptm => ptm.ProductId == p.Id
            && _productTagRepository.Table.Any(pt => pt.Id == ptm.ProductTagId && pt.Name == keywords))));
      }

      // A product matches if any of its category links is in the list; with
      // excludeFeaturedProducts set, that link must also not be featured.
      if (categoryIdList.Any())
        productsQuery = productsQuery.Where(p => _productCategoryRepository.Table.Any(pc => pc.ProductId == p.Id
          && categoryIdList.Contains(pc.CategoryId) && (!excludeFeaturedProducts || !pc.IsFeaturedProduct)));

      // Manufacturers follow the same any-link rule as categories, including the featured-product
      // exclusion.
      if (manufacturerIdList.Any())
        productsQuery = productsQuery.Where(p => _productManufacturerRepository.Table.Any(pm => pm.ProductId == p.Id
          && manufacturerIdList.Contains(pm.ManufacturerId) && (!excludeFeaturedProducts || !pm.IsFeaturedProduct)));

      // Keeps products that have a mapping to the given tag id; 0 or less means no tag filter.
      if (productTagId > 0)
        productsQuery = productsQuery.Where(p => _productTagMappingRepository.Table.Any(ptm => ptm.ProductId == p.Id && ptm.ProductTagId == productTagId));

      // The empty-picture product ids are loaded into memory first, and the query then keeps only
      // products whose id is in that list.
      if (brokenImages)
      {
        var productIdsWithEmptyPictures = GetProductIdsWithEmptyPictures();
        productsQuery = productsQuery.Where(p => productIdsWithEmptyPictures.Contains(p.Id));
      }

      // Same approach for products without any picture; if both picture flags were set, a product
      // would have to appear in both lists.
      if (noImages)
      {
        var productIdsWithNoPictures = GetProductIdsWithNoPictures();
        productsQuery = productsQuery.Where(p => productIdsWithNoPictures.Contains(p.Id));
      }

      // Unlike the exact SKU match in the keyword filter, this is a substring match, and it skips
      // products with no SKU.
      if (!string.IsNullOrEmpty(sku))
        productsQuery = productsQuery.Where(p => p.Sku != null && p.Sku.Contains(sku));

      // Ordering by name before paging keeps each page's contents consistent between requests.
      productsQuery = productsQuery.OrderBy(p => p.Name);

      // The total is counted on the full filtered query, apart from the page fetch, so the grid
      // can show the full result count.
      var totalCount = productsQuery.Count();
      // pageIndex is zero-based. For example, page 3 of the grid with a page size of 15 gives
      // pageIndex 2, which skips 30 products and takes the next 15.
      var products = productsQuery.Skip(pageIndex * pageSize).Take(pageSize).ToList();

      // The paged list wraps the fetched rows together with the separately computed total.
      return new PagedList<Product>(products, pageIndex, pageSize, totalCount);
    }

    #endregion

    #region Utilities

    /// <summary>
    /// Returns the settings object and a store id; callers pass that id to SaveSettingAsync, or
    /// discard it when only displaying values.
    /// </summary>
    private async Task<(ZalverenUtilitiesSettings, int)> LoadSettingsAsync()
    {
      //load settings for a chosen store scope
      return await new Settings(_storeContext, _settingService).LoadSettingsAsync();
    }

    /// <summary>
    /// Saves one settings property for a store, and for a specific store also stores it as an
    /// override at store 0 unless the caller decides otherwise.
    /// </summary>
    private async Task SaveSettingAsync<TPropType>(ZalverenUtilitiesSettings settings,
                                      Expression<Func<ZalverenUtilitiesSettings, TPropType>> keySelector,
                                      int storeId, bool? overrideForStore = null)
    {
      // When no override flag is given, the value is saved as an override for storeId, without
      // clearing the cache; callers clear it once after all their saves.
      await _settingService.SaveSettingOverridablePerStoreAsync(settings, keySelector, overrideForStore ?? true, storeId, false);

      // For example, storeId 0 or any explicit override flag ends after one save, while storeId 3
      // with no flag also goes on to the save below.
      if (storeId <= 0 || overrideForStore.HasValue)
        return;

      //now override it for all store and save it
      await _settingService.SaveSettingOverridablePerStoreAsync(settings, keySelector, true, 0, false);
    }

    /// <summary>
    /// Deletes every picture whose binary matches the same empty-data test as
    /// GetProductIdsWithEmptyPictures, then records one activity entry per deleted picture.
    /// </summary>
    [HttpPost]
    [CheckPermission(StandardPermission.Catalog.PRODUCTS_CREATE_EDIT_DELETE)]
    public async Task<IActionResult> DeleteBroken()
    {
      // Used as the one-byte comparison value in the same way as in
      // GetProductIdsWithEmptyPictures.
      var zeroBytes = new byte[] { 0x00 };
      // ToList loads the matching pictures into memory, so the deletions below do not alter the
      // list being looped over.
      var pictures = (from p in _pictureRepository.Table
                      join pb in _pictureBinaryRepository.Table on p.Id equals pb.PictureId
                      where pb.BinaryData == null || pb.BinaryData.Length == 0 || pb.BinaryData == zeroBytes
                      select p).ToList();

      // Each picture is removed through the picture service, not the repository.
      foreach (var picture in pictures)
        await _pictureService.DeletePictureAsync(picture);

      // Logging runs only after all deletions have finished; the ids come from the entities
      // already in memory, which are still there after deletion.
      foreach (var picture in pictures)
      {
        // activity log
        await _customerActivityService.InsertActivityAsync("DeletePicture", $"picture id: {picture.Id}");
      }

      // Sends Result true once the loops finish; an exception in either loop ends the request
      // before this line.
      return Json(new { Result = true });

    }
    #endregion
  }
}
