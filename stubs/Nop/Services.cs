// Stand-in for nopCommerce 4.90 (not nopCommerce): Nop.Services, only what the plug-in calls, over the in-memory tables.

namespace Nop.Services.Catalog
{
public interface ICategoryService
{
  Task<IList<int>> GetChildCategoryIdsAsync(int parentCategoryId, int storeId = 0, bool showHidden = false);
  Task<IList<Category>> GetAllCategoriesByParentCategoryIdAsync(int parentCategoryId, bool showHidden = false);
}
public interface IProductService
{
  Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity = true, int warehouseId = 0);
  Task<int> GetNumberOfProductsInCategoryAsync(IList<int> categoryIds = null, int storeId = 0);
  Task<IPagedList<Product>> SearchProductsAsync(int pageIndex = 0, int pageSize = int.MaxValue, IList<int> categoryIds = null, int storeId = 0,
    bool visibleIndividuallyOnly = false, string keywords = null, bool searchDescriptions = false, bool searchProductTags = false, int languageId = 0);
}
public interface IPriceFormatter { Task<string> FormatPriceAsync(decimal price); }
public interface ISearchPluginManager { }
public class CatalogService(IRepository<Category> categories, IRepository<Product> products, IRepository<ProductCategory> productCategories,
  IRepository<ProductTag> tags, IRepository<ProductProductTagMapping> tagMappings) : ICategoryService, IProductService, IPriceFormatter
{
  public async Task<IList<Category>> GetAllCategoriesByParentCategoryIdAsync(int parentCategoryId, bool showHidden) =>
    categories.Table.Where(c => c.ParentCategoryId == parentCategoryId && !c.Deleted && (showHidden || c.Published)).ToList();
  /// <summary>
  /// storeId is passed down but never filters anything here; nopCommerce limits the child
  /// categories to those mapped to the store.
  /// </summary>
  public async Task<IList<int>> GetChildCategoryIdsAsync(int parentCategoryId, int storeId, bool showHidden)
  {
    var ids = new List<int>();
    foreach (var c in await GetAllCategoriesByParentCategoryIdAsync(parentCategoryId, showHidden))
      ids.AddRange([c.Id, .. await GetChildCategoryIdsAsync(c.Id, storeId, showHidden)]);
    return ids;
  }
  /// <summary>
  /// Returns StockQuantity as it stands, whatever the inventory method, warehouses or reservations;
  /// nopCommerce sums warehouse inventories for multi-warehouse products and can subtract reserved
  /// quantities.
  /// </summary>
  public async Task<int> GetTotalStockQuantityAsync(Product product, bool useReservedQuantity, int warehouseId) => product.StockQuantity;
  public async Task<int> GetNumberOfProductsInCategoryAsync(IList<int> categoryIds, int storeId) =>
    (await SearchProductsAsync(0, int.MaxValue, categoryIds, storeId, false, null, false, false, 0)).TotalCount;
  public async Task<IPagedList<Product>> SearchProductsAsync(int pageIndex, int pageSize, IList<int> categoryIds, int storeId,
    bool visibleIndividuallyOnly, string keywords, bool searchDescriptions, bool searchProductTags, int languageId)
  {
    // storeId and languageId have no effect here; nopCommerce applies store mapping and also
    // matches localized names.
    var query = products.Table.Where(p => p.Published && !p.Deleted && (!visibleIndividuallyOnly || p.VisibleIndividually));
    if (categoryIds?.Count > 0)
      query = query.Where(p => productCategories.Table.Any(pc => pc.ProductId == p.Id && categoryIds.Contains(pc.CategoryId)));
    if (!string.IsNullOrWhiteSpace(keywords))
      query = query.Where(p => p.Name.Contains(keywords) || p.Sku == keywords
        || searchDescriptions && ((p.ShortDescription ?? "").Contains(keywords) || (p.FullDescription ?? "").Contains(keywords))
        || searchProductTags && tagMappings.Table.Any(m => m.ProductId == p.Id && tags.Table.Any(t => t.Id == m.ProductTagId && t.Name == keywords)));
    var all = query.ToList();
    return new PagedList<Product>(all.Skip(pageIndex * pageSize).Take(pageSize).ToList(), pageIndex, pageSize, all.Count);
  }
  /// <summary>
  /// Formats with the thread culture's currency format, while nopCommerce formats in the working
  /// currency.
  /// </summary>
  public async Task<string> FormatPriceAsync(decimal price) => price.ToString("C");
}
}

namespace Nop.Services.Plugins
{
public interface IPlugin { string GetConfigurationPageUrl(); Task InstallAsync(); Task UninstallAsync(); }
public abstract class BasePlugin : IPlugin
{
  public virtual string GetConfigurationPageUrl() => null;
  public virtual async Task InstallAsync() { }
  public virtual async Task UninstallAsync() { }
}
}

namespace Nop.Services.Cms
{
public interface IWidgetPlugin : Plugins.IPlugin
{
  bool HideInWidgetList { get; }
  Task<IList<string>> GetWidgetZonesAsync();
  Type GetWidgetViewComponent(string widgetZone);
}
}

namespace Nop.Services.Common { public interface IMiscPlugin : Plugins.IPlugin { } }

namespace Nop.Services.Configuration
{
public interface ISettingService
{
  Task<T> LoadSettingAsync<T>(int storeId = 0) where T : ISettings, new();
  Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue = default, int storeId = 0, bool loadSharedValueIfNotFound = false);
  string GetSettingKey<TSettings, T>(TSettings settings, Expression<Func<TSettings, T>> keySelector) where TSettings : ISettings, new();
  Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId = 0, bool clearCache = true) where T : ISettings, new();
  Task ClearCacheAsync();
}
public class SettingService(IStaticCacheManager cache) : ISettingService
{
  public ConcurrentDictionary<(string, int), string> Values { get; } = new();
  static object Convert(string value, Type type) => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value);
  public async Task<T> LoadSettingAsync<T>(int storeId) where T : ISettings, new()
  {
    var settings = new T();
    foreach (var p in typeof(T).GetProperties().Where(p => p.CanWrite))
      if (Values.TryGetValue(($"{typeof(T).Name}.{p.Name}".ToLowerInvariant(), storeId), out var v) || Values.TryGetValue(($"{typeof(T).Name}.{p.Name}".ToLowerInvariant(), 0), out v))
        p.SetValue(settings, Convert(v, p.PropertyType));
    return settings;
  }
  public async Task<T> GetSettingByKeyAsync<T>(string key, T defaultValue, int storeId, bool loadSharedValueIfNotFound)
  {
    key = key.ToLowerInvariant();
    return Values.TryGetValue((key, storeId), out var v) || loadSharedValueIfNotFound && Values.TryGetValue((key, 0), out v) ? (T)Convert(v, typeof(T)) : defaultValue;
  }
  public string GetSettingKey<TSettings, T>(TSettings settings, Expression<Func<TSettings, T>> keySelector) where TSettings : ISettings, new() =>
    $"{typeof(TSettings).Name}.{((MemberExpression)keySelector.Body).Member.Name}".ToLowerInvariant();
  public async Task SaveSettingOverridablePerStoreAsync<T, TPropType>(T settings, Expression<Func<T, TPropType>> keySelector, bool overrideForStore, int storeId, bool clearCache) where T : ISettings, new()
  {
    var key = (GetSettingKey(settings, keySelector), storeId);
    if (overrideForStore || storeId == 0)
      Values[key] = TypeDescriptor.GetConverter(typeof(TPropType)).ConvertToInvariantString(keySelector.Compile()(settings)) ?? "";
    else
      Values.TryRemove(key, out _);
    if (clearCache)
      await ClearCacheAsync();
  }
  public Task ClearCacheAsync() => cache.RemoveByPrefixAsync("Nop.setting.");
}
}

namespace Nop.Services.Directory
{
public interface ICurrencyService { Task<Currency> GetCurrencyByIdAsync(int currencyId); }
public class CurrencyService(IRepository<Currency> currencies) : ICurrencyService
{
  public async Task<Currency> GetCurrencyByIdAsync(int currencyId) => currencies.Table.FirstOrDefault(c => c.Id == currencyId);
}
}

namespace Nop.Services.Events { public interface IConsumer<T> { Task HandleEventAsync(T eventMessage); } }

namespace Nop.Services.Localization
{
public interface ILocalizationService
{
  Task<string> GetResourceAsync(string resourceKey);
  Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId = null) where TEnum : struct;
  Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId = null);
  Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId = null);
}
public interface ILanguageService { }
public class LocalizationService : ILocalizationService, ILanguageService, Security.IAclService, Catalog.ISearchPluginManager
{
  public ConcurrentDictionary<string, string> Resources { get; } = new(StringComparer.OrdinalIgnoreCase);
  public async Task<string> GetResourceAsync(string resourceKey) => Resources.TryGetValue(resourceKey, out var v) ? v : resourceKey;
  public async Task<string> GetLocalizedEnumAsync<TEnum>(TEnum enumValue, int? languageId) where TEnum : struct =>
    Regex.Replace(enumValue.ToString(), "(?<=[a-z])([A-Z])", " $1");
  public async Task AddOrUpdateLocaleResourceAsync(IDictionary<string, string> resources, int? languageId)
  {
    foreach (var (k, v) in resources) Resources[k] = v;
  }
  public async Task DeleteLocaleResourcesAsync(string resourceNamePrefix, int? languageId)
  {
    foreach (var k in Resources.Keys.Where(k => k.StartsWith(resourceNamePrefix, StringComparison.OrdinalIgnoreCase))) Resources.TryRemove(k, out _);
  }
}
}

namespace Nop.Services.Logging
{
public interface ICustomerActivityService { Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity = null); }
public class CustomerActivityService(IRepository<ActivityLog> log) : ICustomerActivityService
{
  public async Task<ActivityLog> InsertActivityAsync(string systemKeyword, string comment, BaseEntity entity)
  {
    var entry = new ActivityLog { SystemKeyword = systemKeyword, Comment = comment };
    log.Insert(entry);
    return entry;
  }
}
}

namespace Nop.Services.Media
{
public interface IPictureService
{
  Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn = 0);
  Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize = 0, bool showDefaultPicture = true);
  Task DeletePictureAsync(Picture picture);
}
public class PictureService(IRepository<Picture> pictures, IRepository<PictureBinary> binaries, IRepository<ProductPicture> productPictures) : IPictureService
{
  public async Task<IList<Picture>> GetPicturesByProductIdAsync(int productId, int recordsToReturn) =>
    productPictures.Table.Where(pp => pp.ProductId == productId).OrderBy(pp => pp.DisplayOrder)
      .Join(pictures.Table, pp => pp.PictureId, p => p.Id, (pp, p) => p).Take(recordsToReturn > 0 ? recordsToReturn : int.MaxValue).ToList();
  public async Task<(string Url, Picture Picture)> GetPictureUrlAsync(Picture picture, int targetSize, bool showDefaultPicture) =>
    (picture == null ? (showDefaultPicture ? "/images/default-image.png" : "")
      : $"/images/thumbs/{picture.Id:0000000}_{picture.SeoFilename}_{targetSize}.{picture.MimeType?.Split('/').Last()}", picture);
  public async Task DeletePictureAsync(Picture picture)
  {
    foreach (var pp in productPictures.Table.Where(pp => pp.PictureId == picture.Id)) productPictures.Delete(pp);
    foreach (var b in binaries.Table.Where(b => b.PictureId == picture.Id)) binaries.Delete(b);
    pictures.Delete(picture);
  }
}
}

namespace Nop.Services.Messages
{
public interface INotificationService { void SuccessNotification(string message, bool encode = true, int timeout = 0); }
/// the admin layout shows HttpContext.Items["nop.notifications"]
public class NotificationService(IHttpContextAccessor http) : INotificationService
{
  /// <summary>
  /// The message is kept unencoded in this request's Items, with encode and timeout ignored;
  /// nopCommerce keeps notifications in TempData, so they survive a redirect.
  /// </summary>
  public void SuccessNotification(string message, bool encode, int timeout) =>
    ((List<string>)(http.HttpContext.Items["nop.notifications"] ??= new List<string>())).Add(message);
}
}

namespace Nop.Services.Security
{
public interface IPermissionService { Task<bool> AuthorizeAsync(string permissionRecordSystemName); }
public interface IAclService { }
/// the visitor is the administrator: all is granted but what is named in Denied
public class PermissionService : IPermissionService
{
  public HashSet<string> Denied { get; } = [];
  /// <summary>
  /// Grants everything not listed in Denied, whoever the visitor is; nopCommerce checks the current
  /// customer's roles.
  /// </summary>
  public async Task<bool> AuthorizeAsync(string permissionRecordSystemName) => !Denied.Contains(permissionRecordSystemName);
}
public static class StandardPermission
{
  public static class Configuration { public const string MANAGE_PLUGINS = "Configuration.ManagePlugins"; }
  public static class Catalog
  {
    public const string PRODUCTS_VIEW = "Catalog.ProductsView";
    public const string PRODUCTS_CREATE_EDIT_DELETE = "Catalog.ProductsCreateEditDelete";
  }
}
}

namespace Nop.Services.Seo
{
public interface IUrlRecordService
{
  Task<string> GetSeNameAsync<T>(T entity, int? languageId = null, bool returnDefaultValue = true, bool ensureTwoPublishedLanguages = true) where T : BaseEntity;
}
/// from the entity's Name
public class UrlRecordService : IUrlRecordService
{
  /// <summary>
  /// Derived from Name each time, for example "Blue Shoes!" gives "blue-shoes"; nopCommerce reads
  /// the slug stored in its URL records.
  /// </summary>
  public async Task<string> GetSeNameAsync<T>(T entity, int? languageId, bool returnDefaultValue, bool ensureTwoPublishedLanguages) where T : BaseEntity =>
    Regex.Replace(((string)((dynamic)entity).Name).ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
}
}

namespace Nop.Services.Stores
{
public interface IStoreMappingService { Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity; }
/// one store
public class StoreMappingService : IStoreMappingService
{
  /// <summary>
  /// Returns the query unfiltered; nopCommerce removes entities limited to other stores.
  /// </summary>
  public async Task<IQueryable<TEntity>> ApplyStoreMapping<TEntity>(IQueryable<TEntity> query, int storeId) where TEntity : BaseEntity => query;
}
}
