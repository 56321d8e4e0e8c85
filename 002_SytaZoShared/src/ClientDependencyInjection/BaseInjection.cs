/*
 * Registers the client-side services in one call: two named HttpClient entries, the web API,
 * cookie, user, cache and state services, and the MudBlazor services.
 */
using Microsoft.Extensions.DependencyInjection;
using SytaZo.Shared.Services;
using SytaZo.Shared.Services.GeneralServices;
using SytaZo.Shared.Services.UserSv;
using SytaZo.Shared.Services.WebApi;
using MudBlazor.Services;

namespace SytaZo.Shared.ClientDependencyInjection;

public static class BaseInjection
{

    public static IServiceCollection AddClientDependencies(this IServiceCollection services)
    {
        services.AddHttpClient("WebAPI"); //This should be the only one you usually should need
        // Named clients are resolved through IHttpClientFactory by these exact names, and they get
        // no base address or handlers here.
        services.AddHttpClient("LimitedWebAPI");
            
        // Scoped lifetime gives one instance per DI scope, so any state these services hold is
        // shared within that scope.
        services.AddScoped<WebApiService>();
        services.AddScoped<ICookieService, CookieService>();

        services.AddScoped<UserService>();
        services.AddScoped<PublicUserService>();
            
        services.AddScoped<TinyCacheService>();
        services.AddScoped<ReactiveStateService>();
            
        services.AddMudServices();
        return services;
    }
}
