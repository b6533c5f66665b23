using Microsoft.AspNetCore.Components.Authorization;
using Microsoft.Extensions.DependencyInjection;
using RestSharp;
using SharedModels.Services;

namespace ParkingGIS
{
    public static class MauiProgram
    {
#if WINDOWS
        public static MauiApp CreateMauiApp()
        {
            var builder = MauiApp.CreateBuilder();
            builder.UseMauiApp<App>();
            builder.Services.AddMauiBlazorWebView();
            AddServices(builder.Services);
            return builder.Build();
        }
#endif

        /// <summary>
        /// Every service the components inject. The server address is the PARKINGGIS_API setting.
        /// </summary>
        public static IServiceCollection AddServices(IServiceCollection services)
        {
            var api = Environment.GetEnvironmentVariable("PARKINGGIS_API");
            services.AddSingleton(new RestClient(new RestClientOptions(string.IsNullOrEmpty(api) ? "https://203.0.113.10/" : api)));
            services.AddSingleton<ISqliteDatabaseService, SqliteDatabaseService>();
            services.AddSingleton<ConnectivityMonitor>();
            services.AddScoped<ApiAuthenticationStateProvider>();
            services.AddScoped<AuthenticationStateProvider>(sp => sp.GetRequiredService<ApiAuthenticationStateProvider>());
            services.AddAuthorizationCore();
            services.AddSingleton<IPreferences>(_ => Preferences.Default);
            services.AddScoped<HttpClient>();
            services.AddSingleton<IAuthService, AuthService>();
            services.AddSingleton<IPolesService, PolesService>();
            services.AddSingleton<ILineService, LineService>();
            services.AddSingleton<IGetMunicipalitiesService, GetMunicipalitiesService>();
            services.AddSingleton<IKeepUserData, KeepUserData>();
            return services;
        }
    }
}
