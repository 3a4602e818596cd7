// Stand-in for nopCommerce 4.90 (not nopCommerce): Nop.Core and Nop.Data, only what the plug-in calls.

namespace Nop.Core
{
public abstract class BaseEntity { public int Id { get; set; } }
public interface IPagedList<T> : IList<T> { int PageIndex { get; } int PageSize { get; } int TotalCount { get; } }
public class PagedList<T>(IList<T> source, int pageIndex, int pageSize, int? totalCount = null) : List<T>(source), IPagedList<T>
{
  /// <summary>
  /// The source is kept whole and TotalCount falls back to its count; nopCommerce's PagedList,
  /// given no total, cuts the page out of the source itself with Skip and Take.
  /// </summary>
  public int PageIndex => pageIndex; public int PageSize => pageSize; public int TotalCount => totalCount ?? source.Count;
}
public interface IStoreContext { Task<Store> GetCurrentStoreAsync(); Task<int> GetActiveStoreScopeConfigurationAsync(); }
public interface IWorkContext { Task<Vendor> GetCurrentVendorAsync(); }
public class StoreContext : IStoreContext, IWorkContext
{
  /// <summary>
  /// Always a new store with Id 1, whatever the request; nopCommerce picks the store whose host
  /// matches the request.
  /// </summary>
  public async Task<Store> GetCurrentStoreAsync() => new() { Id = 1, Name = "Demo store" };
  public async Task<int> GetActiveStoreScopeConfigurationAsync() => 0;
  /// <summary>
  /// Always null, so no visitor counts as a vendor; nopCommerce returns the current customer's
  /// vendor when there is one.
  /// </summary>
  public async Task<Vendor> GetCurrentVendorAsync() => null;
}
}

namespace Nop.Core.Caching
{
public class CacheKey(string key) { public string Key { get; } = key; }
public interface IStaticCacheManager
{
  Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire);
  Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters);
}
public class MemoryCacheManager : IStaticCacheManager
{
  readonly ConcurrentDictionary<string, object> _items = new();
  /// <summary>
  /// Entries never expire here, unlike nopCommerce's cache, which keeps items only for a set cache
  /// time.
  /// </summary>
  public async Task<T> GetAsync<T>(CacheKey key, Func<Task<T>> acquire) =>
    _items.TryGetValue(key.Key, out var v) ? (T)v : (T)(_items[key.Key] = await acquire());
  public async Task RemoveByPrefixAsync(string prefix, params object[] prefixParameters)
  {
    prefix = string.Format(prefix, prefixParameters);
    foreach (var k in _items.Keys.Where(k => k.StartsWith(prefix))) _items.TryRemove(k, out _);
  }
}
}

namespace Nop.Core.Configuration { public interface ISettings { } }

namespace Nop.Core.Events
{
public interface IEventPublisher { Task PublishAsync<TEvent>(TEvent @event); }
public class EventPublisher(IServiceProvider services) : IEventPublisher
{
  public async Task PublishAsync<TEvent>(TEvent @event)
  {
    foreach (var c in services.GetServices<Nop.Services.Events.IConsumer<TEvent>>()) await c.HandleEventAsync(@event);
  }
}
}

namespace Nop.Core.Infrastructure
{
public interface INopStartup
{
  void ConfigureServices(IServiceCollection services, IConfiguration configuration);
  void Configure(IApplicationBuilder application);
  int Order { get; }
}
}

namespace Nop.Core.Domain.Catalog
{
public enum ProductType { SimpleProduct = 5, GroupedProduct = 10 }
public enum ManageInventoryMethod { DontManageStock, ManageStock }
public class Product : BaseEntity
{
  public string Name { get; set; } public string ShortDescription { get; set; } public string FullDescription { get; set; }
  public string Sku { get; set; } public string ManufacturerPartNumber { get; set; } public decimal Price { get; set; }
  public bool Published { get; set; } public bool Deleted { get; set; } public bool VisibleIndividually { get; set; } = true;
  public int VendorId { get; set; } public int WarehouseId { get; set; } public bool UseMultipleWarehouses { get; set; }
  public int StockQuantity { get; set; } public int ProductTypeId { get; set; } = 5;
  public ProductType ProductType { get => (ProductType)ProductTypeId; set => ProductTypeId = (int)value; }
  public int ManageInventoryMethodId { get; set; }
  public ManageInventoryMethod ManageInventoryMethod { get => (ManageInventoryMethod)ManageInventoryMethodId; set => ManageInventoryMethodId = (int)value; }
}
public class Category : BaseEntity
{
  public string Name { get; set; } public int ParentCategoryId { get; set; } public bool Published { get; set; } public bool Deleted { get; set; }
}
public class ProductCategory : BaseEntity { public int ProductId { get; set; } public int CategoryId { get; set; } public bool IsFeaturedProduct { get; set; } }
public class ProductManufacturer : BaseEntity { public int ProductId { get; set; } public int ManufacturerId { get; set; } public bool IsFeaturedProduct { get; set; } }
public class Manufacturer : BaseEntity { public string Name { get; set; } }
public class ProductTag : BaseEntity { public string Name { get; set; } }
public class ProductProductTagMapping : BaseEntity { public int ProductId { get; set; } public int ProductTagId { get; set; } }
public class ProductPicture : BaseEntity { public int ProductId { get; set; } public int PictureId { get; set; } public int DisplayOrder { get; set; } }
public class ProductWarehouseInventory : BaseEntity { public int ProductId { get; set; } public int WarehouseId { get; set; } }
public class ProductAttributeCombination : BaseEntity { public int ProductId { get; set; } public string Sku { get; set; } }
public class ProductSpecificationAttribute : BaseEntity { }
public class CatalogSettings : Configuration.ISettings
{
  public int ProductSearchTermMinimumLength { get; set; } public int ProductSearchAutoCompleteNumberOfProducts { get; set; }
}
}

namespace Nop.Core.Domain.Media
{
public class Picture : BaseEntity { public string SeoFilename { get; set; } public string MimeType { get; set; } }
public class PictureBinary : BaseEntity { public int PictureId { get; set; } public byte[] BinaryData { get; set; } }
}

namespace Nop.Core.Domain.Vendors { public class Vendor : BaseEntity { } }
namespace Nop.Core.Domain.Localization { public class LocalizedProperty : BaseEntity { } }
namespace Nop.Core.Domain.Stores { public class Store : BaseEntity { public string Name { get; set; } } }
namespace Nop.Core.Domain.Logging { public class ActivityLog : BaseEntity { public string SystemKeyword { get; set; } public string Comment { get; set; } } }
namespace Nop.Core.Domain.Menus
{
public enum MenuType { Main, Footer }
public enum MenuItemType { StandardPage, Category }
}

namespace Nop.Core.Domain.Directory
{
public class Currency : BaseEntity { public string CurrencyCode { get; set; } }
public class CurrencySettings : Configuration.ISettings { public int PrimaryStoreCurrencyId { get; set; } }
}

namespace Nop.Core.Domain.Shipping
{
public class ShippingSettings : Configuration.ISettings
{
  public bool FreeShippingOverXEnabled { get; set; } public decimal FreeShippingOverXValue { get; set; }
}
}

namespace Nop.Data
{
public interface IRepository<TEntity> where TEntity : Core.BaseEntity
{
  IQueryable<TEntity> Table { get; }
  void Insert(TEntity entity);
  void Delete(TEntity entity);
}
/// the shop's tables, in memory
public class NopData
{
  public ConcurrentDictionary<Type, IList> Tables { get; } = new();
  public List<T> Get<T>() => (List<T>)Tables.GetOrAdd(typeof(T), _ => new List<T>());
}
public class Repository<TEntity>(NopData data) : IRepository<TEntity> where TEntity : Core.BaseEntity
{
  List<TEntity> Rows => data.Get<TEntity>();
  public IQueryable<TEntity> Table => new DbQuery<TEntity>(Rows.ToList().AsQueryable());
  /// <summary>
  /// Insert and Delete change the list at once and publish no entity events, unlike nopCommerce's
  /// repository, which publishes them by default.
  /// </summary>
  public void Insert(TEntity entity) => Rows.Add(entity);
  public void Delete(TEntity entity) => Rows.Remove(entity);
}
/// compares binary data by value, as a database does
public class DbQuery<T>(IQueryable<T> rows) : ExpressionVisitor, IOrderedQueryable<T>, IQueryProvider
{
  public Type ElementType => typeof(T);
  public Expression Expression => rows.Expression;
  public IQueryProvider Provider => this;
  public IEnumerator<T> GetEnumerator() => rows.GetEnumerator();
  IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  public IQueryable CreateQuery(Expression expression) => throw new NotSupportedException();
  public IQueryable<TElement> CreateQuery<TElement>(Expression expression) => new DbQuery<TElement>(rows.Provider.CreateQuery<TElement>(Visit(expression)));
  public object Execute(Expression expression) => rows.Provider.Execute(Visit(expression));
  public TResult Execute<TResult>(Expression expression) => rows.Provider.Execute<TResult>(Visit(expression));
  protected override Expression VisitBinary(BinaryExpression node) => node.NodeType == ExpressionType.Equal && node.Left.Type == typeof(byte[])
    ? Expression.Call(Expression.Constant(StructuralComparisons.StructuralEqualityComparer), "Equals", null, Visit(node.Left), Visit(node.Right)) : base.VisitBinary(node);
}
}

namespace System.Linq
{
public static class AsyncSelectExtensions
{
  public static async IAsyncEnumerable<TResult> SelectAwait<TSource, TResult>(this IEnumerable<TSource> source, Func<TSource, ValueTask<TResult>> predicate)
  {
    foreach (var item in source) yield return await predicate(item);
  }
}
}
