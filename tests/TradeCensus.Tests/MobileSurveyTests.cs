/*
 * Tests the mobile survey layer against a real SQLite file provided by SemPlatform. The
 * constructor registers the synchronization tables, creates the user and option tables, stores one
 * external user and two templates, and builds SurveyService and AccomplishmentService over the
 * same platform and SynchronizationContext. The template in use has a mandatory yes/no question
 * and a free-text question that shows only when the first is answered with the "Yes" option. The
 * other template, with StateCode 1, does not count as active. xUnit builds a new instance for each
 * test, so each test gets its own database folder, which Dispose removes again.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.DataStores;
using Talnerex.TradeCensus.Mobile.ExceptionTypes;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services;
using Xunit;
using QuestionVisibility = Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestion.QuestionVisibility;
using SurveyStatus = Talnerex.TradeCensus.Mobile.Models.Enums.Survey.StatusCode;

namespace TradeCensus.Tests
{
    /// <summary>004's survey service, data store and question manager on a real SQLite file.</summary>
    [Collection("Sem")]
    public class MobileSurveyTests : IDisposable
    {
        /// <summary>
        /// A new platform for each test instance, so no rows carry over from one test to the next.
        /// </summary>
        private readonly SemPlatform platform = new SemPlatform();
        private readonly SurveyService service;
        private readonly AccomplishmentService accomplishments;
        /// <summary>
        /// Index 1 puts this question first in the template's list. The tests read it back as
        /// Questions[0].
        /// </summary>
        private readonly SurveyQuestion yesNo = new SurveyQuestion { Index = 1, QuestionText = "Sells coffee?", AnswerType = SurveyAnswerType.YesOrNo, IsMandatory = true, QuestionVisibility = QuestionVisibility.Always };
        /// <summary>
        /// This question's visibility depends on the answer to the preceding question; the
        /// constructor sets which question and option it follows.
        /// </summary>
        private readonly SurveyQuestion brand = new SurveyQuestion { Index = 2, QuestionText = "Which brand?", AnswerType = SurveyAnswerType.FreeText, QuestionVisibility = QuestionVisibility.DependentOnPreciding };
        /// <summary>
        /// Its Id becomes brand's ShowForSelectedOption, so only this option makes brand visible.
        /// </summary>
        private readonly SurveyQuestionOption yes = new SurveyQuestionOption { Name = "Yes", Value = "Yes" };
        private readonly SurveyQuestionOption no = new SurveyQuestionOption { Name = "No", Value = "No" };

        public MobileSurveyTests()
        {
            // An external enumerator with a territory, as the token service stores it.
            platform.SetConfiguration(Constants.EnumeratorTypeKey, "External");
            // The constructor cannot await, so each database step below blocks with Wait() before
            // the next step starts.
            var context = new SynchronizationContext(platform);
            var db = platform.DatabaseConnection;
            context.RegisterTables().Wait();
            // These tables are created here so that the inserts below have somewhere to go.
            db.CreateTablesAsync<ExternalUser, SurveyQuestionOption>().Wait();
            // The surveys test reads this EnumeratorId back as the saved survey's Username. The
            // role is stored as the integer value of the enum.
            db.InsertAsync(new ExternalUser { EnumeratorId = "enumerator@tradecensus.example", TradeCensusTerritoryId = Guid.NewGuid(), TradeCensusRole = (int)UserRole.Enumerator }).Wait();

            var template = new TradeCensusSurveyTemplate { Name = "Pilot" };
            // The Id values are read before anything is inserted, so each entity already has its
            // Id when constructed. Both questions share the first template's Id.
            yesNo.TemplateId = brand.TemplateId = template.Id;
            yes.SurveyQuestionId = no.SurveyQuestionId = yesNo.Id;
            brand.PrecedingQuestionId = yesNo.Id;
            brand.ShowForSelectedOption = yes.Id;
            // One InsertAllAsync stores the active template and the "Old" template (StateCode 1),
            // then the questions and the options.
            db.InsertAllAsync(new object[] { template, new TradeCensusSurveyTemplate { Name = "Old", StateCode = 1 }, yesNo, brand, yes, no }).Wait();

            var currentUser = new CurrentUserService(context, new UserService(new UserDataStore(platform), context), platform);
            service = new SurveyService(new SurveyDataStore(platform), currentUser, context, null, null, null);
            accomplishments = new AccomplishmentService(new AccomplishmentDataStore(platform), currentUser, context, null);
        }

        /// <summary>
        /// Closes the connection and deletes the temp folder that this instance created.
        /// </summary>
        public void Dispose() => platform.Dispose();

        [Fact]
        public async Task NewSurveyFromTemplateIsSavedAsDraftAndCountedByStatus()
        {
            // The template's questions come back ordered by Index, followed by one extra question
            // of type SurveyComplete. This is why only the first two are compared by Id.
            var survey = await service.InitializeNewSurvey();
            Assert.Equal(new[] { yesNo.Id, brand.Id }, survey.Template.Questions.Take(2).Select(q => q.Id));
            Assert.Equal(SurveyAnswerType.SurveyComplete, survey.Template.Questions.Last().AnswerType);

            survey.Name = "Corner shop";
            survey.Template.Questions[0].Answer.QuestionOptionId = yes.Id;
            await service.SaveSurveyAsync(survey, survey.Template.Questions, true);

            // The saved survey counts as one Draft and no Submitted.
            Assert.Equal(1, await service.GetSurveyCountByStatus(SurveyStatus.Draft));
            Assert.Equal(0, await service.GetSurveyCountByStatus(SurveyStatus.Submitted));
            // Reloading from the database resolves the stored QuestionOptionId into
            // SelectedAnswerOption.
            var reopened = await service.GetSurveyById(survey.Id);
            Assert.Equal("enumerator@tradecensus.example", reopened.Username);
            Assert.Equal(yes.Id, reopened.Template.Questions[0].SelectedAnswerOption.Id);
        }

        [Fact]
        public async Task DependentQuestionsFollowTheSelectedOptionWithTheirStoredAnswer()
        {
            var manager = new QuestionManager(service, null, null);
            var survey = await service.InitializeNewSurvey();
            var first = survey.Template.Questions[0];
            // The answer to brand is saved before the first question is answered, so a stored
            // answer exists to come back once brand is shown.
            survey.Template.Questions[1].Answer.FreeTextAnswer = "Arabica";
            await service.SaveSurveyAsync(survey, survey.Template.Questions, true);

            first.Answer.QuestionOptionId = yes.Id;
            // Choosing "Yes" yields exactly one dependent question, brand, with its stored free
            // text.
            var shown = (await manager.RecalculateDependentQuestions(first, survey)).Single();
            Assert.Equal(brand.Id, shown.Id);
            Assert.Equal("Arabica", shown.Answer.FreeTextAnswer);

            first.Answer.QuestionOptionId = no.Id;
            // Choosing "No" hides brand, so the recalculated list is empty.
            Assert.Empty(await manager.RecalculateDependentQuestions(first, survey));
        }

        [Fact]
        public async Task TwoActiveTemplatesAreRefused()
        {
            // This template has the default StateCode, which makes two active templates next to
            // the constructor's "Pilot".
            await platform.DatabaseConnection.InsertAsync(new TradeCensusSurveyTemplate { Name = "Second" });
            var refused = await Assert.ThrowsAsync<TradeCensusFunctionalException>(() => service.HasSurveyDataToInitiate());
            Assert.StartsWith("The pilot has more than one survey template", refused.Message);
        }

        [Fact]
        public async Task SyncRecalculationPassesOverAUserWithoutAccomplishments()
        {
            // The only user has no accomplishments. Recalculation must complete without throwing,
            // and reading them back afterwards gives null.
            await accomplishments.RecalculateAccomplishmentsForUserAsync();
            Assert.Null(await accomplishments.GetAccomplishmentsForCurrentUser());
        }
    }
}
