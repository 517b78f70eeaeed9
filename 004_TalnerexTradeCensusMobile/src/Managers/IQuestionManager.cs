/*
 * Declares question handling for a survey: recalculating dependent questions, rebuilding questions
 * from a template, saving answers, attaching pictures and prefilling from a prospect.
 */
using Talnerex.TradeCensus.Mobile.Models;
using Plugin.Media.Abstractions;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Managers
{
	public interface IQuestionManager
	{
		Task<IEnumerable<SurveyQuestion>> RecalculateDependentQuestions(SurveyQuestion currentQuestion, Survey survey);

		IEnumerable<SurveyQuestion> RetrieveQuestionsFromExistingSurvey(TradeCensusSurveyTemplate surveyTemplate, IEnumerable<SurveyQuestion> questions);

		Task SaveAnswer(bool logoutStarted, Survey survey, SurveyQuestion surveyQuestion);

		/// <summary>
		/// A picture arrives either as a Plugin.Media MediaFile or as raw bytes. Both overloads
		/// return void, so neither is awaited.
		/// </summary>
		void AddPictureToQuestion(SurveyQuestion question, MediaFile file);

		void AddPictureToQuestion(SurveyQuestion question, byte[] imageData);

		Task PrefillSurvey(Survey survey, Prospect prospect);
	}
}
