/*
 * Declares the async local storage contract for surveys and the data tied to them: templates,
 * questions with their options and dependent questions, answers and option answers, image data and
 * picture sync items. Surveys can be filtered by prospect, status or back check status, with
 * matching counts. Answers can be read per survey, per question, per back checker or by picture
 * type. Pictures are saved as image data whose id is returned, and are separately queued as sync
 * items that can be read back and deleted one at a time.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using enums = Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.DataStores.Interfaces
{
    /// <summary>
    /// Local reads and writes of surveys, templates, questions, answers and pictures
    /// </summary>
    public interface ISurveyDataStore
    {
        Task<TradeCensusSurveyTemplate> GetSurveyTemplateAsync();

        Task<TradeCensusSurveyTemplate> GetSurveyTemplateByIdAsync(Guid templateId);

        Task<Survey> GetSurveyByIdAsync(Guid surveyId);

        Task<IEnumerable<Survey>> GetSurveysWithProspectIdAsync();

        Task<IList<Survey>> GetSurveysByProspectIdAsync(Guid prospectId);

        Task<IEnumerable<Survey>> GetSurveysByStateAsync(enums.Survey.StatusCode statusCode);

        Task<IEnumerable<Survey>> GetSurveysByBackCheckStatus(enums.Survey.BackCheckStatusCode backCheckStatusCode);

        /// <summary>
        /// The count is returned as a number, so callers need not load the surveys to learn how
        /// many there are.
        /// </summary>
        Task<int> GetSurveyCountByStatusAsync(enums.Survey.StatusCode statusCode);

        Task<int> GetSurveyCountByBackCheckStatusAsync(enums.Survey.BackCheckStatusCode backCheckStatusCode);

        Task RemoveSurveyOnCancelAsync(Survey survey);

        Task<IList<SurveyQuestion>> GetSurveyQuestionsByTemplateIdAsync(Guid templateId);

        Task<SurveyQuestion> GetSurveyQuestionByIdAsync(Guid questionId);

        /// <summary>
        /// Needs both the parent question and the chosen option id, because the dependent questions
        /// are selected by that pair.
        /// </summary>
        Task<List<SurveyQuestion>> GetDependentSurveyQuestionsAsync(Guid questionId, Guid questionOptionId);

        Task<IList<SurveyQuestionOption>> GetOptionsForQuestionAsync(Guid questionId);

        Task<IList<SurveyQuestionAnswer>> GetSurveyQuestionAnswersAsync(Guid surveyId);

        Task<IEnumerable<SurveyQuestionAnswer>> GetSurveyQuestionAnswerAsync(SurveyQuestion question, Survey survey);

        Task<IList<SurveyQuestionAnswer>> GetSurveyQuestionAnswersByBackCheckerAsync(Guid surveyId);

        Task<IEnumerable<SurveyQuestionAnswer>> GetSurveyQuestionAnswersForPictureQuestionsAsync();

        Task<List<QuestionOptionAnswer>> GetQuestionOptionAnswersAsync(Guid answerId);

        /// <summary>
        /// Returns the id under which the image data was stored, for later lookup or removal by id.
        /// </summary>
        Task<Guid> SaveImageDataAsync(ImageData imageData);

        Task<ImageData> GetImageDataByIdAsync(Guid imageDataId);

        Task RemoveImageDataByIdAsync(Guid imageDataId);

        Task InsertPictureSyncItem(PictureSyncItem pictureSyncItem);

        Task DeletePictureSyncItem(PictureSyncItem pictureSyncItem);

        Task<IList<PictureSyncItem>> GetAllPicturesReadyForSync();
    }
}
