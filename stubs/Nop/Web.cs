// Stand-in for nopCommerce 4.90 (not nopCommerce): Nop.Web.Framework and Nop.Web, only what the plug-in calls.

namespace Nop.Web.Framework
{
public static class AreaNames { public const string ADMIN = "Admin"; }
}

namespace Nop.Web.Framework.Controllers
{
public abstract class BaseController : Controller { }
public abstract class BasePluginController : BaseController { }
}

namespace Nop.Web.Framework.Mvc.Filters
{
/// no effect: the visitor is the administrator
public class AuthorizeAdminAttribute : Attribute { }
/// no effect: no IP list
public class ValidateIpAddressAttribute : Attribute { }
public class CheckPermissionAttribute(string permissionSystemName) : Attribute, IAsyncActionFilter
{
  public async Task OnActionExecutionAsync(ActionExecutingContext context, ActionExecutionDelegate next)
  {
    if (await context.HttpContext.RequestServices.GetRequiredService<IPermissionService>().AuthorizeAsync(permissionSystemName))
      await next();
    else
      context.Result = new StatusCodeResult(403);
  }
}
}

namespace Nop.Web.Framework.Models
{
public record BaseNopModel;
public record BaseNopEntityModel : BaseNopModel { public int Id { get; set; } }
public record BaseSearchModel : BaseNopModel
{
  public int Start { get; set; } public int Length { get; set; } = 10; public int Draw { get; set; }
  public int Page => Start / Length + 1; public int PageSize => Length;
}
public record BasePagedListModel<T> : BaseNopModel
{
  public IEnumerable<T> Data { get; set; } public string Draw { get; set; } public int RecordsFiltered { get; set; }
  public int RecordsTotal { get; set; }
}
}

namespace Nop.Web.Framework.Models.Extensions
{
public static class PagedListExtensions
{
  public static async Task<TListModel> PrepareToGridAsync<TListModel, TModel, TObject>(this TListModel listModel, BaseSearchModel searchModel,
    IPagedList<TObject> objectList, Func<IAsyncEnumerable<TModel>> dataFillFunction) where TListModel : BasePagedListModel<TModel>
  {
    listModel.Data = await dataFillFunction().ToListAsync();
    listModel.Draw = searchModel.Draw.ToString();
    listModel.RecordsTotal = listModel.RecordsFiltered = objectList.TotalCount;
    return listModel;
  }
}
}

namespace Nop.Web.Framework.Mvc.ModelBinding
{
/// the resource's text, else the key
public class NopResourceDisplayNameAttribute(string resourceKey) : DisplayNameAttribute(resourceKey)
{
  public override string DisplayName => NopHost.Services?.GetService<ILocalizationService>()?.GetResourceAsync(DisplayNameValue).Result ?? DisplayNameValue;
}
}

namespace Nop.Web.Framework.Mvc.Routing
{
public interface IRouteProvider { void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder); int Priority { get; } }
public interface INopUrlHelper { string RouteUrl(string routeName, object values = null, string protocol = null, string host = null, string fragment = null); }
public class NopUrlHelper(LinkGenerator links) : INopUrlHelper
{
  /// <summary>
  /// The protocol, host and fragment arguments are ignored in this stub, so it always returns a
  /// relative path, unlike the nopCommerce helper, which can build an absolute URL from them.
  /// </summary>
  public string RouteUrl(string routeName, object values, string protocol, string host, string fragment) =>
    links.GetPathByRouteValues(routeName, values);
}
}

namespace Nop.Web.Framework.Menu
{
public class AdminMenuItem
{
  public string SystemName { get; set; } public string Title { get; set; } public string Url { get; set; } public string IconClass { get; set; }
  public bool Visible { get; set; } = true; public IList<AdminMenuItem> ChildNodes { get; set; } = [];
  public bool InsertAfter(string itemSystemName, AdminMenuItem newMenuItem)
  {
    var index = ChildNodes.ToList().FindIndex(n => n.SystemName == itemSystemName);
    if (index >= 0)
      ChildNodes.Insert(index + 1, newMenuItem);
    return index >= 0 || ChildNodes.Any(n => n.InsertAfter(itemSystemName, newMenuItem));
  }
}
}

namespace Nop.Web.Framework.Events
{
public class AdminMenuCreatedEvent(Menu.AdminMenuItem rootMenuItem)
{
  public Menu.AdminMenuItem RootMenuItem { get; } = rootMenuItem;
  public string GetMenuItemUrl(string controllerName, string actionName) => $"/Admin/{controllerName}/{actionName}";
}
}

namespace Nop.Web.Framework.Components { public abstract class NopViewComponent : ViewComponent { } }

namespace Nop.Web.Infrastructure { public abstract class BaseRouteProvider { } }

namespace Nop.Web.Models.Catalog
{
public record SearchModel
{
  public string q { get; set; } public bool advs { get; set; } public int cid { get; set; } public bool isc { get; set; }
  public bool sid { get; set; } public bool sit { get; set; } public CatalogProductsModel CatalogProductsModel { get; set; }
}
public record CatalogProductsCommand { public int PageNumber { get; set; } public int PageSize { get; set; } }
public record ProductOverviewModel(int Id, string Name, string SeName);
public record CatalogProductsModel { public string WarningMessage { get; set; } public IList<ProductOverviewModel> Products { get; set; } = []; }
}

namespace Nop.Web.Models.ShoppingCart
{
public record ShoppingCartModel
{
  public IList<ShoppingCartItemModel> Items { get; set; } = [];
  public record ShoppingCartItemModel { public decimal SubTotalValue { get; set; } }
}
}

namespace Nop.Web.Models.Menus
{
public record MenuModel { public MenuType MenuType { get; set; } public string Name { get; set; } public IList<MenuItemModel> Items { get; set; } = []; }
public record MenuItemModel
{
  public string Title { get; set; } public string Url { get; set; } public int EntityId { get; set; } public MenuItemType MenuItemType { get; set; }
  public List<MenuItemModel> ChildrenItems { get; set; } = [];
}
}

namespace Nop.Web.Factories
{
public interface ICatalogModelFactory
{
  Task<SearchModel> PrepareSearchModelAsync(SearchModel model, CatalogProductsCommand command);
  Task<CatalogProductsModel> PrepareSearchProductsModelAsync(SearchModel searchModel, CatalogProductsCommand command);
}
public class CatalogModelFactory(CatalogSettings catalogSettings, ICategoryService categoryService, IProductService productService,
  IStoreContext storeContext, IUrlRecordService urlRecordService) : ICatalogModelFactory
{
  protected readonly IStoreContext _storeContext = storeContext;
  public virtual async Task<SearchModel> PrepareSearchModelAsync(SearchModel model, CatalogProductsCommand command)
  {
    model.CatalogProductsModel = await PrepareSearchProductsModelAsync(model, command);
    return model;
  }
  public virtual async Task<CatalogProductsModel> PrepareSearchProductsModelAsync(SearchModel searchModel, CatalogProductsCommand command)
  {
    var model = new CatalogProductsModel();
    var q = searchModel.q?.Trim();
    if (string.IsNullOrEmpty(q))
      return model;
    if (q.Length < catalogSettings.ProductSearchTermMinimumLength)
    {
      // This stub builds the warning as fixed English text, unlike nopCommerce, which takes it
      // from a localized resource string.
      model.WarningMessage = $"Search term minimum length is {catalogSettings.ProductSearchTermMinimumLength} characters";
      return model;
    }
    var categoryIds = new List<int>();
    if (searchModel.advs && searchModel.cid > 0)
    {
      categoryIds.Add(searchModel.cid);
      if (searchModel.isc)
        categoryIds.AddRange(await categoryService.GetChildCategoryIdsAsync(searchModel.cid));
    }
    var store = await _storeContext.GetCurrentStoreAsync();
    var products = await productService.SearchProductsAsync(Math.Max(command.PageNumber - 1, 0), command.PageSize > 0 ? command.PageSize : int.MaxValue,
      categoryIds, store.Id, true, q, searchModel.advs && searchModel.sid, searchModel.advs && searchModel.sit);
    foreach (var p in products)
      model.Products.Add(new(p.Id, p.Name, await urlRecordService.GetSeNameAsync(p)));
    return model;
  }
}
public interface IMenuModelFactory { Task<IList<MenuModel>> PrepareMenuModelsAsync(MenuType menuType); }
public class MenuModelFactory(ICategoryService categoryService, IProductService productService, IStoreContext storeContext, IUrlRecordService urlRecordService) : IMenuModelFactory
{
  protected readonly ICategoryService _categoryService = categoryService;
  protected readonly IProductService _productService = productService;
  protected readonly IStoreContext _storeContext = storeContext;
  public virtual async Task<IList<MenuModel>> PrepareMenuModelsAsync(MenuType menuType)
  {
    async Task<List<MenuItemModel>> itemsAsync(int parentId)
    {
      var items = new List<MenuItemModel>();
      foreach (var c in await _categoryService.GetAllCategoriesByParentCategoryIdAsync(parentId))
        items.Add(new() { Title = c.Name, Url = "/" + await urlRecordService.GetSeNameAsync(c), EntityId = c.Id, MenuItemType = MenuItemType.Category, ChildrenItems = await itemsAsync(c.Id) });
      return items;
    }
    return menuType == MenuType.Main ? [new() { MenuType = menuType, Name = "Main menu", Items = await itemsAsync(0) }] : [];
  }
}
}

namespace Nop.Web.Controllers
{
public class CatalogController(CatalogSettings catalogSettings, ICatalogModelFactory catalogModelFactory, ICategoryService categoryService,
  IProductService productService, IStoreContext storeContext, IUrlRecordService urlRecordService) : Controller
{
  protected readonly CatalogSettings _catalogSettings = catalogSettings;
  protected readonly ICategoryService _categoryService = categoryService;
  protected readonly IProductService _productService = productService;
  protected readonly IStoreContext _storeContext = storeContext;
  protected readonly IUrlRecordService _urlRecordService = urlRecordService;

  /// as JSON: no store views
  public virtual async Task<IActionResult> Search(SearchModel model, CatalogProductsCommand command) =>
    Json(await catalogModelFactory.PrepareSearchModelAsync(model ?? new(), command));

  public virtual async Task<IActionResult> SearchTermAutoComplete(string term, int categoryId)
  {
    term = term?.Trim();
    if (string.IsNullOrEmpty(term) || term.Length < _catalogSettings.ProductSearchTermMinimumLength)
      return Content("");
    var number = _catalogSettings.ProductSearchAutoCompleteNumberOfProducts > 0 ? _catalogSettings.ProductSearchAutoCompleteNumberOfProducts : 10;
    var store = await _storeContext.GetCurrentStoreAsync();
    var categoryIds = new List<int>();
    if (categoryId > 0)
      categoryIds.AddRange([categoryId, .. await _categoryService.GetChildCategoryIdsAsync(categoryId, store.Id)]);
    var products = await _productService.SearchProductsAsync(0, number, categoryIds, store.Id, true, term);
    var result = new List<object>();
    foreach (var p in products)
      result.Add(new { label = p.Name, producturl = "/" + await _urlRecordService.GetSeNameAsync(p) });
    return Json(result);
  }
}
}

namespace Nop.Web.Areas.Admin.Models.Catalog
{
public record ProductSearchModel : BaseSearchModel
{
  public string SearchProductName { get; set; } public int SearchCategoryId { get; set; } public bool SearchIncludeSubCategories { get; set; }
  public int SearchManufacturerId { get; set; } public int SearchStoreId { get; set; } public int SearchVendorId { get; set; }
  public int SearchWarehouseId { get; set; } public int SearchProductTypeId { get; set; } public int SearchPublishedId { get; set; }
  public IList<SelectListItem> AvailableCategories { get; set; } = []; public IList<SelectListItem> AvailableManufacturers { get; set; } = [];
  public IList<SelectListItem> AvailableProductTypes { get; set; } = []; public IList<SelectListItem> AvailablePublishedOptions { get; set; } = [];
}
public record ProductListModel : BasePagedListModel<ProductModel>;
public record ProductModel : BaseNopEntityModel
{
  public string Name { get; set; } public string Sku { get; set; } public decimal Price { get; set; } public bool Published { get; set; }
  public string FullDescription { get; set; } public string FormattedPrice { get; set; } public string PrimaryStoreCurrencyCode { get; set; }
  public string SeName { get; set; } public string PictureThumbnailUrl { get; set; } public string ProductTypeName { get; set; }
  public string StockQuantityStr { get; set; }
}
}

namespace Nop.Web.Areas.Admin.Factories
{
public interface IProductModelFactory { Task<ProductSearchModel> PrepareProductSearchModelAsync(ProductSearchModel searchModel); }
public class ProductModelFactory(Data.IRepository<Category> categories, Data.IRepository<Manufacturer> manufacturers) : IProductModelFactory
{
  public async Task<ProductSearchModel> PrepareProductSearchModelAsync(ProductSearchModel searchModel)
  {
    SelectListItem all = new("All", "0");
    searchModel.AvailableCategories = [all, .. categories.Table.Where(c => !c.Deleted).OrderBy(c => c.Name).Select(c => new SelectListItem(c.Name, c.Id.ToString()))];
    searchModel.AvailableManufacturers = [all, .. manufacturers.Table.OrderBy(m => m.Name).Select(m => new SelectListItem(m.Name, m.Id.ToString()))];
    searchModel.AvailableProductTypes = [all, .. Enum.GetValues<ProductType>().Select(t => new SelectListItem(t.ToString(), ((int)t).ToString()))];
    searchModel.AvailablePublishedOptions = [all, new("Published only", "1"), new("Unpublished only", "2")];
    return searchModel;
  }
}
}

namespace Nop.Web.Areas.Admin.Infrastructure.Mapper.Extensions
{
public static class MappingExtensions
{
  /// copies the properties of the same name and type
  public static TModel ToModel<TModel>(this BaseEntity entity) where TModel : BaseNopEntityModel
  {
    var model = Activator.CreateInstance<TModel>();
    foreach (var p in typeof(TModel).GetProperties().Where(p => p.CanWrite))
      if (entity.GetType().GetProperty(p.Name) is { } e && p.PropertyType.IsAssignableFrom(e.PropertyType))
        p.SetValue(model, e.GetValue(entity));
    return model;
  }
}
}
