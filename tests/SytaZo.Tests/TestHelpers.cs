using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Bunit;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.JSInterop;
using SytaZo.Shared.ClientDependencyInjection;
using SytaZo.Shared.Services.WebApi;

namespace SytaZo.Tests;

/// <summary>
/// Emulates the browser's document.cookie for the eval calls CookieService makes; other calls answer default.
/// CookieService writes every cookie at path /, so a delete reaches it only at that path, or without one on a page at the root.
/// </summary>
public sealed class CookieJar : IJSRuntime
{
    public Dictionary<string, string> Cookies { get; } = new();

    /// <summary>The folder of the page the browser is on: the path of a cookie written without one.</summary>
    public string PageFolder { get; set; } = "/";

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, object?[]? args) =>
        InvokeAsync<TValue>(identifier, CancellationToken.None, args);

    public ValueTask<TValue> InvokeAsync<TValue>(string identifier, CancellationToken cancellationToken, object?[]? args)
    {
        // Only eval calls with a script as the first argument are handled; every other call
        // answers default.
        if (identifier != "eval" || args?[0] is not string js)
            return ValueTask.FromResult<TValue>(default!);
        if (js == "document.cookie")
            return ValueTask.FromResult((TValue)(object)string.Join("; ", Cookies.Select(c => $"{c.Key}={c.Value}")));

        // Strips the leading document.cookie = " and the closing quote, then undoes the string
        // escaping. For example, document.cookie = "a=1; path=/" gives a=1; path=/.
        var cookie = Regex.Unescape(js[("document.cookie = \"".Length)..^1]);
        // The value ends at the first ';', and the name ends at the first '='.
        var pair = cookie.Split(';')[0];
        var key = pair[..pair.IndexOf('=')];
        // max-age=0 is how CookieService deletes.
        if (cookie.Contains("max-age=0"))
        {
            // The cookie's path attribute wins; without one, the page folder is used. Only "/"
            // removes, since every cookie was written at path /.
            if ((Regex.Match(cookie, "path=([^;]*)") is { Success: true } path ? path.Groups[1].Value : PageFolder) == "/")
                Cookies.Remove(key);
        }
        else
            Cookies[key] = pair[(pair.IndexOf('=') + 1)..];
        return ValueTask.FromResult<TValue>(default!);
    }
}

/// <summary>
/// Answers every request with what the test gives and keeps the requests it saw.
/// </summary>
public sealed class RecordingHandler(Func<HttpRequestMessage, HttpResponseMessage> respond) : HttpMessageHandler
{
    public List<(HttpMethod Method, string Url, string? Body)> Requests { get; } = new();

    protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
    {
        // The body is read before answering so that tests can check it. Only the path and query
        // are kept.
        Requests.Add((request.Method, request.RequestUri!.PathAndQuery, request.Content == null ? null : await request.Content.ReadAsStringAsync(cancellationToken)));
        return respond(request);
    }

    public static HttpResponseMessage Json(string json, HttpStatusCode status = HttpStatusCode.OK) =>
        new(status) { Content = new StringContent(json, Encoding.UTF8, "application/json") };
}

public static class TestServices
{
    /// <summary>
    /// Registers the client's services as the program does, with both named http clients sent through the given handler.
    /// </summary>
    public static CookieJar AddClientServices(this BunitContext context, HttpMessageHandler handler)
    {
        var jar = new CookieJar();
        context.Services.AddClientDependencies();
        // This is added after AddClientDependencies, so it is the IJSRuntime the container
        // resolves.
        context.Services.AddSingleton<IJSRuntime>(jar);
        // Both named clients go through the same handler, so limited calls reach the same server.
        context.Services.AddHttpClient("WebAPI").ConfigurePrimaryHttpMessageHandler(() => handler);
        context.Services.AddHttpClient("LimitedWebAPI").ConfigurePrimaryHttpMessageHandler(() => handler);
        return jar;
    }

    public static WebApiService WebApi(this BunitContext context) => context.Services.GetRequiredService<WebApiService>();
}

/// <summary>
/// A bunit context whose services are the client's own, talking to the stand-in server running in-process.
/// </summary>
public abstract class ServerContext : BunitContext, IAsyncLifetime
{
    /// <summary>
    /// Each test gets a fresh server, and so a fresh Store.
    /// </summary>
    protected WebApplicationFactory<SytaZo.Server.Store> Server { get; } = new();
    protected CookieJar Cookies { get; }
    protected WebApiService Api => this.WebApi();
    protected SytaZo.Server.Store Data => Server.Services.GetRequiredService<SytaZo.Server.Store>();

    protected ServerContext()
    {
        // Client pages wait on the server and re-render many times; the default second is short when the suite runs in parallel.
        DefaultWaitTimeout = TimeSpan.FromSeconds(5);
        JSInterop.Mode = JSRuntimeMode.Loose;
        // CreateHandler sends requests to the in-process server, and the cookies it sets land in
        // the jar.
        Cookies = this.AddClientServices(Server.Server.CreateHandler());
    }

    /// <summary>
    /// Renders MudBlazor's popover and dialog providers, which selects, tooltips and dialogs need; open dialogs show in its markup.
    /// </summary>
    protected IRenderedComponent<Bunit.Rendering.ContainerFragment> RenderMudProviders() => Render(b =>
    {
        b.OpenComponent<MudBlazor.MudPopoverProvider>(0);
        b.CloseComponent();
        b.OpenComponent<MudBlazor.MudDialogProvider>(1);
        b.CloseComponent();
    });

    /// <summary>
    /// With no arguments, this signs in as admin.
    /// </summary>
    protected async Task SignInAsync(string userName = "admin", string password = "Admin123!") =>
        Assert.True((await Api.AuthBasic.LoginAsync(userName, password)).Success);

    // MudBlazor's popover service only disposes asynchronously, so xunit disposes the context this way.
    Task IAsyncLifetime.InitializeAsync() => Task.CompletedTask;
    Task IAsyncLifetime.DisposeAsync() => DisposeAsync().AsTask();

    protected override async ValueTask DisposeAsyncCore()
    {
        // The context is disposed first, while the server is still running.
        await base.DisposeAsyncCore();
        // The server goes last.
        await Server.DisposeAsync();
    }
}
