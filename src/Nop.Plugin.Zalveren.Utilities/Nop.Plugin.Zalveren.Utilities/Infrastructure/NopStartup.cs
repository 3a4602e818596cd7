using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Nop.Core.Infrastructure;
using Nop.Web.Controllers;
using Nop.Web.Factories;
using Nop.Plugin.Zalveren.Utilities.Controllers;
using Nop.Plugin.Zalveren.Utilities.Factories;

namespace Nop.Plugin.Zalveren.Utilities.Infrastructure
{
    /// <summary>
    /// Represents object for the configuring services on application startup
    /// </summary>
    public class NopStartup : INopStartup
    {
        /// <summary>
        /// Add and configure any of the middleware
        /// </summary>
        /// <param name="services">Collection of service descriptors</param>
        /// <param name="configuration">Configuration of the application</param>
        public void ConfigureServices(IServiceCollection services, IConfiguration configuration)
        {
            //add factory for custom Advanced Search Options
            services.AddScoped<ICatalogModelFactory, CustomSearch>();
            services.AddScoped<CatalogController, AdvancedSearchController>();
            //add custom menu factory
            services.AddScoped<IMenuModelFactory, CustomMenu>();
        }
        /// <summary>
        /// Configure the using of added middleware
        /// </summary>
        /// <param name="application">Builder for configuring an application's request pipeline</param>
        public void Configure(IApplicationBuilder application)
        {
        }

        /// <summary>
        /// Gets order of this startup configuration implementation
        /// </summary>
        public int Order => 10000;
    }
}
