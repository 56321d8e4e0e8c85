/*
 * Posts log entries to the web API and returns the Guid the server replies with. The convenience
 * overload packs a message, an optional exception, a level and a page into a SystemLogPostBody and
 * hands it to the body overload. That overload awaits RefreshIfNessesaryAsync, posts the body as
 * UTF-8 JSON serialized with the injected options, and parses the reply text as a Guid.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api.Member;
using SytaZo.Shared.Api.Pagination;
using SytaZo.Shared.Api.SystemLog;
using System;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;

namespace SytaZo.Shared.Services.WebApi.Logging
{
    public class SystemLogEndpoint
    {
        private readonly System.Net.Http.HttpClient _httpClient;
        private readonly Microsoft.AspNetCore.Components.NavigationManager _navigationmanager;
        private readonly WebApiService _webApiService;
        private readonly ICookieService _cookieService;
        private readonly System.Text.Json.JsonSerializerOptions _serializerOptions;


        public SystemLogEndpoint(
            WebApiService webApiService,
            System.Net.Http.HttpClient httpClient,
            Microsoft.AspNetCore.Components.NavigationManager navigationmanager,
            ICookieService cookieService,
            System.Text.Json.JsonSerializerOptions serializerOptions)
        {
            _httpClient = httpClient;
            _navigationmanager = navigationmanager;
            _webApiService = webApiService;
            _cookieService = cookieService;
            _serializerOptions = serializerOptions;
        }

        /// <summary>
        /// Add a systemlog to the logging system
        /// </summary>
        public async Task<Result<Guid?>> AddSyslogAsync(string? message, Exception? exception, SyslogLevel level, string page)
        {
            // A null exception leaves both the exception message and the stack trace null. The
            // last argument is a fixed source label attached to every entry sent through this
            // overload.
            SystemLogPostBody syslog = new SystemLogPostBody( message, 
                level, 
                exception?.Message, page, 
                exception?.StackTrace,
                "BriveDor V2 - Client");
            return await AddSyslogAsync(syslog);
        }

        /// <summary>
        /// Add a systemlog to the logging system
        /// </summary>
        public async Task<Result<Guid?>> AddSyslogAsync(SystemLogPostBody syslog)
        {
            await _webApiService.RefreshIfNessesaryAsync();

            var content = new StringContent(System.Text.Json.JsonSerializer.Serialize(syslog, _serializerOptions), Encoding.UTF8, "application/json");
            HttpResponseMessage response = await _httpClient.PostAsync($"api/v1/systemlog", content);

            // The body is read before the status check so that, on failure, it can be returned as
            // the Result's error text along with the status code.
            string responseText = await response.Content.ReadAsStringAsync();

            if (!response.IsSuccessStatusCode)
                return new Result<Guid?>(false, null, responseText, response.StatusCode);

            // The reply may arrive as a quoted string, so double and single quotes are stripped
            // before parsing. Text that is still not a GUID makes Guid.Parse throw a
            // FormatException rather than produce a failed Result.
            Guid guid = Guid.Parse(responseText.Replace("\"", string.Empty).Replace("'", string.Empty));
            return new Result<Guid?>(true, guid, string.Empty, response.StatusCode);
        }
    }
}
