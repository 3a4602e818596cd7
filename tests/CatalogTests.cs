/*
 * Tests the plug-in's catalog side: the admin product list with its filters and paging, deleting
 * broken pictures, storefront search and autocomplete under the advanced search options, and
 * product counts in the main menu. SkusAsync posts filters to the ProductList action and joins the
 * sku of each row of the JSON data array in order, so each expected string fixes both which
 * products match and their order.
 */
using System.Text.Json;
using Nop.Core.Domain.Logging;
using Nop.Core.Domain.Media;
using Nop.Data;

namespace Zalveren.Utilities.Tests
{
    public class CatalogTests
    {
        private static async Task<string> SkusAsync(Shop shop, string fields) => string.Join(",", JsonDocument.Parse(await shop.PostAsync("ProductSearch", "ProductList", fields))
            .RootElement.GetProperty("data").EnumerateArray().Select(product => product.GetProperty("sku").GetString()));

        [Fact]
        public async Task ProductSearchPageAndListApplyEachFilter()
        {
            using var shop = new Shop();
            var page = await shop.GetAsync("/Admin/ZalverenUtilities/ProductSearch");
            Assert.Matches("(?s)Zalveren Custom Products Search.*SearchProductName.*SearchSKU.*SearchCategoryId.*Hand Tools.*SearchIncludeSubCategories"
                + ".*SearchManufacturerId.*SearchProductTypeId.*SearchPublishedId.*BrokenImages.*MissingImages", page);

            // Form decoding turns + into a space, so "+Hammer+" sends " Hammer " and still finds
            // ZH-100; category 1 alone gives ZD-300, while adding sub-categories also brings in
            // ZH-100 and ZS-200; Start=2&Length=2 skips two rows and takes two.
            foreach (var (fields, skus) in new[] { ("SearchSKU=Z", "ZH-100,ZD-300,ZS-200"), ("SearchProductName=+Hammer+", "ZH-100"), ("SearchProductName=ZS-200", "ZS-200"),
                ("SearchCategoryId=1", "ZD-300"), ("SearchCategoryId=1&SearchIncludeSubCategories=true", "ZH-100,ZD-300,ZS-200"), ("SearchManufacturerId=1", "ZH-100,ZS-200"),
                ("SearchPublishedId=2", "ZD-300"), ("SearchPublishedId=1", "ZH-100,GK-500,ZS-200,GW-400"), ("SearchProductTypeId=10", "GK-500"),
                ("SearchImages=MissingImages", "GW-400"), ("SearchImages=BrokenImages", "GK-500,ZD-300,ZS-200"), ("Start=2&Length=2", "ZD-300,ZS-200") })
                Assert.Equal(skus, await SkusAsync(shop, fields));

            // A single-match search also reports recordsFiltered and recordsTotal of 1 alongside
            // the product's formatted fields.
            Assert.Contains("\"formattedPrice\":\"$24.50\",\"primaryStoreCurrencyCode\":\"USD\",\"seName\":\"claw-hammer\",\"pictureThumbnailUrl\":"
                + "\"/images/thumbs/0000001_claw-hammer_75.jpeg\",\"productTypeName\":\"Simple Product\",\"stockQuantityStr\":\"12\",\"id\":1}],\"draw\":\"0\",\"recordsFiltered\":1,\"recordsTotal\":1",
                await shop.PostAsync("ProductSearch", "ProductList", "SearchSKU=ZH-100"));
        }

        [Fact]
        public async Task DeleteBrokenDeletesOnlyTheBrokenPictures()
        {
            using var shop = new Shop();
            // Afterwards pictures 1 and 4 remain with their binaries, and one DeletePicture
            // activity entry is logged for each of the three deleted pictures.
            Assert.Equal("{\"result\":true}", await shop.PostAsync("ProductSearch", "DeleteBroken"));

            Assert.Equal([1, 4], shop.Get<IRepository<Picture>>().Table.Select(p => p.Id));
            Assert.Equal([1, 4], shop.Get<IRepository<PictureBinary>>().Table.Select(p => p.PictureId));
            Assert.Equal(["DeletePicture", "DeletePicture", "DeletePicture"], shop.Get<IRepository<ActivityLog>>().Table.Select(l => l.SystemKeyword));
            // ZD-300 and ZS-200 had broken pictures and now have none, so they join GW-400 under
            // MissingImages.
            Assert.Equal("ZD-300,ZS-200,GW-400", await SkusAsync(shop, "SearchImages=MissingImages"));
        }

        [Fact]
        public async Task StoreSearchFindsDescriptionsAndTagsWhenTheOptionsAreOn()
        {
            using var shop = new Shop();
            // found returns the query only when the hammer appears, so the joined result names
            // exactly the queries that matched.
            async Task<string> found(string q) => (await shop.GetAsync("/search?q=" + q)).Contains("\"name\":\"Claw Hammer\"") ? q : "";
            Assert.Equal("", await found("vibration") + await found("carpentry"));

            await shop.PostAsync("AdvancedSearch", "ConfigureAdvancedSearch", "Enabled=true&SearchProductDescriptions=true");
            Assert.Equal("vibration", await found("vibration") + await found("carpentry"));

            // Each save posts the whole form, so leaving SearchProductDescriptions out turns it
            // off and "vibration" stops matching.
            await shop.PostAsync("AdvancedSearch", "ConfigureAdvancedSearch", "Enabled=true&SearchProductTags=true");
            Assert.Equal("carpentry", await found("vibration") + await found("carpentry"));
        }

        [Fact]
        public async Task AutocompleteFollowsTheSearchOptions()
        {
            using var shop = new Shop();
            Task<string> complete(string query) => shop.GetAsync("/catalog/searchtermautocomplete?term=" + query);
            // With the options off, a description word finds nothing.
            Assert.Equal("[]", await complete("vibration"));

            await shop.PostAsync("AdvancedSearch", "ConfigureAdvancedSearch", "Enabled=true&SearchProductDescriptions=true&SearchProductTags=true");
            Assert.Equal("[{\"label\":\"Claw Hammer\",\"producturl\":\"/claw-hammer\"}]", await complete("vibration"));
            // The category filter still applies: category 1 keeps the hammer and category 3
            // excludes it.
            Assert.Contains("Claw Hammer", await complete("carpentry&categoryId=1"));
            Assert.Equal("[]", await complete("carpentry&categoryId=3"));
            // A term of two letters wrapped in spaces and an empty term both give an empty body,
            // not the "[]" of a search with no hits.
            Assert.Equal("", await complete("+ab+") + await complete(""));
        }

        [Fact]
        public async Task MainMenuShowsProductCountsOnlyWhenBothSettingsAreOn()
        {
            using var shop = new Shop();
            Assert.Matches("\"Tools\".*\"Hand Tools\".*\"Garden\"", await shop.GetAsync("/menu"));

            // Counts stay off here because Enabled is missing from the form; both settings must be
            // on.
            await shop.PostAsync("AdvancedSettings", "ConfigureAdvancedSettings", "DisplayProductCountsInMainMenu=true");
            Assert.Matches("\"Tools\".*\"Hand Tools\".*\"Garden\"", await shop.GetAsync("/menu"));

            await shop.PostAsync("AdvancedSettings", "ConfigureAdvancedSettings", "Enabled=true&DisplayProductCountsInMainMenu=true");
            // Each category title gets " (N)" counting products in it and its sub-categories, here
            // 2 for each.
            Assert.Matches("\"Tools \\(2\\)\".*\"Hand Tools \\(2\\)\".*\"Garden \\(2\\)\"", await shop.GetAsync("/menu"));
        }
    }
}
