/*
 * Runs the survey screens' view models against a real Ninject container and a SQLite store, with
 * dialogs, navigation, analytics and image handling replaced by recording proxies. SurveysKit
 * builds the kernel from the app's DependencyContainer plus itself as a module. It creates the
 * tables, seeds a user, a five-question template and two options, and hands out view models that
 * are initialized and loaded the way their pages get them. Each test steps a view model through
 * its commands and polls with SurveysKit.Until until the asynchronous work has caught up. It then
 * checks the recorded calls and the stored rows.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Threading;
using System;
using Ninject.Modules;
using Ninject.Parameters;
using Ninject;
using Plugin.Geolocator.Abstractions;
using SQLite;
using Talnerex.SEM.Platform;
using Talnerex.SEM.SharePoint.Platform;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization.Operations;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Events;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Xamarin.Forms;
using Xunit;
using SurveyStatus = Talnerex.TradeCensus.Mobile.Models.Enums.Survey.StatusCode;
using BackCheckStatus = Talnerex.TradeCensus.Mobile.Models.Enums.Survey.BackCheckStatusCode;
using IDialogService = Talnerex.TradeCensus.Mobile.Services.Interfaces.IDialogService;
using QuestionVisibility = Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestion.QuestionVisibility;

namespace TradeCensus.Tests
{
    /// <summary>
    /// Each test starts its own SurveysKit inside a using block, so each test has its own store and
    /// its own recorders.
    /// </summary>
    public class SurveysTests
    {
        /// <summary>What SurveyInitPage's Continue stores before it opens SurveyPage.</summary>
        private static async Task<Survey> NewStoredSurveyAsync(SurveysKit kit)
        {
            var surveyService = kit.Kernel.Get<ISurveyService>();
            var survey = await surveyService.InitializeNewSurvey();
            // The initialization page refuses to store a survey that has no name (see the first
            // test). On submit, this name also comes back as one of the stored metadata values.
            survey.Name = "Kiosk Centraal";
            await surveyService.SaveSurveyAsync(survey, survey.Template.Questions, false);
            return survey;
        }

        /// <summary>
        /// The current question is read only after loading, so this waits for it to be set rather
        /// than trusting that Get has finished. Until fails the test if it is never set.
        /// </summary>
        private static async Task<SurveyPageViewModel> OpenAsync(SurveysKit kit, object parameter)
        {
            var vm = kit.Get<SurveyPageViewModel>(parameter);
            await SurveysKit.Until(() => vm.CurrentSurveyQuestion != null);
            return vm;
        }

        /// <summary>
        /// The question is captured before Next, so the wait ends on any change of the current
        /// question. If Next is refused, for example over a missing mandatory answer, the question
        /// never changes and Until fails the test.
        /// </summary>
        private static async Task NextAsync(SurveyPageViewModel vm)
        {
            var question = vm.CurrentSurveyQuestion;
            vm.NextCommand.Execute(null);
            await SurveysKit.Until(() => vm.CurrentSurveyQuestion != question);
        }

        [Fact]
        public async Task CreateSurveyNeedsTheOutletNameAndTakesTheMapTap()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var vm = kit.Get<SurveyInitializationViewModel>();
                await SurveysKit.Until(() => vm.SurveyReference != null);
                // None of the kit's five template questions is of type SurveyComplete, so this
                // last question comes from the survey's initialization.
                Assert.Equal(SurveyAnswerType.SurveyComplete, vm.SurveyReference.Template.Questions.Last().AnswerType);

                // Continue without an outlet name must show the message and leave nothing stored
                // for the survey.
                vm.ContinueWithSurvey();
                Assert.True(vm.ShowNoAccountNameMessage);
                Assert.Null(await kit.StoredSurveyAsync(vm.SurveyReference));

                // A map tap overrides the position: the latitude 52.1 and longitude 4.3 of the tap
                // are expected in the survey's override fields.
                vm.TapCommand.Execute(new MapTapEventArgs { Position = new Xamarin.Forms.Maps.Position(52.1, 4.3) });
                Assert.Equal(52.1, vm.SurveyReference.LatitudeOverride);
                Assert.Equal(4.3, vm.SurveyReference.LongitudeOverride);
            }
        }

        [Fact]
        public async Task TakeSurveyShowsTheDependentQuestionChecksMandatoryAnswersAndSubmits()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var survey = await NewStoredSurveyAsync(kit);
                var vm = await OpenAsync(kit, survey);
                // The dependent question stays out of the list until its option is chosen, so the
                // first three are the choice, number and picture questions.
                Assert.Equal(new[] { kit.Choice.Id, kit.Number.Id, kit.Picture.Id }, vm.SurveyQuestions.Take(3).Select(q => q.Id));

                // Next with no option chosen keeps the choice question and sets its mandatory
                // warning.
                vm.NextCommand.Execute(null);
                await SurveysKit.Until(() => vm.CurrentSurveyQuestion.ShowMandatoryQuestionMessage);
                // Choosing Kiosk makes the dependent question visible, so the next step lands on
                // it instead of on the number question.
                vm.SelectOption(vm.CurrentSurveyQuestion.SurveyQuestionOptions.Single(o => o.Id == kit.Kiosk.Id));
                await NextAsync(vm);
                Assert.Equal(kit.Dependent.Id, vm.CurrentSurveyQuestion.Id);
                vm.CurrentSurveyQuestion.Answer.StringValue = "Mrs Jansen";
                await NextAsync(vm);
                vm.CurrentSurveyQuestion.Answer.StringValue = "4";
                await NextAsync(vm);
                Assert.True(vm.IsPictureQuestion);

                // Submitting with the picture missing goes back to it with the warning.
                vm.SubmitCommand.Execute(null);
                await SurveysKit.Until(() => vm.CurrentSurveyQuestion.ShowMandatoryQuestionMessage);
                // The dialog proxy records each call as its method name and joined arguments, so
                // the validation message is looked for inside the recorded text.
                Assert.Contains(kit.DialogCalls.Calls, c => c.Contains(Talnerex.TradeCensus.Mobile.Resources.Resources.SubmitSurveyValidationOpenMandatoryQuestionsMessage));
            }
        }

        [Fact]
        public async Task ResumedSurveyTakesThePictureAndSubmitsWithItsMetadata()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var survey = await NewStoredSurveyAsync(kit);
                var vm = await OpenAsync(kit, survey);
                // This answers the three questions before the picture: Kiosk for the choice, a
                // name for the dependent question and 4 for the employees.
                vm.SelectOption(vm.CurrentSurveyQuestion.SurveyQuestionOptions.Single(o => o.Id == kit.Kiosk.Id));
                await NextAsync(vm);
                vm.CurrentSurveyQuestion.Answer.StringValue = "Mrs Jansen";
                await NextAsync(vm);
                vm.CurrentSurveyQuestion.Answer.StringValue = "4";
                await NextAsync(vm);

                // The app was ended at the picture question; the home page reopens the survey from the store.
                var stored = await kit.Kernel.Get<ISurveyService>().GetSurveyById(survey.Id);
                // The image manager proxy returns the bytes it is given, so these three bytes
                // become the picture unchanged.
                var image = new byte[] { 1, 2, 3 };
                // Resuming names the question by its Id as a string and carries the image taken
                // for it.
                vm = await OpenAsync(kit, new ResumeSurveyContainer { Survey = stored, QuestionId = kit.Picture.Id.ToString(), ImageData = image });
                Assert.Equal(kit.Picture.Id, vm.CurrentSurveyQuestion.Id);
                // The text put in StringValue before the restart is expected back from the store
                // as the free-text answer.
                Assert.Contains(vm.SurveyQuestions, q => q.Id == kit.Dependent.Id && q.Answer.FreeTextAnswer == "Mrs Jansen");
                await SurveysKit.Until(() => vm.HasPicture);
                await NextAsync(vm);

                vm.SubmitCommand.Execute(null);
                // Submission ends with PopToRootAsync, which the navigation proxy records as
                // "PopToRootAsync:" because the joined list of no arguments is empty.
                await SurveysKit.Until(() => kit.NavigationCalls.Calls.Contains("PopToRootAsync:"));
                Assert.Equal(SurveyStatus.Submitted, (await kit.StoredSurveyAsync(survey)).StatusCode);
                var answers = await kit.DatabaseConnection.Table<SurveyQuestionAnswer>().Where(a => a.SurveyId == survey.Id).ToListAsync();
                // There is one answer row for each of the four survey questions. The back-check
                // question and the completion question are left out of this count.
                Assert.Equal(4, answers.Count(a => a.QuestionId == kit.Choice.Id || a.QuestionId == kit.Dependent.Id || a.QuestionId == kit.Number.Id || a.QuestionId == kit.Picture.Id));
                // The whole-number answer typed as the text 4 is stored as the integer 4.
                Assert.Equal(4, answers.Single(a => a.QuestionId == kit.Number.Id).IntegerAnswer);
                // Exactly one file row is expected, the picture, and the picture answer refers to
                // it by FileId.
                var file = (await kit.DatabaseConnection.Table<Talnerex.SEM.SharePoint.Models.File>().ToListAsync()).Single();
                Assert.Equal(file.Id, answers.Single(a => a.QuestionId == kit.Picture.Id).FileId);
                var metadata = await kit.DatabaseConnection.Table<Talnerex.SEM.SharePoint.Models.Metadata>().ToListAsync();
                Assert.Contains(metadata, m => m.Value == "Kiosk Centraal");
                // Submitting a new survey queues a Create operation for it.
                Assert.Contains(await kit.DatabaseConnection.Table<Operation>().ToListAsync(), o => o.Type == OperationType.Create && o.ContentId == survey.Id);
            }
        }

        [Fact]
        public async Task ChangingTheOptionDropsTheDependentQuestionAndItsAnswer()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var vm = await OpenAsync(kit, await NewStoredSurveyAsync(kit));
                vm.SelectOption(vm.CurrentSurveyQuestion.SurveyQuestionOptions.Single(o => o.Id == kit.Kiosk.Id));
                await NextAsync(vm);
                vm.CurrentSurveyQuestion.Answer.StringValue = "Mrs Jansen";
                await NextAsync(vm);
                // This takes two steps back: from the number question to the dependent one, then
                // to the choice question.
                vm.PreviousCommand.Execute(null);
                vm.PreviousCommand.Execute(null);

                // Switching to Shop hides the dependent question. The test expects it to be
                // removed from the list and its saved answer deleted from the store, not just
                // hidden.
                vm.SelectOption(vm.CurrentSurveyQuestion.SurveyQuestionOptions.Single(o => o.Id == kit.Shop.Id));
                await NextAsync(vm);
                Assert.Equal(kit.Number.Id, vm.CurrentSurveyQuestion.Id);
                Assert.DoesNotContain(vm.SurveyQuestions, q => q.Id == kit.Dependent.Id);
                Assert.False(await kit.DatabaseConnection.Table<SurveyQuestionAnswer>().Where(a => a.QuestionId == kit.Dependent.Id).CountAsync() > 0);
            }
        }

        [Fact]
        public async Task ClearedOptionSearchListsEveryOptionAgain()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var vm = await OpenAsync(kit, await NewStoredSurveyAsync(kit));
                var choice = vm.CurrentSurveyQuestion;
                // Filtering and then clearing with null must bring back both options, Kiosk and
                // Shop.
                choice.SearchText = "kio";
                choice.SearchText = null;
                Assert.Equal(2, choice.SurveyQuestionOptionsFilterable.Count());
                // A question without options takes the search text the page binds to it as well.
                vm.SurveyQuestions.Single(q => q.Id == kit.Number.Id).SearchText = "4";
            }
        }

        [Fact]
        public async Task AbandonedSurveyIsStoredAsAbandoned()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var survey = await NewStoredSurveyAsync(kit);
                var vm = await OpenAsync(kit, survey);
                // Abandon returns to the root page and stores the survey with status Abandoned.
                vm.AbandonCommand.Execute(null);
                await SurveysKit.Until(() => kit.NavigationCalls.Calls.Contains("PopToRootAsync:"));
                Assert.Equal(SurveyStatus.Abandoned, (await kit.StoredSurveyAsync(survey)).StatusCode);
            }
        }

        [Fact]
        public async Task PrefilledListHasTheProspectsWithoutSurveyNearestFirstAndSearches()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                var far = new Prospect { Name = "Far Shop", City = "Utrecht", Latitude = 52.09, Longitude = 5.12 };
                var near = new Prospect { Name = "Near Kiosk", City = "Amsterdam", Latitude = 52.36, Longitude = 4.90 };
                var done = new Prospect { Name = "Done", Latitude = 52.37, Longitude = 4.89 };
                // All three are new prospects. Only Done gets a survey below, which should keep it
                // out of the list.
                foreach (var prospect in new[] { far, near, done })
                    prospect.StatusCode = Talnerex.TradeCensus.Mobile.Models.Enums.Prospect.StatusCode.New;
                await kit.DatabaseConnection.InsertAllAsync(new[] { far, near, done });
                await kit.DatabaseConnection.InsertAsync(new Survey { Name = "Done", ProspectId = done.Id, TemplateId = kit.Template.Id });

                var vm = kit.Get<PrefilledSurveyPageViewModel>();
                await SurveysKit.Until(() => vm.ProspectSurveys.Count == 2);
                // The kit reports 52.37, 4.89 as the device position. Near Kiosk lies 0.01 from it
                // on each axis and Far Shop lies 0.28 and 0.23, so the expected order puts Near
                // Kiosk first.
                Assert.Equal(new[] { "Near Kiosk", "Far Shop" }, vm.ProspectSurveys.Select(p => p.Name));
                Assert.True(vm.MessageOnProspectSurveysAvailable);
                // The lowercase text matches the city Utrecht, so the search is expected to ignore
                // case and to look at the city as well as the name.
                vm.SearchText = "utrecht";
                Assert.Equal("Far Shop", vm.ProspectSurveysFiltered.Single().Name);
            }
        }

        [Fact]
        public async Task DraftAndReworkListsShowTheirSurveysNewestFirst()
        {
            using (var kit = await SurveysKit.StartAsync())
            {
                // This is a 100-character comment, which the rework list is expected to cut to 75
                // characters.
                var comment = new string('x', 100);
                // The rows are two drafts a day apart, one submitted survey and one rejected
                // survey. The draft list must take only the drafts, newest first, and the rework
                // list only the rejected one.
                await kit.DatabaseConnection.InsertAllAsync(new[]
                {
                    new Survey { Name = "Old draft", StatusCode = SurveyStatus.Draft, CreatedOn = DateTime.Now.AddDays(-1) },
                    new Survey { Name = "New draft", StatusCode = SurveyStatus.Draft, CreatedOn = DateTime.Now },
                    new Survey { Name = "Sent", StatusCode = SurveyStatus.Submitted },
                    new Survey { Name = "Redo", StatusCode = SurveyStatus.Rejected, Comments = comment }
                });

                var drafts = kit.Get<DraftSurveyPageViewModel>();
                await SurveysKit.Until(() => drafts.DraftSurveys.Count == 2);
                Assert.Equal(new[] { "New draft", "Old draft" }, drafts.DraftSurveys.Select(s => s.Name));
                // The last draft is flagged as the last entry, and the message for available
                // drafts is on.
                Assert.True(drafts.DraftSurveys.Last().IsLastEntry && drafts.MessageOnDraftSurveysAvailable);

                // Reloaded after the drafts are gone, the list says it has none.
                await kit.DatabaseConnection.Table<Survey>().DeleteAsync(s => s.StatusCode == SurveyStatus.Draft);
                // LoadView reads the store again. Get already called it once when the view model
                // was made.
                drafts.LoadView();
                await SurveysKit.Until(() => drafts.MessageOnNoDraftSurvey && !drafts.MessageOnDraftSurveysAvailable);

                var rework = kit.Get<ReworkSurveyPageViewModel>();
                await SurveysKit.Until(() => rework.ReworkSurveys.Count == 1);
                Assert.Equal(75, rework.ReworkSurveys.Single().Comments.Length);
            }
        }

        [Fact]
        public async Task BackCheckerSeesPendingSurveysTheOutletContactAndOnlyBackCheckQuestions()
        {
            using (var kit = await SurveysKit.StartAsync(TradeCensusRole.BackChecker))
            {
                // These are the outlet's contact fields that the contact page should turn into
                // three lines.
                var prospect = new Prospect { Name = "Kiosk", FirstName = "Anna", LastName = "Jansen", MobilePhone = "0612345678", EmailAddress = "anna@kiosk.example" };
                var pending = new Survey { Name = "Kiosk", ProspectId = prospect.Id, TemplateId = kit.Template.Id, StatusCode = SurveyStatus.Submitted, BackCheckStatus = BackCheckStatus.Pending };
                await kit.DatabaseConnection.InsertAsync(prospect);
                // Only the submitted survey with a pending back check should be listed, because
                // the other one's back-check status is Draft.
                await kit.DatabaseConnection.InsertAllAsync(new[] { pending, new Survey { Name = "Other", BackCheckStatus = BackCheckStatus.Draft } });

                var list = kit.Get<BackCheckSurveyPageViewModel>();
                await SurveysKit.Until(() => list.BackCheckSurveys.Count == 1 && list.MessageOnBackCheckSurveysAvailable);

                // The contact page takes the listed survey and shows the first and last name
                // joined by a space, the mobile number and the e-mail address, in that order.
                var contact = kit.Get<ContactInformationPageViewModel>(list.BackCheckSurveys.Single());
                await SurveysKit.Until(() => contact.ContactDetails.Count == 3);
                Assert.Equal(new[] { "Anna Jansen", "0612345678", "anna@kiosk.example" }, contact.ContactDetails);

                // The home page moves a started back check to Draft; abandoning it returns it to the queue.
                pending.BackCheckStatus = BackCheckStatus.Draft;
                // The change to Draft is made only on the object in memory. The stored row still
                // says Pending.
                var vm = await OpenAsync(kit, pending);
                // A back checker gets only the questions marked for back checking, apart from the
                // completion question.
                Assert.Equal(new[] { kit.BackCheck.Id }, vm.SurveyQuestions.Where(q => q.AnswerType != SurveyAnswerType.SurveyComplete).Select(q => q.Id));
                vm.AbandonCommand.Execute(null);
                await SurveysKit.Until(() => kit.NavigationCalls.Calls.Contains("PopToRootAsync:"));
                // Abandoning a back check puts Pending back in the store instead of setting the
                // survey to Abandoned.
                Assert.Equal(BackCheckStatus.Pending, (await kit.StoredSurveyAsync(pending)).BackCheckStatus);
            }
        }

        [Fact]
        public async Task BackCheckSubmitUpdatesTheDownloadedAnswerAndLeavesThePendingQueue()
        {
            using (var kit = await SurveysKit.StartAsync(TradeCensusRole.BackChecker))
            {
                // This survey was already submitted and resubmitted once, and is waiting for its
                // back check.
                var survey = new Survey { Name = "Kiosk", TemplateId = kit.Template.Id, StatusCode = SurveyStatus.Submitted, ResubmissionCounter = 1, BackCheckStatus = BackCheckStatus.Pending };
                // An answer to the back-check question as it comes from the server, dated two days
                // back.
                var downloaded = new SurveyQuestionAnswer { SurveyId = survey.Id, QuestionId = kit.BackCheck.Id, AnswerType = SurveyAnswerType.FreeText, FreeTextAnswer = "yes", StringValue = "yes", CreatedOn = DateTime.Now.AddDays(-2) };
                await kit.DatabaseConnection.InsertAsync(survey);
                await kit.DatabaseConnection.InsertAsync(downloaded);

                var vm = await OpenAsync(kit, survey);
                // The back-check question is optional and already answered, so Next moves on at
                // once.
                await NextAsync(vm);
                vm.SubmitCommand.Execute(null);
                await SurveysKit.Until(() => kit.NavigationCalls.Calls.Contains("PopToRootAsync:"));
                var operations = await kit.DatabaseConnection.Table<Operation>().ToListAsync();
                // The existing answer is queued as an Update, not created anew.
                Assert.Equal(OperationType.Update, operations.Single(o => o.ContentId == downloaded.Id).Type);
                var surveyUpdate = operations.Single(o => o.ContentId == survey.Id);
                Assert.Equal(OperationType.Update, surveyUpdate.Type);
                // The queued content is the survey as JSON. After a back-check submit, its
                // back-check status is expected to be Draft.
                Assert.Equal(BackCheckStatus.Draft, Newtonsoft.Json.JsonConvert.DeserializeObject<Survey>(surveyUpdate.Content).BackCheckStatus);
            }
        }
    }

    /// <summary>Answers every call of the interface it stands for: confirmations yes, resizes the image unchanged; records the calls.</summary>
    public class SurveysRecorder : DispatchProxy
    {
        /// <summary>
        /// Every call is kept in order as the method name, a colon and the arguments' ToString
        /// values joined by "|". A null argument gives an empty entry.
        /// </summary>
        public readonly List<string> Calls = new List<string>();

        /// <summary>
        /// DispatchProxy.Create returns an object that implements T and is also a SurveysRecorder.
        /// The same object is therefore handed out twice: as T for the code being tested and as the
        /// recorder for the asserts.
        /// </summary>
        public static T Create<T>(out SurveysRecorder recorder)
        {
            var proxy = DispatchProxy.Create<T, SurveysRecorder>();
            recorder = (SurveysRecorder)(object)proxy;
            return proxy;
        }

        /// <summary>
        /// Records the call under a lock on the list itself, then picks a return value from the
        /// method's return type alone.
        /// </summary>
        protected override object Invoke(MethodInfo method, object[] args)
        {
            lock (Calls)
                Calls.Add(method.Name + ":" + string.Join("|", args.Select(a => a?.ToString())));
            // Task<bool> answers true, so every confirmation is accepted.
            if (method.ReturnType == typeof(Task<bool>)) return Task.FromResult(true);
            // Task<byte[]> echoes the first argument, so an image call returns its input
            // unchanged.
            if (method.ReturnType == typeof(Task<byte[]>)) return Task.FromResult((byte[])args[0]);
            if (method.ReturnType == typeof(Task)) return Task.CompletedTask;
            // Any other return type gets its default: a zeroed value for value types, and null for
            // reference types and void.
            return method.ReturnType.IsValueType && method.ReturnType != typeof(void) ? Activator.CreateInstance(method.ReturnType) : null;
        }
    }

    /// <summary>
    /// The app's container over one SQLite file for both databases, with an external user of a territory
    /// (enumerator or back checker) and a template: a choice question whose option Kiosk unlocks a free-text
    /// question, a number question, a picture question and an optional back-check question.
    /// </summary>
    internal sealed class SurveysKit : NinjectModule, IGeolocator, IDisposable
    {
        /// <summary>
        /// This one instance is bound in Load as synchronization platform, document platform and
        /// configuration service, so every service in the container shares its store and settings.
        /// </summary>
        private readonly SemPlatform _platform = new SemPlatform("enumerator@tradecensus.example");
        /// <summary>
        /// Get passes this navigation proxy to every view model as its navigation argument, and its
        /// calls land in NavigationCalls.
        /// </summary>
        private readonly INavigation _navigation;

        public SurveysKit()
        {
            // The recorders are taken out of the proxies so that tests can read the dialog and
            // navigation calls.
            Dialogs = SurveysRecorder.Create<IDialogService>(out DialogCalls);
            _navigation = SurveysRecorder.Create<INavigation>(out NavigationCalls);
        }

        public readonly SurveysRecorder DialogCalls, NavigationCalls;
        public IDialogService Dialogs { get; }
        public IKernel Kernel { get; private set; }
        public ExternalUser User { get; private set; }
        public TradeCensusSurveyTemplate Template { get; } = new TradeCensusSurveyTemplate { Name = "Outlets", RequiresGeolocation = false };
        /// <summary>
        /// StartAsync fills these in; they stay null until then.
        /// </summary>
        public SurveyQuestion Choice, Dependent, Number, Picture, BackCheck;
        public SurveyQuestionOption Kiosk, Shop;

        public SQLiteAsyncConnection DatabaseConnection => _platform.DatabaseConnection;
#pragma warning disable 67
        /// <summary>
        /// IGeolocator requires this event, but the kit never raises it, so the unused-event
        /// warning is switched off around it.
        /// </summary>
        public event EventHandler<PositionErrorEventArgs> PositionError;
#pragma warning restore 67
        /// <summary>
        /// Every position request is answered at once with the same fixed point, and the timeout,
        /// token and heading flag are ignored.
        /// </summary>
        public Task<Position> GetPositionAsync(int timeoutMilliseconds = Timeout.Infinite, CancellationToken? token = null, bool includeHeading = false)
            => Task.FromResult(new Position { Latitude = 52.37, Longitude = 4.89 });

        /// <summary>
        /// Ninject calls Load while the kernel is built in StartAsync, after the constructor has
        /// made the proxies bound here.
        /// </summary>
        public override void Load()
        {
            Bind<ISynchronizationPlatform>().ToConstant(_platform);
            Bind<IDocumentPlatform>().ToConstant(_platform);
            Bind<IConfigurationService>().ToConstant(_platform);
            Bind<IGeolocator>().ToConstant(this);
            Bind<IDialogService>().ToConstant(Dialogs);
            // The recorders of the analytics and image-manager proxies are discarded. These
            // proxies only supply SurveysRecorder's default answers.
            Bind<IAnalyticsService>().ToConstant(SurveysRecorder.Create<IAnalyticsService>(out _));
            Bind<IImageManager>().ToConstant(SurveysRecorder.Create<IImageManager>(out _));
        }

        /// <summary>
        /// Sets up the synchronization and document contexts, creates the option and external-user
        /// tables before seed rows go into them, then seeds the configuration, the user, an
        /// accomplishment, the template, the questions and the options.
        /// </summary>
        public static async Task<SurveysKit> StartAsync(TradeCensusRole role = TradeCensusRole.Enumerator)
        {
            var kit = new SurveysKit();
            // The kernel is built from the app's module and the kit as a second module, and the
            // kit's Load runs here.
            kit.Kernel = new StandardKernel(new DependencyContainer(), kit);
            var context = kit.Kernel.Get<ISynchronizationContext>();
            await context.OperationQueue.InitializeAsync();
            await context.RegisterTables();
            await context.RegisterTypes();
            await kit.Kernel.Get<IDocumentContext>().InitializeAsync();
            var db = kit.DatabaseConnection;
            await db.CreateTablesAsync(CreateFlags.None, typeof(SurveyQuestionOption), typeof(ExternalUser));

            kit._platform.SetConfiguration(Constants.EnumeratorTypeKey, "External");
            // The role is stored as its int value: Enumerator unless a test asks for a back
            // checker.
            kit.User = new ExternalUser { EnumeratorId = "enumerator@tradecensus.example", FirstName = "En", LastName = "Umerator", TradeCensusTerritoryId = Guid.NewGuid(), TradeCensusRole = (int)role };
            await db.InsertAsync(kit.User);
            await db.InsertAsync(new Accomplishment { Name = "A", ExternalUserId = kit.User.Id });
            await db.InsertAsync(kit.Template);

            // Indexes 1 to 5 set the questions' order in the template.
            kit.Choice = kit.Question(1, SurveyAnswerType.MultipleOptions, "Outlet type?");
            kit.Kiosk = new SurveyQuestionOption { SurveyQuestionId = kit.Choice.Id, Name = "1", Value = "Kiosk" };
            kit.Shop = new SurveyQuestionOption { SurveyQuestionId = kit.Choice.Id, Name = "2", Value = "Shop" };
            kit.Dependent = kit.Question(2, SurveyAnswerType.FreeText, "Kiosk owner?");
            // The dependent question is meant to show only while the preceding choice question has
            // the Kiosk option selected.
            kit.Dependent.QuestionVisibility = QuestionVisibility.DependentOnPreciding;
            kit.Dependent.PrecedingQuestionId = kit.Choice.Id;
            kit.Dependent.ShowForSelectedOption = kit.Kiosk.Id;
            kit.Number = kit.Question(3, SurveyAnswerType.WholeNumber, "Employees?");
            kit.Picture = kit.Question(4, SurveyAnswerType.Picture, "Shop front");
            kit.BackCheck = kit.Question(5, SurveyAnswerType.FreeText, "Was the outlet visited?");
            // This is the only question marked for back checking. It is optional, so a back
            // checker can pass it without an answer.
            kit.BackCheck.IsForBackChecking = true;
            kit.BackCheck.IsMandatory = false;
            await db.InsertAllAsync(new[] { kit.Choice, kit.Dependent, kit.Number, kit.Picture, kit.BackCheck });
            await db.InsertAllAsync(new[] { kit.Kiosk, kit.Shop });
            return kit;
        }

        /// <summary>
        /// Every question starts mandatory and always visible. StartAsync changes this afterwards
        /// for the dependent and back-check questions.
        /// </summary>
        private SurveyQuestion Question(int index, SurveyAnswerType type, string text)
        {
            return new SurveyQuestion { TemplateId = Template.Id, Index = index, AnswerType = type, QuestionText = text, IsMandatory = true, QuestionVisibility = QuestionVisibility.Always };
        }

        /// <summary>A view model as its page gets it: from the container, with the page's navigation.</summary>
        public T Get<T>(object parameter = null) where T : BaseViewModel
        {
            // The navigation constructor argument is the kit's recording proxy; the container
            // supplies everything else.
            var viewModel = Kernel.Get<T>(new ConstructorArgument("navigation", _navigation));
            // Calls Initialize with the page's parameter and then LoadView, in the order a page
            // does. Loading can finish after Get returns, which is why the tests wait with Until.
            viewModel.Initialize(parameter);
            viewModel.LoadView();
            return viewModel;
        }

        /// <summary>
        /// Reads the row fresh from the database by Id, so asserts see what was stored rather than
        /// the object the test holds.
        /// </summary>
        public async Task<Survey> StoredSurveyAsync(Survey survey) => await DatabaseConnection.FindAsync<Survey>(survey.Id);

        /// <summary>
        /// Polls every 25 ms at most 400 times, which is about 10 seconds, then asserts once more.
        /// A condition that never holds fails the test instead of hanging it.
        /// </summary>
        public static async Task Until(Func<bool> condition)
        {
            for (var i = 0; i < 400 && !condition(); i++)
                await Task.Delay(25);
            Assert.True(condition());
        }

        public void Dispose()
        {
            _platform.Dispose();
        }
    }
}
