// Stand-in for nopCommerce 4.90 (not nopCommerce): the host's part, which starts a plug-in as nopCommerce does.

namespace Nop.Web
{
public static class NopHost
{
  /// as nopCommerce's EngineContext
  public static IServiceProvider Services { get; private set; }

  /// whether the plug-in is installed (it is at start)
  public static bool Installed { get; set; }

  /// "--data FILE" names the data file (default: store.json beside the program)
  public static WebApplication Create(string[] args, Assembly plugin)
  {
    var builder = WebApplication.CreateBuilder(args);
    var services = builder.Services;
    services.AddControllersWithViews().AddApplicationPart(typeof(NopHost).Assembly).AddApplicationPart(plugin).AddControllersAsServices()
      .AddRazorRuntimeCompilation(o => o.FileProviders.Add(new PhysicalFileProvider(AppContext.BaseDirectory)));
    services.AddHttpContextAccessor();
    services.AddSingleton<NopData>().AddSingleton(typeof(IRepository<>), typeof(Repository<>));
    foreach (var t in typeof(NopHost).Assembly.GetTypes().Where(t => !t.IsAbstract && Regex.IsMatch(t.Name, "(Service|Manager|Context|Helper|Factory|Publisher)$")))
    {
      // Types in the CatalogModelFactory namespace are scoped and every other matched host type is
      // a singleton, shared across all its interfaces; nopCommerce registers most of its services
      // as scoped.
      var lifetime = t.Namespace == typeof(CatalogModelFactory).Namespace ? ServiceLifetime.Scoped : ServiceLifetime.Singleton;
      services.Add(new(t, t, lifetime));
      foreach (var i in t.GetInterfaces()) services.Add(new(i, sp => sp.GetRequiredService(t), lifetime));
    }
    services.AddScoped(Load<CatalogSettings>).AddScoped(Load<CurrencySettings>).AddScoped(Load<ShippingSettings>);

    var types = plugin.GetTypes().Where(t => t.IsClass && !t.IsAbstract).ToList();
    foreach (var t in types)
      foreach (var i in t.GetInterfaces().Where(i => i == typeof(IPlugin) || i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IConsumer<>)))
        services.AddSingleton(i, t);
    var startups = types.Where(typeof(INopStartup).IsAssignableFrom).Select(t => (INopStartup)Activator.CreateInstance(t)).OrderBy(s => s.Order).ToList();
    foreach (var startup in startups)
      startup.ConfigureServices(services, builder.Configuration);

    var app = builder.Build();
    Services = app.Services;
    app.UseRequestLocalization("en-US");
    app.UseRouting();
    foreach (var startup in startups)
      startup.Configure(app);
    foreach (var provider in types.Where(typeof(IRouteProvider).IsAssignableFrom).Select(t => (IRouteProvider)Activator.CreateInstance(t)).OrderBy(p => p.Priority))
      provider.RegisterRoutes(app);
    app.MapControllerRoute("areaRoute", "{area:exists}/{controller}/{action}");
    app.MapControllerRoute("default", "{controller}/{action}");
    app.MapControllerRoute("ProductSearch", "search", new { controller = "Catalog", action = "Search" });

    LoadData(app.Services, builder.Configuration["data"] ?? Path.Combine(AppContext.BaseDirectory, "store.json"));
    // The plug-in is installed on every start, before any request, whereas nopCommerce installs a
    // plug-in only when an administrator asks for it.
    app.Services.GetRequiredService<IPlugin>().InstallAsync().Wait();
    Installed = true;
    return app;
  }

  static T Load<T>(IServiceProvider sp) where T : ISettings, new() => sp.GetRequiredService<ISettingService>().LoadSettingAsync<T>().Result;

  /// the data file: "Settings" (key: text), "Resources" (name: text) and one list a table, named by its entity
  static void LoadData(IServiceProvider sp, string path)
  {
    using var json = JsonDocument.Parse(File.ReadAllText(path));
    var settings = sp.GetRequiredService<ISettingService>() as SettingService;
    var resources = sp.GetRequiredService<LocalizationService>().Resources;
    var tables = sp.GetRequiredService<NopData>().Tables;
    foreach (var table in json.RootElement.EnumerateObject())
    {
      if (table.Name == "Settings")
        foreach (var s in table.Value.EnumerateObject()) settings.Values[(s.Name.ToLowerInvariant(), 0)] = s.Value.ToString();
      else if (table.Name == "Resources")
        foreach (var r in table.Value.EnumerateObject()) resources[r.Name] = r.Value.ToString();
      else
      {
        var type = typeof(BaseEntity).Assembly.GetTypes().Single(t => t.Name == table.Name && t.IsSubclassOf(typeof(BaseEntity)));
        tables[type] = (System.Collections.IList)table.Value.Deserialize(typeof(List<>).MakeGenericType(type));
      }
    }
  }
}

/// the host's own pages
public class HostController(IServiceProvider services) : Controller
{
  IPlugin Plugin => services.GetRequiredService<IPlugin>();

  [HttpGet("/Admin")]
  public async Task<IActionResult> Admin()
  {
    var root = new AdminMenuItem { SystemName = "Home", ChildNodes = [new() { SystemName = "Help", Title = "Help", Url = "/Admin/Help" }] };
    await services.GetRequiredService<IEventPublisher>().PublishAsync(new AdminMenuCreatedEvent(root));
    static string list(IEnumerable<AdminMenuItem> items) => items.Any(i => i.Visible)
      ? "<ul>" + string.Concat(items.Where(i => i.Visible).Select(i => $"<li><a href=\"{i.Url}\">{i.Title}</a>{list(i.ChildNodes)}</li>")) + "</ul>" : "";
    var descriptor = JsonDocument.Parse(System.IO.File.ReadAllText(Directory.GetFiles(AppContext.BaseDirectory, "plugin.json", SearchOption.AllDirectories)[0])).RootElement;
    var action = NopHost.Installed ? "Uninstall" : "Install";
    return Content($"<h1>Administration</h1><nav>{list(root.ChildNodes)}</nav><h2>Plugins</h2><table><tr><td>{descriptor.GetProperty("FriendlyName")}</td>"
      + $"<td>{descriptor.GetProperty("Version")}</td><td>{(NopHost.Installed ? $"<a href=\"{Plugin.GetConfigurationPageUrl()}\">Configure</a>" : "")}</td>"
      + $"<td><form method=\"post\" action=\"/Admin/Plugin/{action}\"><button>{action}</button></form></td></tr></table>", "text/html", Encoding.UTF8);
  }

  [HttpPost("/Admin/Plugin/{name}")]
  public async Task<IActionResult> Plugins(string name)
  {
    await (name == "Install" ? Plugin.InstallAsync() : Plugin.UninstallAsync());
    NopHost.Installed = name == "Install";
    return Redirect("/Admin");
  }

  /// one cart item a price
  [HttpGet("/cart")]
  public async Task<IActionResult> Cart(string zone, string prices)
  {
    var cart = new ShoppingCartModel { Items = (prices ?? "").Split(',', StringSplitOptions.RemoveEmptyEntries)
      .Select(p => new ShoppingCartModel.ShoppingCartItemModel { SubTotalValue = decimal.Parse(p) }).ToList() };
    return Plugin is IWidgetPlugin widget && (await widget.GetWidgetZonesAsync()).Contains(zone, StringComparer.OrdinalIgnoreCase)
      ? ViewComponent(widget.GetWidgetViewComponent(zone), new { widgetZone = zone, additionalData = cart })
      : Content("");
  }

  [HttpGet("/menu")]
  public async Task<IActionResult> Menu() => Json(await services.GetRequiredService<IMenuModelFactory>().PrepareMenuModelsAsync(MenuType.Main));
}
}
