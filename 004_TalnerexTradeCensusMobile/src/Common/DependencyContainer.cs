/*
 * Ninject module that maps the app's service, data store and manager interfaces, plus the SEM
 * synchronization, SharePoint document and logging types, to their implementations when the kernel
 * loads it. Bindings with no scope are transient in Ninject, so each resolution builds a new
 * instance. The synchronization context, document context and logger are singletons shared by
 * every consumer. Type names are relative: DataStores, Services and Managers resolve under
 * Talnerex.TradeCensus.Mobile, and SEM resolves under Talnerex.
 */
using Ninject.Modules;

namespace Talnerex.TradeCensus.Mobile.Common
{
    public sealed class DependencyContainer : NinjectModule
    {
        public override void Load()
        {
            Bind<DataStores.Interfaces.ISurveyDataStore>().To(typeof(DataStores.SurveyDataStore));
            Bind<Services.Interfaces.ISurveyService>().To(typeof(Services.SurveyService));
            // Both property values are injected once, when the singleton is first built. They turn
            // off database cleanup on upgrade and turn off forced sync.
            Bind<SEM.Synchronization.ISynchronizationContext>().To(typeof(SEM.Synchronization.SynchronizationContext)).InSingletonScope().WithPropertyValue("CleanDatabaseOnUpgrade", false).WithPropertyValue("ForceSyncEnabled", false);
            Bind<SEM.SharePoint.IDocumentContext>().To(typeof(SEM.SharePoint.DocumentContext)).InSingletonScope();
            Bind<SEM.Platform.ILogger>().To(typeof(SEM.Synchronization.Platform.Logger)).InSingletonScope();
            Bind<Services.Interfaces.IUserService>().To(typeof(Services.UserService));
            Bind<Services.Interfaces.ICurrentUserService>().To(typeof(Services.CurrentUserService));
            Bind<DataStores.Interfaces.IUserDataStore>().To(typeof(DataStores.UserDataStore));

            //UserDialogs service as singleton, we should only have one dialog visible at a time.
            Bind<Acr.UserDialogs.IUserDialogs>().ToConstant(Acr.UserDialogs.UserDialogs.Instance);

            Bind<Services.Interfaces.IExternalUserService>().To(typeof(Services.ExternalUserService));
            Bind<DataStores.Interfaces.IAccomplishmentDataStore>().To(typeof(DataStores.AccomplishmentDataStore));
            Bind<Services.Interfaces.IAccomplishmentService>().To(typeof(Services.AccomplishmentService));
            // The factory property is read once, when Load runs, and that same object is handed
            // out on every request.
            Bind<Plugin.Geolocator.Abstractions.IGeolocator>().ToConstant(Factories.PluginFactory.GeolocatorPlugin);
            Bind<Managers.IQuestionManager>().To(typeof(Managers.QuestionManager));
            Bind<DataStores.Interfaces.IProspectDataStore>().To(typeof(DataStores.ProspectDataStore));
            Bind<Services.Interfaces.IProspectService>().To(typeof(Services.ProspectService));
            Bind<DataStores.Interfaces.IFieldDataStore>().To<DataStores.FieldDataStore>();
            Bind<SEM.Synchronization.Versioning.IVersioningService>().To<SEM.Synchronization.Versioning.VersioningService>();
            Bind<Services.Interfaces.IAppUpdateService>().To<Services.AppUpdateService>();
            Bind<DataStores.Interfaces.IDbUpdateDataStore>().To<DataStores.DbUpdateDataStore>();
            Bind<Services.Interfaces.IDialogService>().To<Services.DialogService>();
            Bind<SEM.SharePoint.DataStores.IDocumentDataStore>().To(typeof(SEM.SharePoint.DataStores.DocumentDataStore));
            Bind<SEM.SharePoint.Services.IDocumentService>().To(typeof(SEM.SharePoint.Services.DocumentService));
            // SharePointProvider is unqualified, so it is found in this Common namespace or one of
            // its enclosing namespaces.
            Bind<SEM.SharePoint.Providers.ISharePointProvider>().To(typeof(SharePointProvider));
        }
    }
}
