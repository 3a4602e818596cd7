/*
 * Tests the plug-in's admin side through the in-process Shop host: locale resources on uninstall
 * and install, the admin menu entry under a denied permission, the configure page links, saving
 * both settings pages, and the free-shipping widget in the cart. Each test creates and disposes
 * its own Shop. SaveAndOpenAsync and IsChecked are shared helpers: the first proves a settings
 * form saves only by a token-bearing POST and then reloads the page, and the second reads checkbox
 * state from the returned HTML.
 */
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Nop.Core.Domain.Shipping;
using Nop.Plugin.Zalveren.Utilities.Components;
using Nop.Services.Localization;
using Nop.Services.Security;

namespace Zalveren.Utilities.Tests
{
    public class AdminTests
    {
        [Fact]
        public async Task UninstallDeletesThePluginResourcesAndInstallAddsThem()
        {
            using var shop = new Shop();
            // The dictionary is held by reference and read again after each request, so the
            // assertions below see what uninstall and install do to it.
            var resources = shop.Get<LocalizationService>().Resources;
            Assert.Equal("Image Issues", resources["Plugins.Zalveren.Utilities.SearchImages"]);

            await shop.CreateClient().PostAsync("/Admin/Plugin/Uninstall", null);
            Assert.DoesNotContain(resources.Keys, k => k.StartsWith("Plugins.Zalveren.Utilities"));
            // Uninstall removes only keys under the plug-in prefix; unrelated keys such as this
            // one stay.
            Assert.Contains("Admin.Plugins.Saved", resources.Keys);

            await shop.CreateClient().PostAsync("/Admin/Plugin/Install", null);
            // Install puts back exactly nine keys under the prefix.
            Assert.Equal(9, resources.Keys.Count(k => k.StartsWith("Plugins.Zalveren.Utilities")));
        }

        [Fact]
        public async Task AdminMenuHasTheToolsAfterHelpOnlyWhenManagePluginsIsGranted()
        {
            using var shop = new Shop();
            // The entry must come straight after Help and hold exactly three links of the form
            // /Admin/ZalverenUtilities/Name.
            Assert.Matches("Help</a></li><li><a href=\"\">Zalveren Utilities</a><ul>(<li><a href=\"/Admin/ZalverenUtilities/\\w+\">[\\w ]+</a></li>){3}</ul>",
                await shop.GetAsync("/Admin"));

            ((PermissionService)shop.Get<IPermissionService>()).Denied.Add(StandardPermission.Configuration.MANAGE_PLUGINS);
            // The cast above reaches the Denied set; with MANAGE_PLUGINS denied, the whole entry
            // is left out of the menu.
            Assert.DoesNotContain("Zalveren Utilities</a>", await shop.GetAsync("/Admin"));
        }

        [Fact]
        public async Task ConfigurePageLinksTheThreeTools()
        {
            using var shop = new Shop();
            Assert.Contains("<a href=\"/Admin/ZalverenUtilities/Configure\">Configure</a>", await shop.GetAsync("/Admin"));
            // (?s) lets .* cross line breaks, so this checks the three tool links appear in this
            // order anywhere on the page.
            Assert.Matches("(?s)/AdvancedSettings\">Advanced Settings<.*/AdvancedSearch\">Custom Advanced Search<.*/ProductSearch\">Custom Product Search<",
                await shop.GetAsync("/Admin/ZalverenUtilities/Configure"));
        }

        private static async Task<string> SaveAndOpenAsync(Shop shop, string page, string fields)
        {
            // GetStringAsync throws on a non-success status, so a GET to the save action with the
            // fields in the query must fail.
            await Assert.ThrowsAsync<HttpRequestException>(() => shop.GetAsync($"/Admin/ZalverenUtilities/Configure{page}?{fields}"));
            // PostAsync takes the antiforgery token from the page itself before posting the same
            // fields to the save action.
            Assert.Contains("The plugin has been saved successfully.", await shop.PostAsync(page, "Configure" + page, fields));
            return await shop.GetAsync("/Admin/ZalverenUtilities/" + page);
        }

        /// <summary>
        /// [^&gt;]* keeps the match inside one tag, so checked="checked" must belong to the element
        /// with this id.
        /// </summary>
        private static bool IsChecked(string page, string id) => Regex.IsMatch(page, $"checked=\"checked\"[^>]*id=\"{id}\"");

        [Fact]
        public async Task AdvancedSettingsAreSavedAndShown()
        {
            using var shop = new Shop();
            // DisplayProductCountsInMainMenu is left out of the form, so it saves as off and shows
            // unchecked.
            var page = await SaveAndOpenAsync(shop, "AdvancedSettings", "Enabled=true&FreeShippingMessageWidgetZones=a;b");
            Assert.True(IsChecked(page, "Enabled") && !IsChecked(page, "DisplayProductCountsInMainMenu"));
            Assert.Contains("<label for=\"Enabled\">Enable Advanced Settings</label>", page);
            Assert.Contains("value=\"a;b\" />\n        <p class=\"hint\">Possible widget zones are:", page);
        }

        [Fact]
        public async Task AdvancedSearchSettingsAreSavedAndShown()
        {
            using var shop = new Shop();
            var page = await SaveAndOpenAsync(shop, "AdvancedSearch", "Enabled=true&SearchProductTags=true");
            Assert.True(IsChecked(page, "Enabled") && !IsChecked(page, "SearchProductDescriptions") && IsChecked(page, "SearchProductTags"));
            Assert.Contains("<label for=\"SearchProductTags\">Always Search in Product Tags</label>", page);
        }

        [Fact]
        public async Task CartShowsTheFreeShippingMessageInTheSavedZonesFromTheNextView()
        {
            using var shop = new Shop();
            Task<string> cart(string zone, string prices) => shop.GetAsync($"/cart?zone={zone}&prices={prices}");
            // The two prices sum to 35.50, and the message asks for 14.50 more, which places the
            // threshold at 50.00.
            Assert.Equal("<div class='free-shipping-message'>Spend $14.50 more to qualify for free shipping!</div>", await cart("order_summary_content_before", "20,15.5"));
            // The zone name matches regardless of case, and 20 + 30 reaches the 50.00 threshold,
            // so the congratulation text shows instead.
            Assert.Contains("Congratulations!", await cart("ORDER_SUMMARY_CONTENT_BEFORE", "20,30"));
            Assert.Empty(await cart("order_summary_totals", "20"));
            // Called directly, the component returns empty content both for data that is not a
            // cart model and for an empty cart model.
            foreach (var data in new object[] { "not a cart", new Nop.Web.Models.ShoppingCart.ShoppingCartModel() })
                Assert.Empty(((HtmlContentViewComponentResult)await new FreeShippingMessageViewComponent(new ShippingSettings()).InvokeAsync("order_summary_content_before", data)).EncodedContent.ToString());

            // Saving only the zones field moves the message: it now shows in the totals zone (50 −
            // 20 = 30.00 more) and no longer in the default zone.
            await shop.PostAsync("AdvancedSettings", "ConfigureAdvancedSettings", "FreeShippingMessageWidgetZones=order_summary_totals");
            Assert.Contains("Spend $30.00 more", await cart("order_summary_totals", "20"));
            Assert.Empty(await cart("order_summary_content_before", "20"));
        }
    }
}
