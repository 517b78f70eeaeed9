/*
 * Declares the survey workflow: creating, saving, submitting and cancelling surveys, and querying
 * them by status, back-check status, prospect or Guid. It also covers managing answers, dependent
 * questions and multiple-option answers, and handling picture uploads.
 */
using Talnerex.TradeCensus.Mobile.Models;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using enums = Talnerex.TradeCensus.Mobile.Models.Enums;

namespace Talnerex.TradeCensus.Mobile.Services.Interfaces
{
	public interface ISurveyService
	{
		Task<Survey> InitializeNewSurvey();

		Task<IEnumerable<Survey>> GetSurveysWithProspectId();

		Task SaveSurveyQuestionAnswerAsync(SurveyQuestion question, Survey survey);

		/// <summary>
		/// The caller passes the question list and a flag named includeAnswers together with the
		/// survey.
		/// </summary>
		Task SaveSurveyAsync(Survey survey, IList<SurveyQuestion> questions, bool includeAnswers);

		/// <summary>
		/// Main questions and sub-questions arrive as two separate lists rather than as one
		/// combined list.
		/// </summary>
		Task SubmitSurveyAsync(Survey survey, IList<SurveyQuestion> questions, IList<SurveyQuestion> subQuestions);

		Task<IEnumerable<Survey>> GetSurveysByState(enums.Survey.StatusCode statusCode);

		Task<IEnumerable<Survey>> GetSurveysByBackCheckStatus(enums.Survey.BackCheckStatusCode backCheckStatusCode);

		Task<IList<SurveyQuestionAnswer>> GetSurveyQuestionAnswersByBackCheckerAsync(Guid surveyId);

		Task<Survey> GetSurveyById(Guid surveyId);

		Task<int> GetSurveyCountByStatus(enums.Survey.StatusCode surveyStatus);

		Task<int> GetSurveyCountByBackCheckStatus(enums.Survey.BackCheckStatusCode backCheckSurveyStatus);

		/// <summary>
		/// The parameter named currentQuestionId is a whole SurveyQuestion. The chosen option's
		/// Guid is passed as a separate argument.
		/// </summary>
		Task<List<SurveyQuestion>> GetDependentQuestions(SurveyQuestion currentQuestionId, Survey survey, Guid questionOptionId);

		Task RemoveSurveyQuestionAnswerAsync(SurveyQuestion question);

		Task<SurveyQuestion> GetSurveyQuestion(Guid questionOptionId);

		Task<TradeCensusSurveyTemplate> GetSurveyTemplateById(Guid templateId);

		Task RemoveSurveyOnCancel(Survey survey);

		Task CancelBackCheckSurvey(Survey survey);

		Task<IList<Survey>> GetSurveysByProspectId(Guid prospectId);

		/// <summary>
		/// Takes a dictionary from Guid to Uri, so several picture links are updated in one call.
		/// </summary>
		Task UpdateQuestionsWithPictureUriAsync(IDictionary<Guid, Uri> uriDictionary);

		Task DeleteMultipleQuestionOption(QuestionOptionAnswer questionOptionAnswer);

		Task SaveMultipleQuestionOptionAsync(QuestionOptionAnswer questionOptionAnswer);

		Task ProcessUploadedPictures();

		Task<bool> HasSurveyDataToInitiate();

		/// <summary>
		/// This is the only synchronous member of the interface: it returns void and works on the
		/// list it is given.
		/// </summary>
		void SetLastItem(IList<SurveyQuestion> items);
	}
}
