/*
 * Asks the server to check the DNS records for a domain setup. DNSCheckRecords first awaits
 * WebApiService.RefreshIfNessesaryAsync. It then builds a query string from the domain, subdomain
 * and mypagesdomain values and sends a GET, and the records come back as a Result holding a list.
 */
using Microsoft.AspNetCore.Components;

using Bonigi.Common;

using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Setup;

using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using System.Collections.Generic;

namespace SytaZo.Shared.Services.WebApi.Setup
{
    public class SetupEndpoint
    {
        private readonly HttpClient _httpClient;
        private readonly NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;

        private readonly JsonSerializerOptions _serializerOptions;

        public SetupEndpoint(
            WebApiService webApiService,
            HttpClient httpClient,
            NavigationManager navigationmanager,
            ICookieService cookieService,
            JsonSerializerOptions serializerOptions
            )
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// Checks for the right DNS records on a ngo
        /// </summary>
        /// <param name="domain">Search on domain</param>
        /// <param name="subdomain">Search on subdomain</param>
        public async Task<Result<IList<DNSRecord>>> DNSCheckRecords(string domain, string subdomain, string mypagesdomain = "")
        {
            // This is awaited before the query is built, so the GET is sent only after it
            // completes.
            await _webApiService.RefreshIfNessesaryAsync();

            // The builder starts with "?" and each parameter is appended through the
            // AddQueryParameter extension; mypagesdomain is an empty string when the caller leaves
            // it out.
            var parametersBuilder = new System.Text.StringBuilder("?")
                .AddQueryParameter("domain", domain)
                .AddQueryParameter("subdomain", subdomain)
                .AddQueryParameter("mypagesdomain", mypagesdomain);

            // The built query is appended straight to the path, and an empty collection is passed
            // to HandleResultAsync as its second argument.
            return await ResultHandler.HandleResultAsync<IList<DNSRecord>>(
                await _httpClient.GetAsync($"api/v1/setup{parametersBuilder}"), []);
        }
    }
}
