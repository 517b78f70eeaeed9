/*
 * Handles survey questions on top of the survey, prospect and image services. It builds the
 * ordered question list of an existing survey by expanding answered questions with the dependent
 * questions their chosen options unlock. It also saves single answers, attaches resized photos to
 * answers and prefills answers from prospect field values, changing each question's Answer in
 * place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Plugin.Media.Abstractions;
using Talnerex.TradeCensus.Mobile.Helpers;

namespace Talnerex.TradeCensus.Mobile.Managers
{
    public class QuestionManager : IQuestionManager
    {
        private readonly ISurveyService _surveyService;
        private readonly IImageManager _imageManager;
        private readonly IProspectService _prospectService;

        public QuestionManager(ISurveyService surveyService, IProspectService prospectService, IImageManager imageManager)
        {
            _surveyService = surveyService;
            _imageManager = imageManager;
            _prospectService = prospectService;
        }

        public async Task<IEnumerable<SurveyQuestion>> RecalculateDependentQuestions(SurveyQuestion currentQuestion, Survey survey)
        {
            var dependentQuestions = new List<SurveyQuestion>();
            // currentQuestion.Answer.QuestionOptionId must hold a value, because reading Value on
            // an empty nullable throws InvalidOperationException. A null or empty result from the
            // service yields an empty list.
            var newDependentQuestions =
                await _surveyService.GetDependentQuestions(currentQuestion, survey, currentQuestion.Answer.QuestionOptionId.Value);
            if (newDependentQuestions != null && newDependentQuestions.Any())
            {
                foreach (var dependentQuestion in newDependentQuestions)
                {
                    dependentQuestions.Add(dependentQuestion);
                }
            }

            return dependentQuestions;
        }


        public IEnumerable<SurveyQuestion> RetrieveQuestionsFromExistingSurvey(TradeCensusSurveyTemplate surveyTemplate, IEnumerable<SurveyQuestion> questions)
        {
            List<SurveyQuestion> result = new List<SurveyQuestion>();
            // Candidate dependents are taken from the template on every call, including recursive
            // ones, and are matched later by preceding question and triggering option.
            List<SurveyQuestion> dependentQuestions = surveyTemplate.Questions.Where(q => q.QuestionVisibility == Models.Enums.SurveyQuestion.QuestionVisibility.DependentOnPreciding).ToList();
            foreach (var question in questions)
            {
                result.Add(question);
                // Statements are forced to non-mandatory, which also means they never expand into
                // dependent questions below.
                if (question.AnswerType == SurveyAnswerType.Statement)
                {
                    question.IsMandatory = false;
                }

                // The SurveyComplete question is already in the result when the loop stops, so it
                // ends the list and any later questions in this call are dropped. In a recursive
                // call the break ends only that call's loop.
                if (question.AnswerType == SurveyAnswerType.SurveyComplete)
                {
                    break;
                }

                if (question.IsMandatory && question.CanHaveDependentQuestions && question.Answer.Answered)
                {
                    if (question.CanHaveMultipleAnswers)
                    {
                        foreach (var selectedQuestionOption in question.Answer.SelectedQuestionOptions)
                        {
                            // Each selected option adds its own dependents in selection order, and
                            // the recursion places them straight after the parent. For Q1 with
                            // options A and B chosen, the result reads Q1, the expanded dependents
                            // of A, those of B, then the next question.
                            var foundDependentQuestions = dependentQuestions.Where(q => q.PrecedingQuestionId == question.Id && q.ShowForSelectedOption == selectedQuestionOption.Id).ToList();

                            if (foundDependentQuestions.Any())
                            {
                                result.AddRange(this.RetrieveQuestionsFromExistingSurvey(surveyTemplate, foundDependentQuestions));
                            }
                        }
                    }
                    else
                    {
                        // SelectedAnswerOption must be non-null here, because its Id is read for
                        // every answered single-answer question.
                        var foundDependentQuestions = dependentQuestions.Where(q => q.PrecedingQuestionId == question.Id && q.ShowForSelectedOption == question.SelectedAnswerOption.Id).ToList();

                        if (foundDependentQuestions.Any())
                        {
                            result.AddRange(this.RetrieveQuestionsFromExistingSurvey(surveyTemplate, foundDependentQuestions));
                        }
                    }
                }
            }

            return result;
        }

        public async Task SaveAnswer(bool logoutStarted, Survey survey, SurveyQuestion surveyQuestion)
        {
            if (logoutStarted)
            {
                return;
            }

            // Nothing is written once logout has started, and the closing SurveyComplete question
            // is never written. Any answer that is saved is marked Active before it reaches the
            // survey service.
            if (surveyQuestion != null && surveyQuestion.Answer != null &&
                surveyQuestion.AnswerType != SurveyAnswerType.SurveyComplete)
            {
                surveyQuestion.Answer.StatusCode = Models.Enums.SurveyQuestionAnswerType.StatusCode.Active;
                await _surveyService.SaveSurveyQuestionAnswerAsync(surveyQuestion, survey);
            }
        }

        /// <summary>
        /// Reads the whole photo stream into memory before resizing, then closes it.
        /// </summary>
        public async void AddPictureToQuestion(SurveyQuestion question, MediaFile file)
        {
            if (question != null && question.Answer != null)
            {
                byte[] imageData;
                using (var stream = file.GetStream())
                    imageData = StreamHelper.ConvertStreamToByteArray(stream);
                AddPictureToQuestion(question, imageData);
            }
        }

        public async void AddPictureToQuestion(SurveyQuestion question, byte[] imageData)
        {
            if (question != null && question.Answer != null)
            {
                // The image manager receives the bytes with 1280 and 960 as the target size, and
                // the answer gets a fresh ImageData holding the result. Listeners are notified
                // before a non-empty FileId is reset to Guid.Empty.
                var resizedImage = await _imageManager.ResizeImageAsync(imageData, 1280, 960);
                question.Answer.ImageData = new ImageData();
                question.Answer.ImageData.Data = resizedImage;
                question.RaiseAnswerChangedNotification();
                if (question.Answer.FileId != Guid.Empty)
                    question.Answer.FileId = Guid.Empty;
            }
        }

        public async Task PrefillSurvey(Survey survey, Prospect prospect)
        {
            if (survey?.Template == null || survey.Template.Questions == null || prospect == null)
                return;

            // Only questions linked to a prospect field take part. Their values are fetched one at
            // a time, a null value leaves the existing answer untouched, and any other value is
            // stored in its ToString form, so each linked question's Answer must be non-null.
            var questionsWithFieldId =
                survey.Template.Questions.Where(q => q.ProspectFieldId != null && q.ProspectFieldId != Guid.Empty);
            foreach (var surveyQuestion in questionsWithFieldId)
            {
                var prefilledValue = await _prospectService.GetPrefilledValue(prospect.Id, surveyQuestion.ProspectFieldId.Value);
                if (prefilledValue == null)
                {
                    continue;
                }
                surveyQuestion.Answer.SetAnswer(prefilledValue.ToString());
            }
        }
    }
}
