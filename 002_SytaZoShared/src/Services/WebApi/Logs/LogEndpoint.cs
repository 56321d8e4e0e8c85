/*
 * Sends one log entry to the web API. AddAsync checks the ids in the payload and lets
 * WebApiService refresh the session if needed. It then sends the payload as a JSON PATCH to
 * "api/v1/log" and turns the response into a Result through ResultHandler.
 */
using System;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.Logs;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Services;
using SytaZo.Shared.Services.WebApi;

namespace SytaZo.Shared.Services.WebApi.Logs;

public class LogEndpoint
{
    
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly WebApiService _webApiService;
    private readonly ICookieService _cookieService;
    private readonly JsonSerializerOptions _serializerOptions;

    public LogEndpoint(
        WebApiService webApiService,
        HttpClient httpClient,
        NavigationManager navigationmanager,
        ICookieService cookieService,
        JsonSerializerOptions serializerOptions)
    {
        _httpClient = httpClient;
        _navigationmanager = navigationmanager;
        _webApiService = webApiService;
        _cookieService = cookieService;
        _serializerOptions = serializerOptions;
    }

    public async Task<Result<SingleValueBody>> AddAsync(LogPost payload)
    {
        // Both ids must be at least 1. ContactId is checked first, so a payload with both ids at 0
        // reports only the ContactId error, and no request is sent.
        if (payload.ContactId < 1 || payload.Groupid < 1)
        {
            if (payload.ContactId < 1)
                return new Result<SingleValueBody>(false, null,$"ContactId cannot be < 1", System.Net.HttpStatusCode.BadRequest);
            if (payload.Groupid is < 1)            
                return new Result<SingleValueBody>(false, null,"Groupid cannot be < 1", System.Net.HttpStatusCode.BadRequest);
            return new Result<SingleValueBody>(false, null,"Payload cannot be validated", System.Net.HttpStatusCode.UnprocessableEntity);
        }

        // The result of the refresh is discarded, so the request is sent whether or not the
        // refresh succeeded.
        _ = await _webApiService.RefreshIfNessesaryAsync();

        var httpContent = new StringContent(
            JsonSerializer.Serialize(payload, _serializerOptions),
            Encoding.UTF8,
            "application/json");

        // The relative path is resolved against the base address of the injected HttpClient.
        var response = await _httpClient.PatchAsync($"api/v1/log", httpContent);
        return await ResultHandler.HandleResultAsync<SingleValueBody>(response);

    }



}
