/*
 * Adds a plugin entry with three child links to the admin menu while that menu is being built, but
 * only for users who may manage plugins. HandleEventAsync receives the built root menu, checks the
 * permission first and then changes the root in place, so nothing is returned or rebuilt.
 */
using Microsoft.AspNetCore.Mvc.Rendering;
using Nop.Web.Framework.Menu;
using Nop.Core.Events;
using Nop.Services.Events;
using Nop.Services.Localization;
using Nop.Services.Security;
using Nop.Web.Framework.Events;

namespace Nop.Plugin.Zalveren.Utilities.Services
{
    public class EventConsumer : IConsumer<AdminMenuCreatedEvent>
    {
        private readonly IPermissionService _permissionService;
        public EventConsumer(IPermissionService permissionService)
        {
            _permissionService = permissionService;
        }

        /// <summary>
        /// Handle event
        /// </summary>
        /// <param name="eventMessage">Event message</param>
        /// <returns>A task that represents the asynchronous operation</returns>
        public async Task HandleEventAsync(AdminMenuCreatedEvent eventMessage)
        {
            // Without this permission the menu is left unchanged, so users who cannot manage
            // plugins never see the entry or its links.
            if (!await _permissionService.AuthorizeAsync(StandardPermission.Configuration.MANAGE_PLUGINS))
            {
                return;
            }

            // The new item goes directly after the item named Help, and each child URL is built
            // from the controller name ZalverenUtilities and an action name through the event's
            // helper.
            eventMessage.RootMenuItem.InsertAfter("Help", new AdminMenuItem
            {
                Visible = true,
                SystemName = "ZalverenUtilities",
                Title = "Zalveren Utilities",
                IconClass = "fab fa-pied-piper-square",
                ChildNodes = new List<AdminMenuItem>
                {
                    new()
                    {
                        // Once the parent is inserted, every child is shown; no separate
                        // permission check is made for each link.
                        Visible = true,
                        SystemName = "ZalverenUtilities.AdvancedSettings",
                        Title = "Advanced Settings",
                        Url = eventMessage.GetMenuItemUrl("ZalverenUtilities", "AdvancedSettings"),
                        IconClass = "fas fa-cog"
                    },
                    new()
                    {
                        Visible = true,
                        SystemName = "ZalverenUtilities.ProductSearch",
                        Title = "Custom Advanced Search",
                        Url = eventMessage.GetMenuItemUrl("ZalverenUtilities", "AdvancedSearch"),
                        IconClass = "fas fa-search-plus"
                    },
                    new()
                    {
                        Visible = true,
                        SystemName = "ZalverenUtilities.ProductSearch",
                        Title = "Custom Product Search",
                        Url = eventMessage.GetMenuItemUrl("ZalverenUtilities", "ProductSearch"),
                        IconClass = "fab fa-searchengin"
                    }
                }
            });
        }
    }
}
