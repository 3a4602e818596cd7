/*
 * Renders a free-shipping progress message from the cart model passed as widget data. When the
 * store's free-shipping threshold is enabled, it sums item subtotals and either congratulates the
 * shopper or shows the amount still needed; otherwise it returns empty HTML.
 */
using Microsoft.AspNetCore.Mvc;
using Microsoft.AspNetCore.Mvc.ViewComponents;
using Nop.Core.Domain.Shipping;
using Nop.Plugin.Zalveren.Utilities.Models;
using Nop.Services.Messages;
using Nop.Web.Models.ShoppingCart;
using Nop.Web.Framework.Components;
using Nop.Services.Configuration;
using Nop.Services.Localization;

using Microsoft.AspNetCore.Html;
using System.Linq;
using System.Threading.Tasks;

namespace Nop.Plugin.Zalveren.Utilities.Components
{
    public class FreeShippingMessageViewComponent : NopViewComponent
    {

        protected readonly ShippingSettings _shippingSettings;

        public FreeShippingMessageViewComponent(ShippingSettings shippingSettings)
        {

            _shippingSettings = shippingSettings;
        }

        public async Task<IViewComponentResult> InvokeAsync(string widgetZone, object additionalData)
        {
            try
            {
                decimal? subtotal = 0;

                // Any other widget data, or the threshold being disabled, yields empty content.
                if (additionalData is ShoppingCartModel cart && _shippingSettings.FreeShippingOverXEnabled)
                {

                    string template = "<div class='free-shipping-message'>{0}</div>";

                    // SubTotalValue is nullable, and Sum ignores null items, so an empty cart sums
                    // to 0.
                    subtotal = cart.Items.Sum(i => i.SubTotalValue);

                    // A subtotal exactly equal to the threshold counts as qualifying.
                    if (_shippingSettings.FreeShippingOverXValue <= subtotal)
                    {
                        return new HtmlContentViewComponentResult(new HtmlString(string.Format(template,
                            "Congratulations! You have qualified for free shipping!")));
                    }


                    // With a threshold of 50 and a subtotal of 35.50, this gives 14.50, shown in
                    // the current culture's currency format by :C.
                    decimal? amount = _shippingSettings.FreeShippingOverXValue - subtotal;
                    return new HtmlContentViewComponentResult(new HtmlString(string.Format(template,
                        $"Spend {amount:C} more to qualify for free shipping!")));

                }
                else
                {
                    return new HtmlContentViewComponentResult(new HtmlString(""));
                }
            }
            catch
            {
                // Any exception produces empty output instead of propagating into page rendering.
                return new HtmlContentViewComponentResult(new HtmlString(""));
            }
        }

    }
}
