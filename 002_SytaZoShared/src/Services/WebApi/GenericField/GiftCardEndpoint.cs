/*
 * Wraps gift card HTTP calls on relative api/v1 routes through the injected HttpClient, and
 * returns each response as a Result built by ResultHandler. The single-item methods check their
 * string inputs first. When a check fails they return a BadRequest Result without making any
 * network call. Each of these methods awaits _webApiService.RefreshIfNessesaryAsync before
 * sending, while the paged listing passes _webApiService to PagableEndpointHelper instead. Request
 * bodies are serialized with the injected JsonSerializerOptions and sent as UTF-8 JSON.
 */
using Bonigi.Common;
using Microsoft.AspNetCore.Components;
using SytaZo.Shared.Api;
using SytaZo.Shared.Api.General;
using SytaZo.Shared.Api.GiftCard;
using SytaZo.Shared.Api.Pagination;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SytaZo.Shared.Services.WebApi.GenericField;

public class GiftCardEndpoint
{
    private readonly HttpClient _httpClient;
    private readonly NavigationManager _navigationmanager;
    private readonly ICookieService _cookieService;
    private readonly JsonSerializerOptions _serializerOptions;
    private readonly WebApiService _webApiService;

    public GiftCardEndpoint(WebApiService webApiService, HttpClient httpClient, NavigationManager navigationmanager, ICookieService cookieService, JsonSerializerOptions serializerOptions)
    {
        _httpClient = httpClient;
        _navigationmanager = navigationmanager;
        _webApiService = webApiService;
        _cookieService = cookieService;
        _serializerOptions = serializerOptions;
    }

    /// <summary>
    /// Returns BadRequest without a request when either id or configId is null, empty or
    /// whitespace. Otherwise id becomes a path segment and configId a query parameter.
    /// </summary>
    public async Task<Result<GoProduct>> GetProductAsync(string id, string configId)
    {
        if (string.IsNullOrWhiteSpace(id) || string.IsNullOrWhiteSpace(configId))
        {
            return new Result<GoProduct>(false, null!, $"id or configId cannot be null or empty", HttpStatusCode.BadRequest);
        }

        await _webApiService.RefreshIfNessesaryAsync();

        var parameters = new StringBuilder("?");
        QueryParameterHelper.AddQueryParameter(parameters, nameof(configId), configId);

        var result = await _httpClient.GetAsync($"api/v1/giftcard/products/{id}{parameters}");
        return await ResultHandler.HandleResultAsync<GoProduct>(result);
    }

    /// <summary>
    /// Yields each page result as PagableEndpointHelper produces it, starting at page with pageSize
    /// items per page. configId is put in the query string before paging and is not checked for
    /// blanks here.
    /// </summary>
    public async IAsyncEnumerable<Result<PaginatedResponse<GoProductSlim>>> ListProductsAsync(string configId, int page = 0, int pageSize = 100)
    {
        var parameters = new StringBuilder("?");
        QueryParameterHelper.AddQueryParameter(parameters, nameof(configId), configId);

        await foreach (var response in PagableEndpointHelper.PageResultAsync<GoProductSlim>(_webApiService, _httpClient, $"api/v1/giftCard/products{parameters}", page, pageSize, true))
        {
            yield return response;
        }
    }

    /// <summary>
    /// Sends configId wrapped in a SingleValueBody as the JSON body of the POST. A blank configId
    /// returns BadRequest without a request.
    /// </summary>
    public async Task<Result<Gobasket>> CreateBasketAsync(string configId)
    {
        if (string.IsNullOrWhiteSpace(configId))
        {
            return new Result<Gobasket>(false, null!, $"configId cannot be null or empty", HttpStatusCode.BadRequest);
        }
        await _webApiService.RefreshIfNessesaryAsync();

        string jsonString = JsonSerializer.Serialize(new SingleValueBody(configId), _serializerOptions);
        var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

        var result = await _httpClient.PostAsync("api/v1/giftcard/baskets", content);
        return await ResultHandler.HandleResultAsync<Gobasket>(result);
    }

    /// <summary>
    /// Requires a non-null order with a non-blank TemplateId. The whole order object is serialized
    /// as the POST body.
    /// </summary>
    public async Task<Result<GiftCardTemplateOrderResult>> MakeOrderFromTemplateAsync(GiftCardPredifinedOrder order)
    {
        if (order == null || string.IsNullOrWhiteSpace(order.TemplateId))
        {
            return new Result<GiftCardTemplateOrderResult>(false, null!, $"order cannot be null and TemplateId cannot be null or empty", HttpStatusCode.BadRequest);
        }
        await _webApiService.RefreshIfNessesaryAsync();

        string jsonString = JsonSerializer.Serialize(order, _serializerOptions);
        var content = new StringContent(jsonString, Encoding.UTF8, "application/json");

        var result = await _httpClient.PostAsync("api/v1/giftcard/Baskets/Order/Template", content);
        return await ResultHandler.HandleResultAsync<GiftCardTemplateOrderResult>(result);
    }
}
