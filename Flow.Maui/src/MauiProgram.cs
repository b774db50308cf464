/*
 * Builds the MAUI app: App as the app class, four bundled fonts under short aliases, and the app's
 * services as singletons.
 */
using Flow.Maui.Localization;
using Flow.Maui.Services.Devices;
using Flow.Maui.Services.Ecommerce;
using Flow.Maui.Services.Licensing;
using Flow.Maui.SubPages.Support;

namespace Flow.Maui
{
	public static class MauiProgram
	{
		public static MauiApp CreateMauiApp()
		{
			var builder = MauiApp.CreateBuilder();

			builder
				.UseMauiApp<App>()
				.ConfigureFonts(fonts =>
				{
					fonts.AddFont("OpenSans-Regular.ttf", "OpenSansRegular");
					fonts.AddFont("OpenSans-Semibold.ttf", "OpenSansSemibold");
					fonts.AddFont("BrandonGrotesque-Regular.otf", "BrandonRegular");
					fonts.AddFont("BrandonGrotesque-Bold.otf", "BrandonBold");
				});

			// The factory runs when the service is first resolved, so App.AppManager must exist by
			// then; it passes the user manager's main license cacher.
			builder.Services.AddSingleton<ILicenseService>(_ => new LicenseService(App.AppManager.UserManager.MainLicenseResponseCacher));
			builder.Services.AddSingleton<IEcommerceService, EcommerceService>();
			builder.Services.AddSingleton<IFlowDeviceService>(_ => new FlowDeviceService(App.AppManager.Headset));
			builder.Services.AddSingleton<IRouter, Router>();
			// Browser.Default is registered under its own type.
			builder.Services.AddSingleton(_ => Browser.Default);
			builder.Services.AddSingleton<ILocalize, Localize>();

			return builder.Build();
		}
	}
}
