/*
 * Implements the survey store as thin async queries over the platform's database connection. Each
 * method opens a fresh table query, filters on one or two columns and materializes the result. No
 * state is held besides the injected platform, so every call reads the current database contents.
 * Lookups by id return null when nothing matches, except GetSurveyByIdAsync, which throws and also
 * attaches the template with a second query. Inserts use insert-or-replace, so an entity with an
 * existing id overwrites its row.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.Synchronization.Platform;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.ExceptionTypes;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using enums = Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.DataStores
{
    /// <summary>
    /// Data store for surveys, their templates, questions, answers and pictures
    /// </summary>
    public class SurveyDataStore : ISurveyDataStore
    {
        /// <summary>
        /// This is the only dependency; every query goes through its DatabaseConnection, which is
        /// read again on each call.
        /// </summary>
        private readonly ISynchronizationPlatform _platform;

        public SurveyDataStore(ISynchronizationPlatform platform)
        {
            // Failing at construction stops a missing platform from later surfacing as a
            // NullReferenceException inside a query.
            if (platform == null)
                throw new ArgumentNullException(nameof(platform));
            this._platform = platform;
        }

        /// <summary>
        /// The active template of the pilot; null when there is none, an error when there are more.
        /// </summary>
        public async Task<TradeCensusSurveyTemplate> GetSurveyTemplateAsync()
        {
            // Loads every template whose StateCode is 0, rather than only the first, so the count
            // can be checked below.
            var templates = await _platform.DatabaseConnection.Table<TradeCensusSurveyTemplate>().Where(t => t.StateCode == 0).ToListAsync();
            // Two or more matching templates raise a functional exception instead of one being
            // chosen.
            if (templates.Count > 1)
            {
                throw new TradeCensusFunctionalException(Resources.Resources.ErrorMessageSurveyTemplateMoreThanOne);
            }

            // With zero templates this returns null, so callers must handle a missing template; a
            // single template is returned as is.
            return templates.FirstOrDefault();
        }

        public async Task<TradeCensusSurveyTemplate> GetSurveyTemplateByIdAsync(Guid templateId)
        {
            return await _platform.DatabaseConnection.Table<TradeCensusSurveyTemplate>().Where(t => t.Id == templateId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The survey together with its template.
        /// </summary>
        public async Task<Survey> GetSurveyByIdAsync(Guid surveyId)
        {
            // FirstOrDefaultAsync gives null for an unknown id, which is turned into a functional
            // exception below instead of being returned.
            var survey = await _platform.DatabaseConnection.Table<Survey>().Where(s => s.Id == surveyId).FirstOrDefaultAsync();
            if (survey == null)
            {
                throw new TradeCensusFunctionalException(Resources.Resources.ErrorMessageSurveyRetrievalNoSurvey);
            }

            // Filled by a second query through GetSurveyTemplateByIdAsync; Template stays null
            // when no template row has that id.
            survey.Template = await GetSurveyTemplateByIdAsync(survey.TemplateId);
            return survey;
        }

        public async Task<IEnumerable<Survey>> GetSurveysWithProspectIdAsync()
        {
            // Surveys whose ProspectId is Guid.Empty are excluded, leaving only those tied to a
            // prospect.
            return await _platform.DatabaseConnection.Table<Survey>().Where(s => s.ProspectId != Guid.Empty).ToListAsync();
        }

        public async Task<IList<Survey>> GetSurveysByProspectIdAsync(Guid prospectId)
        {
            return await _platform.DatabaseConnection.Table<Survey>().Where(s => s.ProspectId == prospectId).ToListAsync();
        }

        public async Task<IEnumerable<Survey>> GetSurveysByStateAsync(enums.Survey.StatusCode statusCode)
        {
            return await _platform.DatabaseConnection.Table<Survey>().Where(s => s.StatusCode == statusCode).ToListAsync();
        }

        public async Task<IEnumerable<Survey>> GetSurveysByBackCheckStatus(enums.Survey.BackCheckStatusCode backCheckStatusCode)
        {
            return await _platform.DatabaseConnection.Table<Survey>().Where(s => s.BackCheckStatus == backCheckStatusCode).ToListAsync();
        }

        public Task<int> GetSurveyCountByStatusAsync(enums.Survey.StatusCode statusCode)
        {
            // CountAsync counts in the database, so no survey rows are loaded; the task is
            // returned directly without awaiting.
            return _platform.DatabaseConnection.Table<Survey>().Where(s => s.StatusCode == statusCode).CountAsync();
        }

        public Task<int> GetSurveyCountByBackCheckStatusAsync(enums.Survey.BackCheckStatusCode backCheckStatusCode)
        {
            return _platform.DatabaseConnection.Table<Survey>().Where(s => s.BackCheckStatus == backCheckStatusCode).CountAsync();
        }

        /// <summary>
        /// Stores the cancelled survey with its new status.
        /// </summary>
        public async Task RemoveSurveyOnCancelAsync(Survey survey)
        {
            // Insert-or-replace overwrites the row with the same id, or adds one when none exists;
            // only the survey row is written, and its answers are not touched.
            await _platform.DatabaseConnection.InsertOrReplaceAsync(survey);
        }

        /// <summary>
        /// All questions of the template, in index order.
        /// </summary>
        public async Task<IList<SurveyQuestion>> GetSurveyQuestionsByTemplateIdAsync(Guid templateId)
        {
            // The query orders by Index, so questions follow the template's indexes rather than
            // storage order.
            return await _platform.DatabaseConnection.Table<SurveyQuestion>().Where(q => q.TemplateId == templateId).OrderBy(q => q.Index).ToListAsync();
        }

        public async Task<SurveyQuestion> GetSurveyQuestionByIdAsync(Guid questionId)
        {
            return await _platform.DatabaseConnection.Table<SurveyQuestion>().Where(q => q.Id == questionId).FirstOrDefaultAsync();
        }

        /// <summary>
        /// The questions shown after the question when the option is selected, in index order.
        /// </summary>
        public async Task<List<SurveyQuestion>> GetDependentSurveyQuestionsAsync(Guid questionId, Guid questionOptionId)
        {
            // Both conditions must hold. Example: with options A and B on question Q, passing Q
            // and B returns only questions whose ShowForSelectedOption is B, not those shown for
            // A.
            return await _platform.DatabaseConnection.Table<SurveyQuestion>()
                .Where(q => q.PrecedingQuestionId == questionId && q.ShowForSelectedOption == questionOptionId)
                .OrderBy(q => q.Index)
                .ToListAsync();
        }

        public async Task<IList<SurveyQuestionOption>> GetOptionsForQuestionAsync(Guid questionId)
        {
            // The query sorts options by Name, not by any index.
            return await _platform.DatabaseConnection.Table<SurveyQuestionOption>().Where(o => o.SurveyQuestionId == questionId).OrderBy(o => o.Name).ToListAsync();
        }

        public async Task<IList<SurveyQuestionAnswer>> GetSurveyQuestionAnswersAsync(Guid surveyId)
        {
            return await _platform.DatabaseConnection.Table<SurveyQuestionAnswer>().Where(a => a.SurveyId == surveyId).ToListAsync();
        }

        public async Task<IEnumerable<SurveyQuestionAnswer>> GetSurveyQuestionAnswerAsync(SurveyQuestion question, Survey survey)
        {
            // Matches on both the survey id and the question id; the list is empty when that
            // question has no stored answer in the survey.
            return await _platform.DatabaseConnection.Table<SurveyQuestionAnswer>().Where(a => a.SurveyId == survey.Id && a.QuestionId == question.Id).ToListAsync();
        }

        /// <summary>
        /// The answers given to the survey by a back checker.
        /// </summary>
        public async Task<IList<SurveyQuestionAnswer>> GetSurveyQuestionAnswersByBackCheckerAsync(Guid surveyId)
        {
            // Cast to int because AnsweredBy is a nullable int. Answers whose AnsweredBy is null
            // or TerritoryType never match.
            var backChecker = (int)enums.Users.EnumeratorType.CentralType;
            return await _platform.DatabaseConnection.Table<SurveyQuestionAnswer>().Where(a => a.SurveyId == surveyId && a.AnsweredBy == backChecker).ToListAsync();
        }

        public async Task<IEnumerable<SurveyQuestionAnswer>> GetSurveyQuestionAnswersForPictureQuestionsAsync()
        {
            // Not limited to one survey: this returns the picture-type answers of every stored
            // survey.
            return await _platform.DatabaseConnection.Table<SurveyQuestionAnswer>().Where(a => a.AnswerType == SurveyAnswerType.Picture).ToListAsync();
        }

        public async Task<List<QuestionOptionAnswer>> GetQuestionOptionAnswersAsync(Guid answerId)
        {
            return await _platform.DatabaseConnection.Table<QuestionOptionAnswer>().Where(o => o.AnswerId == answerId).ToListAsync();
        }

        /// <summary>
        /// Stores the picture until it is uploaded; returns its id.
        /// </summary>
        public async Task<Guid> SaveImageDataAsync(ImageData imageData)
        {
            // Insert-or-replace keys on the object's Id, so saving the same Id again overwrites
            // the earlier image data.
            await _platform.DatabaseConnection.InsertOrReplaceAsync(imageData);
            // Read from the object after the write, so this is whatever Id the caller's object
            // carries.
            return imageData.Id;
        }

        public async Task<ImageData> GetImageDataByIdAsync(Guid imageDataId)
        {
            return await _platform.DatabaseConnection.Table<ImageData>().Where(i => i.Id == imageDataId).FirstOrDefaultAsync();
        }

        public async Task RemoveImageDataByIdAsync(Guid imageDataId)
        {
            // Deletes by primary key; an id with no matching row deletes nothing.
            await _platform.DatabaseConnection.DeleteAsync<ImageData>(imageDataId);
        }

        public async Task InsertPictureSyncItem(PictureSyncItem pictureSyncItem)
        {
            await _platform.DatabaseConnection.InsertOrReplaceAsync(pictureSyncItem);
        }

        public async Task DeletePictureSyncItem(PictureSyncItem pictureSyncItem)
        {
            // Deletes by the item's primary key, so only the key of the passed object has to match
            // the stored row.
            await _platform.DatabaseConnection.DeleteAsync(pictureSyncItem);
        }

        public async Task<IList<PictureSyncItem>> GetAllPicturesReadyForSync()
        {
            // No filter is applied: every stored PictureSyncItem is returned.
            return await _platform.DatabaseConnection.Table<PictureSyncItem>().ToListAsync();
        }
    }
}
