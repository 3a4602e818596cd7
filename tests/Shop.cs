using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalveren.Utilities.Tests
{
    /// <summary>
    /// The shop as example/ starts it, in process
    /// </summary>
    public class Shop : WebApplicationFactory<Program>
    {
        /// <summary>
        /// Created on the first GetAsync. PostAsync always reads a page first, so the client exists
        /// before it posts.
        /// </summary>
        private HttpClient _client;

        public T Get<T>() => Services.GetRequiredService<T>();

        public Task<string> GetAsync(string url) => (_client ??= CreateClient()).GetStringAsync(url);

        /// <summary>
        /// Posts form fields to an admin action with the antiforgery token of an admin page
        /// </summary>
        public async Task<string> PostAsync(string page, string action, string fields = "")
        {
            // The admin page is fetched so its antiforgery token can be sent with the form.
            var token = Regex.Match(await GetAsync("/Admin/ZalverenUtilities/" + page), "RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)").Groups[1].Value;
            var response = await _client.PostAsync("/Admin/ZalverenUtilities/" + action,
                new StringContent(fields + "&__RequestVerificationToken=" + token, null, "application/x-www-form-urlencoded"));
            // A non-success status throws and fails the calling test.
            return await response.EnsureSuccessStatusCode().Content.ReadAsStringAsync();
        }
    }
}
