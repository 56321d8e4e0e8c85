/*
 * Starts the WebAssembly client: it mounts App at the #app element, appends HeadOutlet after head,
 * registers client services before building, then runs the host.
 */
using Microsoft.AspNetCore.Components.Web;
using Microsoft.AspNetCore.Components.WebAssembly.Hosting;
using SytaZo.Client;
using SytaZo.Shared.ClientDependencyInjection;

var builder = WebAssemblyHostBuilder.CreateDefault(args);
builder.RootComponents.Add<App>("#app");
builder.RootComponents.Add<HeadOutlet>("head::after");

builder.Services.AddClientDependencies();

await builder.Build().RunAsync();
