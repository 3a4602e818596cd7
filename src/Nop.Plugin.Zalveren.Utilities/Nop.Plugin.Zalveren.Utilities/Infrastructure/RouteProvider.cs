using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Routing;
using Nop.Web.Framework;
using Nop.Web.Framework.Mvc.Routing;
using Nop.Web.Infrastructure;

namespace Nop.Plugin.Zalveren.Utilities.Infrastructure
{
    /// <summary>
    /// Represents plugin route provider
    /// </summary>
    public partial class RouteProvider : BaseRouteProvider, IRouteProvider
    {
        #region Methods

        /// <summary>
        /// Register routes
        /// </summary>
        /// <param name="endpointRouteBuilder">Route builder</param>
        public void RegisterRoutes(IEndpointRouteBuilder endpointRouteBuilder)
        {
            //configuration page
            endpointRouteBuilder.MapControllerRoute(UtilitiesDefaults.Route.Configuration, "Admin/ZalverenUtilities/Configure",
                new { controller = "ZalverenUtilities", action = "Configure", area = AreaNames.ADMIN });
        }

        /// <summary>
        /// Gets a priority on route registering
        /// </summary>
        public int Priority => 0;

        #endregion
    }
}
