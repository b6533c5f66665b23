// Stand-in for MAUI's BlazorWebView on Linux. MAUI does not run here, so the app's components
// (root component ParkingGIS.Components.Routes at #app) run in ASP.NET Core Blazor Server instead,
// with the same service registrations the MAUI app uses (MauiProgram.AddServices) and Linux
// stand-ins for the device (Device/). The page is the app's own wwwroot/index.html, with its
// blazor.webview.js script swapped for blazor.server.js.
using System.Text.RegularExpressions;
using Microsoft.AspNetCore.Components.Web;
using ParkingGIS;
using ParkingGIS.Components;
using ParkingGIS.Host.Device;

// The device first: the app's services read FileSystem, Connectivity, ... as soon as they exist.
DeviceStandIns.Install();

var builder = WebApplication.CreateBuilder(args);
// The app's wwwroot (and blazor.server.js) are static web assets; outside Development they are
// only served when asked for.
builder.WebHost.UseStaticWebAssets();
builder.Services.AddServerSideBlazor(o =>
{
    // Local stand-in only: show .NET exceptions in the browser console too.
    o.DetailedErrors = true;
    o.RootComponents.RegisterForJavaScript<Routes>("app");
});
// Every app service, as the MAUI app registers them; after AddServerSideBlazor, so the app's
// AuthenticationStateProvider (ApiAuthenticationStateProvider) is the one resolved. No ASP.NET
// authentication is added: the signed-in user is the one whose token the app keeps.
MauiProgram.AddServices(builder.Services);

var app = builder.Build();

app.UseStaticFiles();
app.MapBlazorHub();
// Every other address is the app's page (the app routes on the client's address).
app.MapFallback(async context =>
{
    var file = app.Environment.WebRootFileProvider.GetFileInfo("index.html");
    if (!file.Exists)
    {
        context.Response.StatusCode = StatusCodes.Status404NotFound;
        await context.Response.WriteAsync("index.html not found among the app's static web assets.");
        return;
    }
    string html;
    using (var stream = file.CreateReadStream())
    using (var reader = new StreamReader(stream))
    {
        html = await reader.ReadToEndAsync();
    }
    context.Response.ContentType = "text/html; charset=utf-8";
    context.Response.Headers.CacheControl = "no-cache";
    await context.Response.WriteAsync(HostPage.ForBlazorServer(html));
});

app.Run();

/// <summary>Turns the web view's page into a Blazor Server page.</summary>
static class HostPage
{
    private const string ServerScripts =
        "<script src=\"_framework/blazor.server.js\" autostart=\"false\"></script>" +
        "<script>Blazor.start().then(() => Blazor.rootComponents.add(document.getElementById('app'), 'app', {}));</script>";

    private static readonly Regex WebViewScript = new(
        @"<script\b[^>]*\bsrc\s*=\s*[""'][^""']*_framework/blazor\.webview\.js[""'][^>]*>\s*</script>",
        RegexOptions.IgnoreCase | RegexOptions.Compiled);

    public static string ForBlazorServer(string html)
    {
        if (WebViewScript.IsMatch(html))
        {
            return WebViewScript.Replace(html, ServerScripts, 1);
        }
        // No web view script in the page: start Blazor at the end of the body all the same.
        var body = html.LastIndexOf("</body>", StringComparison.OrdinalIgnoreCase);
        return body < 0 ? html + ServerScripts : html.Insert(body, ServerScripts);
    }
}
