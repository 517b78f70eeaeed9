/*
 * Runs the Android app inside the test process and drives it through its pages as a user would.
 * ViewsPhone starts MainApplication and MainActivity through Instrumentation, then walks the
 * visible page tree on every poll, sending Disappearing and Appearing as pages leave or join it so
 * that page events run. Alerts are recorded and answered with Confirm, and prompts are answered
 * with Account. HandlerContext keeps what an async void handler throws and signals when the
 * handler ends. The tests cover which page a start opens, activity recreation, sign-in, home, the
 * menu, export, accomplishments, database upgrades, later syncs and logout.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Ninject;
using Talnerex.SEM.Synchronization;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.SEM.Synchronization.Users;
using Talnerex.SEM.Synchronization.Versioning;
using Talnerex.TradeCensus.Mobile;
using Android.App;
using Android.Runtime;
using Talnerex.TradeCensus.Mobile.Droid;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Talnerex.TradeCensus.Mobile.Views;
using Talnerex.TradeCensus.Mobile.Views.Main;
using Talnerex.SEM.Platform;
using Resources = Talnerex.TradeCensus.Mobile.Resources.Resources;
using Xamarin.Forms;
using Application = Xamarin.Forms.Application;
using Xamarin.Forms.Internals;
using Xunit;

namespace TradeCensus.Tests
{
    /// <summary>
    /// The phone for the views tests: a fresh device folder, the app started as MainActivity starts it
    /// (App with the Android platform module), pages shown the way the platform shows them (enabled,
    /// then appearing), alerts recorded and accepted, sign-in prompts answered with the account.
    /// </summary>
    internal sealed class ViewsPhone : IDisposable
    {
        /// <summary>
        /// Holds the pages that have been sent Appearing and not yet Disappearing. Show compares
        /// the screen with this list on every call.
        /// </summary>
        private readonly List<Page> _appeared = new List<Page>();

        public ViewsPhone(string account = "enumerator@tradecensus.example")
        {
            Account = account;
            // The app's continuations run on the thread pool, as without a main looper, not on the test
            // runner's few threads.
            System.Threading.SynchronizationContext.SetSynchronizationContext(null);
            // Each phone gets a new folder name, handed to the app through the environment
            // variable. The export test later looks for a Download folder under it.
            Dir = Path.Combine(Path.GetTempPath(), "views-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TRADECENSUS_DEVICE_DIR", Dir);
            // An alert is stored as its title, a colon and its message, then answered with the
            // value Confirm has at the moment it arrives.
            MessagingCenter.Subscribe<Page, AlertArguments>(this, Page.AlertSignalName, (page, args) =>
            {
                // Locked because the app's continuations run on pool threads (see above).
                lock (Alerts)
                    Alerts.Add(args.Title + ": " + args.Message);
                args.SetResult(Confirm);
            });
            // Every prompt is answered with the current Account, so changing Account switches the
            // user for the next sign-in.
            MessagingCenter.Subscribe<Page, PromptArguments>(this, Page.PromptSignalName, (page, args) => args.SetResult(Account));
        }

        public string Dir { get; }

        public string Account { get; set; }

        /// <summary>The button an alert is answered with: OK/Yes, or Cancel/No.</summary>
        public bool Confirm { get; set; } = true;

        public List<string> Alerts { get; } = new List<string>();

        /// <summary>The activity Start made.</summary>
        public MainActivity Activity { get; private set; }

        /// <summary>Starts the app as Android does: the application, then MainActivity, which loads a new App.</summary>
        public App Start()
        {
            // The application object is made with a zero handle and no ownership transfer, and
            // then its OnCreate runs.
            new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
            // Cleared so that the cast below returns the App that the new activity loads, not one
            // left from an earlier start.
            Application.Current = null;
            var activity = Activity = new MainActivity();
            // Create and then Start, as Android calls them.
            new Instrumentation().CallActivityOnCreate(activity, null);
            new Instrumentation().CallActivityOnStart(activity);
            return (App)Application.Current;
        }

        /// <summary>Shows the screen until a page of type T is on it, and returns that page.</summary>
        public async Task<T> Until<T>(Func<T, bool> condition = null, int seconds = 60) where T : Page
        {
            // Each poll calls Show, so pages get their Appearing events only while a test waits in
            // this method. A page that is never waited for here is never shown.
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var screen = Show();
                // Takes the first visible page of type T that meets the condition, with parents
                // coming before children.
                var page = screen.OfType<T>().FirstOrDefault(p => condition == null || condition(p));
                if (page != null)
                    return page;
                // The timeout message lists the visible page types and the alerts, so a failing
                // wait shows where the app stopped.
                if (DateTime.UtcNow > end)
                    throw new TimeoutException($"no {typeof(T).Name}; on screen: {string.Join(", ", screen.Select(p => p.GetType().Name))}; alerts: {string.Join(" | ", Alerts)}");
                await Task.Delay(50);
            }
        }

        /// <summary>
        /// Polls every 50 ms without calling Show, so it sends no Appearing events. When the time
        /// runs out it throws a TimeoutException with no message.
        /// </summary>
        public static async Task Until(Func<bool> condition, int seconds = 60)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > end)
                    throw new TimeoutException();
                await Task.Delay(50);
            }
        }

        private List<Page> Show()
        {
            // The screen is rebuilt from Application.Current's main page on each call, and is
            // empty while there is no main page.
            var screen = Visible(Application.Current?.MainPage).ToList();
            // Pages that left the screen get Disappearing before any new page appears, and are
            // dropped from the list. ToList takes a copy because the loop changes the list.
            foreach (var gone in _appeared.Where(p => !screen.Contains(p)).ToList())
            {
                _appeared.Remove(gone);
                gone.SendDisappearing();
            }
            foreach (var page in screen.Where(p => !_appeared.Contains(p)).ToList())
            {
                // Set before Appearing, as the platform enables a page before it shows it.
                page.IsPlatformEnabled = true;
                _appeared.Add(page);
                page.SendAppearing();
            }
            return screen;
        }

        /// <summary>
        /// Walks the page tree depth first: the page itself, then a master-detail page's flyout and
        /// detail, or a navigation page's current page. Any other page has no children here.
        /// </summary>
        private static IEnumerable<Page> Visible(Page page)
        {
            if (page == null)
                yield break;
            yield return page;
            var children = page is MasterDetailPage master ? new[] { master.Flyout, master.Detail }
                : page is NavigationPage navigation ? new[] { navigation.CurrentPage } : new Page[0];
            foreach (var child in children.SelectMany(Visible))
                yield return child;
        }

        /// <summary>
        /// A new user's way in: internal (or external) on the login page, the seeded organization, the
        /// first synchronization, until the menu and the home page are on screen.
        /// </summary>
        public async Task<MasterDetailView> SignInAsync(bool external = false, int seconds = 120)
        {
            var servers = ServersHost.Server;
            // A fresh start, followed by the organization choice. The wait for the menu is limited
            // to the given seconds.
            Start();
            return await ChooseOrganizationAsync(external, seconds);
        }

        /// <summary>From the login page: internal (or external), the seeded organization, until the sync opens the menu.</summary>
        public async Task<MasterDetailView> ChooseOrganizationAsync(bool external = false, int seconds = 120)
        {
            var login = await Until<LoginPage>();
            (external ? login.ViewModel.ExternalUserCommand : login.ViewModel.InternalUserCommand).Execute(null);
            // Waits until the organizations are loaded, because choosing one needs the list.
            var select = await Until<SelectOrganizationView>(p => p.ViewModel.Organizations != null);
            select.ViewModel.SelectedOrganization = select.ViewModel.Organizations.First();
            select.ViewModel.SelectOrganizationCommand.Execute(null);
            // The menu page appears only after the first synchronization has finished. A user who
            // never gets there makes this throw a TimeoutException.
            return await Until<MasterDetailView>(seconds: seconds);
        }

        public void Dispose()
        {
            // Both handlers are removed so that only a later phone's handlers answer alerts and
            // prompts.
            MessagingCenter.Unsubscribe<Page, AlertArguments>(this, Page.AlertSignalName);
            MessagingCenter.Unsubscribe<Page, PromptArguments>(this, Page.PromptSignalName);
        }
    }

    /// <summary>
    /// Where an async void handler (a page event's command) is started, as on the main thread: its
    /// continuations run inline, and what it throws is kept instead of ending the process.
    /// </summary>
    internal sealed class HandlerContext : System.Threading.SynchronizationContext
    {
        /// <summary>
        /// Holds the exception of the last callback that threw, or null if none did.
        /// </summary>
        public Exception Thrown { get; private set; }

        public bool Done { get; private set; }

        /// <summary>
        /// Runs each posted continuation at once on the posting thread instead of queueing it.
        /// </summary>
        public override void Post(System.Threading.SendOrPostCallback d, object state)
        {
            try
            {
                d(state);
            }
            catch (Exception exception)
            {
                Thrown = exception;
            }
        }

        /// <summary>
        /// Called when an async void method started under this context ends, so Done means the
        /// handler has finished.
        /// </summary>
        public override void OperationCompleted() => Done = true;
    }

    /// <summary>
    /// Shares the Views collection with ViewsJobTests, so the two classes never run at the same
    /// time.
    /// </summary>
    [Collection("Views")]
    public class ViewsAppTests
    {
        [Fact]
        public async Task AppOpensLoginThenSynchronizationThenTheMenuAsTheStoredStateSays()
        {
            using (var phone = new ViewsPhone())
            {
                // The pages are only opened here, not shown, so the synchronization page does not start a sync.
                var app = phone.Start();
                // Start returns before MainPage is set, so the test waits for it.
                await ViewsPhone.Until(() => app.MainPage != null);
                Assert.IsType<LoginPage>(((NavigationPage)app.MainPage).RootPage);

                // An organization was chosen: user details are stored and the app's tables made, no sync has finished yet.
                await App.Container.Get<ISynchronizationContext>().RegisterTables();
                var platform = App.Container.Get<ISynchronizationPlatform>();
                await platform.DatabaseConnection.CreateTableAsync<UserDetails>();
                await platform.DatabaseConnection.InsertAsync(new UserDetails { Id = Guid.NewGuid(), FullName = "Enumerator" });
                app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage != null);
                // A stored user with no finished sync opens the synchronization page as the main
                // page itself.
                Assert.IsType<SynchronizationPage>(app.MainPage);

                // A stored last-sync time, written with the invariant culture, sends the next
                // start to the menu with the home page as the detail's root.
                platform.ConfigurationService.SetConfiguration("LastSynchronized", DateTime.UtcNow.ToString(System.Globalization.CultureInfo.InvariantCulture));
                app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage != null);
                Assert.IsType<MainPage>(((NavigationPage)((MasterDetailView)app.MainPage).Detail).RootPage);
            }
        }

        [Fact]
        public async Task ActivityRecreatedWhileTheAppRunsLoadsTheRunningApp()
        {
            using (var phone = new ViewsPhone())
            {
                var servers = ServersHost.Server;
                var app = phone.Start();
                (await phone.Until<LoginPage>()).ViewModel.InternalUserCommand.Execute(null);
                // Stops at the organization choice, one page above the login page in the
                // navigation stack.
                await phone.Until<SelectOrganizationView>(p => p.ViewModel.Organizations != null);

                // Android destroys the activity and makes a new one; the process and the Forms app stay.
                var android = new Instrumentation();
                // Calls the lifecycle in Android's order: pause, save state, stop and destroy,
                // then create the new activity with the saved bundle, start it and resume it.
                android.CallActivityOnPause(phone.Activity);
                var state = new Android.OS.Bundle();
                android.CallActivityOnSaveInstanceState(phone.Activity, state);
                android.CallActivityOnStop(phone.Activity);
                android.CallActivityOnDestroy(phone.Activity);
                var activity = new MainActivity();
                android.CallActivityOnCreate(activity, state);
                android.CallActivityOnStart(activity);
                android.CallActivityOnResume(activity);

                // The new activity shows the app: the back key goes to its pages.
                activity.OnBackPressed();
                // Back is expected to pop the organization page rather than finish the activity,
                // and the Forms app must be the same object as before.
                Assert.False(activity.IsFinishing);
                Assert.Same(app, Application.Current);
                await phone.Until<LoginPage>();
            }
        }
    }
}

namespace TradeCensus.Tests
{
    [Collection("Views")]
    public class ViewsJobTests
    {
        /// <summary>
        /// The menu view model is reached through the master-detail page's flyout, which is a
        /// MenuPage.
        /// </summary>
        private static MenuViewModel Menu(MasterDetailView master) => ((MenuPage)master.Flyout).ViewModel;

        [Fact]
        public async Task NewInternalUserSelectsTheOrganizationAndTheFirstSyncOpensHome()
        {
            using (var phone = new ViewsPhone())
            {
                await phone.SignInAsync();
                // Alerts are stored as title, colon and message, so the success message is matched
                // at the end.
                Assert.Contains(phone.Alerts, a => a.EndsWith(Resources.SuccessfulSyncMessage));
                var home = await phone.Until<MainPage>(p => p.ViewModel.IsInitialized);
                Assert.False(home.ViewModel.HasNoInitialRequiredData);
                // The chosen organization's name is kept in the configuration.
                Assert.Equal("Trade Census", App.Container.Get<IConfigurationService>().GetConfiguration("Organization"));
            }
        }

        [Fact]
        public async Task ExternalUserSignsInToAnOrganizationOfTheSurveyApi()
        {
            using (var phone = new ViewsPhone("external@tradecensus.example"))
            {
                await phone.SignInAsync(external: true);
                // An external sign-in stores External as the enumerator type.
                Assert.Equal("External", App.Container.Get<IConfigurationService>().GetConfiguration(Constants.EnumeratorTypeKey));
                await phone.Until<MainPage>(p => p.ViewModel.IsInitialized);
            }
        }

        [Fact]
        public async Task ExternalUserLogsOutAndSignsInAgainInTheSameSession()
        {
            using (var phone = new ViewsPhone("external@tradecensus.example"))
            {
                var master = await phone.SignInAsync(external: true);
                // Once the menu has loaded, the bottom menu holds one item, the logout.
                await ViewsPhone.Until(() => Menu(master).BottomMenuItems.Count == 1);
                var logout = Menu(master).BottomMenuItems.Single();
                // Logs out with the confirmation accepted, then signs in again without a new app
                // start.
                logout.Command.Execute(logout.CommandParameter);

                await phone.ChooseOrganizationAsync(external: true);
                await phone.Until<MainPage>(p => p.ViewModel.IsInitialized, 120);
            }
        }

        [Fact]
        public async Task UserTheServerRefusesStaysOnTheOrganizationChoiceWithTheMessage()
        {
            using (var phone = new ViewsPhone("noroles@tradecensus.example"))
            {
                // A refused user never reaches the menu, so a sign-in limited to 5 seconds must
                // time out.
                await Assert.ThrowsAsync<TimeoutException>(() => phone.SignInAsync(seconds: 5));
                // Exactly one alert is expected, the refusal.
                Assert.Single(phone.Alerts);
                Assert.IsType<SelectOrganizationView>(((NavigationPage)Application.Current.MainPage).CurrentPage);
            }
        }

        [Fact]
        public async Task UserWithoutATerritoryStartingTheAppAgainGetsTheMessageAndHome()
        {
            using (var phone = new ViewsPhone("noterritory@tradecensus.example"))
            {
                // Without a territory, the first sign-in does not reach the menu and shows the
                // territory message.
                await Assert.ThrowsAsync<TimeoutException>(() => phone.SignInAsync(seconds: 5));
                Assert.Contains(phone.Alerts, a => a.EndsWith(Resources.UserTCTerritoryNotAssigned));

                // The chosen organization is kept, so the next start opens the synchronization page.
                var app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage is SynchronizationPage);
                // This context is current only while the synchronization page first appears. Async
                // void handlers started by Appearing capture it, so their exceptions are kept in
                // Thrown instead of ending the process.
                var handler = new HandlerContext();
                System.Threading.SynchronizationContext.SetSynchronizationContext(handler);
                await phone.Until<SynchronizationPage>();
                // Cleared again so that later continuations run on the pool.
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                await phone.Until<MainPage>(p => p.ViewModel.IsInitialized, 30);
                Assert.Null(handler.Thrown);
                // The message is shown on both starts, which makes two alerts in all.
                Assert.Equal(2, phone.Alerts.Count(a => a.EndsWith(Resources.UserTCTerritoryNotAssigned)));
            }
        }

        [Fact]
        public async Task HomeCountsTheSurveysAndSaysWhatIsNotImplemented()
        {
            using (var phone = new ViewsPhone())
            {
                await phone.SignInAsync();
                var home = await phone.Until<MainPage>(p => p.ViewModel.IsInitialized);
                // The rework counter is filled from the synchronized data, so the test waits for
                // it to reach 1.
                await ViewsPhone.Until(() => home.ViewModel.ReworkSurveyCounter == 1);
                Assert.Equal(0, home.ViewModel.DraftSurveyCounter);
                Assert.Equal(0, home.ViewModel.NumberOfSurveysToSync);
                Assert.True(home.ViewModel.HasProspects);

                // Submitted surveys are not implemented, and the command is expected to say so in
                // an alert.
                home.ViewModel.OpenSubmittedSurveysCommand.Execute(null);
                await ViewsPhone.Until(() => phone.Alerts.Any(a => a.Contains("Submitted surveys")));
            }
        }

        [Fact]
        public async Task HomeCountersRefreshWhileNoUserIsSignedIn()
        {
            using (var phone = new ViewsPhone())
            {
                var app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage != null);
                await App.Container.Get<ISynchronizationContext>().RegisterTables();
                // A home page made directly, with no signed-in user, once the tables exist.
                var home = new MainPage().ViewModel;
                var handler = new HandlerContext();
                System.Threading.SynchronizationContext.SetSynchronizationContext(handler);
                // The command runs under the handler context, so the end of its async void handler
                // sets Done, and any exception lands in Thrown.
                home.RefreshCountersCommand.Execute(null);
                System.Threading.SynchronizationContext.SetSynchronizationContext(null);
                await ViewsPhone.Until(() => handler.Done);
                Assert.Null(handler.Thrown);
            }
        }

        [Fact]
        public async Task MenuShowsUserOrganizationLastSyncTheItemsOfThePageAndLogout()
        {
            using (var phone = new ViewsPhone())
            {
                var master = await phone.SignInAsync();
                var menu = Menu(master);
                // While home is showing, the menu has the user name line and a single item, the
                // synchronization page.
                await ViewsPhone.Until(() => menu.Username == "Logged in as: Esther Enumerator" && menu.MenuItems.Count == 1);
                Assert.Equal("Trade Census", menu.OrganizationName);
                Assert.StartsWith("Last sync: ", menu.LastSynchronized);
                Assert.Equal(typeof(SynchronizationPage), menu.MenuItems.Single().PageType);
                Assert.Equal(Resources.SliderMenuLogout, menu.BottomMenuItems.Single().Text);

                (await phone.Until<MainPage>()).ViewModel.OpenDraftSurveysCommand.Execute(null);
                await phone.Until<DraftSurveyPage>();
                // Leaving home adds a menu item that leads back to it.
                await ViewsPhone.Until(() => menu.MenuItems.Any(i => i.PageType == typeof(MainPage)));
            }
        }

        [Fact]
        public async Task FourTapsOnTheMenuTitleExportTheDatabasesAndFiles()
        {
            using (var phone = new ViewsPhone())
            {
                var menu = Menu(await phone.SignInAsync());
                // Three taps are not enough: no Download folder exists in the device folder yet.
                for (var tap = 0; tap < 3; tap++)
                    menu.ExportCommand.Execute(null);
                Assert.False(Directory.Exists(Path.Combine(phone.Dir, "Download")));

                // The fourth tap exports into one new folder under Download, which holds a file
                // whose name starts with TradeCensus.
                menu.ExportCommand.Execute(null);
                await ViewsPhone.Until(() => phone.Alerts.Any(a => a.StartsWith("Database exported")));
                var export = Directory.GetDirectories(Path.Combine(phone.Dir, "Download")).Single();
                Assert.Contains(Directory.GetFiles(export), f => Path.GetFileName(f).StartsWith("TradeCensus"));
            }
        }

        [Fact]
        public async Task AccomplishmentsShowTheUsersCountsAndRatios()
        {
            using (var phone = new ViewsPhone())
            {
                await phone.SignInAsync();
                (await phone.Until<MainPage>()).ViewModel.OpenAccomplishmentsCommand.Execute(null);
                var page = await phone.Until<AccomplishmentsPage>(p => p.ViewModel.ShowRequiredOutletsAndRatio);
                // 9 approved out of the 9 + 1 approved or rejected surveys is 90 percent. Counting
                // the 2 pending as well would give 75.
                Assert.Equal(9, page.ViewModel.ApprovedSurveyCount);
                Assert.Equal(1, page.ViewModel.RejectedSurveyCount);
                Assert.Equal(2, page.ViewModel.PendingApprovalSurveyCount);
                Assert.Equal(90, page.ViewModel.QualityRatio);
                Assert.Equal(3, page.ViewModel.RequiredOutlets);
            }
        }

        [Fact]
        public async Task StartAfterAnUpgradeAppliesTheDatabaseUpdatesOnce()
        {
            using (var phone = new ViewsPhone())
            {
                var servers = ServersHost.Server;
                var app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage != null);

                // Data of an older build (before 1.1.0, so its user is signed out too) that lacks an update.
                var database = App.Container.Get<ISynchronizationPlatform>().DatabaseConnection;
                // Removes every record of applied database updates and the table one of them
                // makes, then sets the stored version below 1.1.0.
                await database.ExecuteAsync("DELETE FROM DbUpdate");
                await database.ExecuteAsync("DROP TABLE IF EXISTS PictureSyncItem");
                await App.Container.Get<IVersioningService>().SetVersionAsync("1.0.0");
                // The restart applies the missing update again, which recreates the table.
                app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage != null);
                Assert.Equal(1, await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM sqlite_master WHERE name = 'PictureSyncItem'"));

                // After the table is dropped again, the next start must not recreate it, because
                // the update is now recorded as applied.
                await database.ExecuteAsync("DROP TABLE PictureSyncItem");
                app = phone.Start();
                await ViewsPhone.Until(() => app.MainPage != null);
                Assert.Equal(0, await database.ExecuteScalarAsync<int>("SELECT COUNT(*) FROM sqlite_master WHERE name = 'PictureSyncItem'"));
            }
        }

        [Fact]
        public async Task LaterSyncFromHomeUploadsTheQueueAndSendsTheSyncLog()
        {
            using (var phone = new ViewsPhone())
            {
                var master = await phone.SignInAsync();
                // The number of sync logs on the server before this sync, for the comparison
                // afterwards.
                var logs = ServersHost.Server.Crm.Set("hsem_synclogs").Count;
                // The first sync ends by queuing the recalculated accomplishment; this sync uploads it.
                var database = App.Container.Get<ISynchronizationPlatform>().DatabaseConnection;
                // The Ids of the operations still queued after the first sync.
                var queued = await database.QueryScalarsAsync<string>("SELECT Id FROM Operation");
                Assert.NotEmpty(queued);
                (await phone.Until<MainPage>(p => p.ViewModel.IsInitialized)).ViewModel.SyncCommand.Execute(null);
                await phone.Until<SynchronizationPage>();
                // A completed sync replaces the menu page with a new one, so the wait is for a
                // page other than master.
                await phone.Until<MasterDetailView>(p => p != master, 120);
                Assert.True(ServersHost.Server.Crm.Set("hsem_synclogs").Count > logs);
                // None of the operations queued earlier may remain, which shows the sync uploaded
                // and removed them.
                Assert.Empty((await database.QueryScalarsAsync<string>("SELECT Id FROM Operation")).Intersect(queued));
            }
        }

        [Fact]
        public async Task LogoutResetsTheDeviceAndTheNextUserGetsTheirOwnJobs()
        {
            using (var phone = new ViewsPhone())
            {
                var master = await phone.SignInAsync();
                await ViewsPhone.Until(() => Menu(master).BottomMenuItems.Count == 1);
                var logout = Menu(master).BottomMenuItems.Single();

                // Answering No keeps the user in.
                phone.Confirm = false;
                logout.Command.Execute(logout.CommandParameter);
                // The logout page opens either way. With No it returns to a new menu, and the
                // organization stays configured.
                await phone.Until<LogoutPage>();
                await phone.Until<MasterDetailView>(p => p != master);
                Assert.True(App.Container.Get<IConfigurationService>().HasConfiguration("Organization"));

                phone.Confirm = true;
                logout.Command.Execute(logout.CommandParameter);
                // With Yes the login page returns, the organization setting is removed and no
                // synchronization jobs are left.
                await phone.Until<LoginPage>();
                Assert.Contains(phone.Alerts, a => a.StartsWith(Resources.LogoutCommandConfirmationTitle));
                Assert.False(App.Container.Get<IConfigurationService>().HasConfiguration("Organization"));
                Assert.Empty(App.Container.Get<ISynchronizationContext>().Jobs);

                // The next prompt answers with the back checker's account, whose home page must be
                // in back-checker mode.
                phone.Account = "backchecker@tradecensus.example";
                await phone.ChooseOrganizationAsync();
                await phone.Until<MainPage>(p => p.ViewModel.IsBackChecker);
            }
        }
    }
}
