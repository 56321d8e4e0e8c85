// Stand-in for the SytaZo back-end server: hosts the Blazor client (same origin, as WebApiService expects) and answers
// api/v1 and the older WebForms pages from an in-memory store seeded from data.json.
// Start: dotnet run --project stubs/SytaZo.Server --urls http://localhost:5080
using SytaZo.Server;

var builder = WebApplication.CreateBuilder(args);
builder.WebHost.UseStaticWebAssets();
var dataFile = new[] { AppContext.BaseDirectory, builder.Environment.ContentRootPath }.Select(d => Path.Combine(d, "data.json")).First(File.Exists);
builder.Services.AddSingleton(new Store(dataFile));

var app = builder.Build();
var store = app.Services.GetRequiredService<Store>();

app.UseBlazorFrameworkFiles();
app.UseStaticFiles();
// One request at a time touches the store; api/v1 asks for a token this instance issued.
app.Use(async (context, next) =>
{
    if (!context.Request.Path.StartsWithSegments("/api", StringComparison.OrdinalIgnoreCase))
    {
        await next();
        return;
    }
    await store.Gate.WaitAsync();
    try { await Security.Guard(context, store, next); }
    finally { store.Gate.Release(); }
});

app.MapSecurity();
app.MapApi();
app.MapLegacy();
app.MapFallback("api/{**rest}", () => Results.NotFound());
app.MapFallbackToFile("index.html");

app.Run();

public partial class Program;
