/*
 * A Ninject module that maps the shared service interfaces to their Android implementations.
 * Synchronization, document platform, authentication and localization are singletons. Analytics,
 * configuration, image manager and local image loader have no scope, so Ninject builds a new
 * instance for each request.
 */
using System;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint.Platform;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Droid.Platform;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Services;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Ninject.Modules;
using Xamarin.Forms;
namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
    public sealed class AndroidContainer : NinjectModule
    {
        public override void Load() 
        {
            // Synchronization platform dependency
            Bind<ISynchronizationPlatform>().To<AndroidPlatform>().InSingletonScope();

            // Document management platform dependency
            Bind<IDocumentPlatform>().To<AndroidDocumentPlatform>().InSingletonScope();

            // Authentication service dependency
            Bind<IAuthenticationService>().To<AuthenticationService>().InSingletonScope();

            // The Lazy defers reading Forms.Context until Value is first used, so the Activity is
            // taken at that moment rather than at binding time. Each resolution gets a new Lazy.
            Bind(typeof(Lazy<IPlatformParameters>)).ToMethod((context) =>
                new Lazy<IPlatformParameters>(() => new PlatformParameters(Xamarin.Forms.Forms.Context as Android.App.Activity)));

            Bind<ILocalize>().To<Localize>().InSingletonScope();
            Bind<IAnalyticsService>().To(typeof(AndroidAnalyticsService));
            Bind<IConfigurationService>().To(typeof(AndroidConfigurationService));
            Bind<IImageManager>().To(typeof(AndroidImageManager));
            Bind<ILocalImageLoader>().To<LocalImageLoader>();
        }
    }
}
