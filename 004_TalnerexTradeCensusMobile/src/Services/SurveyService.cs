using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.DataStores.Interfaces;
using Talnerex.TradeCensus.Mobile.ExceptionTypes;
using Talnerex.TradeCensus.Mobile.Extensions;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;

namespace Talnerex.TradeCensus.Mobile.Services
{
    public class SurveyService : ISurveyService
    {
        private readonly ISurveyDataStore _surveyDataStore;
        private readonly ICurrentUserService _currentUserService;
        private readonly ISynchronizationContext _synchronizationContext;
        private readonly IDocumentContext _documentContext;
        private readonly IAccomplishmentService _accomplishmentService;
        private readonly IProspectService _prospectService;

        public SurveyService(ISurveyDataStore surveyDataStore, ICurrentUserService currentUserService, ISynchronizationContext synchronizationContext, IDocumentContext documentContext, IAccomplishmentService accomplishmentService, IProspectService prospectService)
        {
            _surveyDataStore = surveyDataStore;
            _currentUserService = currentUserService;
            _synchronizationContext = synchronizationContext;
            _documentContext = documentContext;
            _accomplishmentService = accomplishmentService;
            _prospectService = prospectService;
        }

        /// <summary>
        /// Initializes a new Survey.
        /// </summary>
        /// <returns>A new Survey.</returns>
        /// <exception cref="System.Exception">
        /// Survey Template not provided
        /// or
        /// Template without questions
        /// </exception>
        public async Task<Survey> InitializeNewSurvey()
        {
            var template = await _surveyDataStore.GetSurveyTemplateAsync();
            if (template == null)
            {
                throw new Exception(Resources.Resources.ErrorMessageSurveyTemplateNotProvided);
            }

            #region Standard Survey
            // SurveyId comes from the clock ticks, so two surveys started in the same tick would
            // get the same value.
            var survey = new Survey
            {
                Template = template,
                TemplateId = template.Id,
                StatusCode = Models.Enums.Survey.StatusCode.Draft,
                SurveyId = GenerateSurveyId(),
                CreatedOn = DateTime.Now
            };

            // A new survey has no stored answers, so every question gets an empty answer.
            var questions = await GetInitializedQuestionsForSurvey(template.Id, survey.Id, false);

            //Create and add survey completed question
            questions.Add(GetSurveyCompletedQuestion());

            survey.Template.Questions = questions;
            #endregion

            return survey;
        }

        /// <summary>
        /// Retrieves a survey with the specified id.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <returns>A <see cref="Survey"/> with the specified survey id.</returns>
        public async Task<Survey> GetSurveyById(Guid surveyId)
        {
            #region Standard Survey
            if (surveyId == Guid.Empty)
            {
                throw new ArgumentException(nameof(surveyId));
            }

            // The survey must exist, because its Template is read without a null check.
            var survey = await _surveyDataStore.GetSurveyByIdAsync(surveyId);

            var questions = await GetInitializedQuestionsForSurvey(survey.Template.Id, survey.Id, true);
            //Create and add survey completed question
            questions.Add(GetSurveyCompletedQuestion());

            survey.Template.Questions = questions;
            #endregion

            return survey;
        }

        /// <summary>
        /// Retrieves surveys with prospect ids
        /// </summary>
        /// <returns>List of surveys with prospects</returns>
        public async Task<IEnumerable<Survey>> GetSurveysWithProspectId()
        {
            return await _surveyDataStore.GetSurveysWithProspectIdAsync();
        }

        /// <summary>
        /// Remove the question's answer from the local device database
        /// </summary>
        /// <param name="question">Survey Question</param>
        /// <returns>Method Task</returns>
        public async Task RemoveSurveyQuestionAnswerAsync(SurveyQuestion question)
        {
            var user = await _currentUserService.GetCurrentLoggedInUser();

            if (question == null)
            {
                throw new ArgumentNullException(nameof(question));
            }

            // An administrator can delete only answers given by central enumerators; answers from
            // territory enumerators are left in place.
            if (user.TradeCensusRole == (int)UserRole.Administrator)
            {
                if (question.Answer.AnsweredBy == (int)Talnerex.TradeCensus.Mobile.Models.Enums.Users.EnumeratorType.CentralType)
                {
                    await _synchronizationContext.DeleteLocalAsync(question.Answer);
                }
            }
            else
            {
                // A default CreatedOn means the answer was never stored on the server, so only the
                // local copy is deleted; otherwise it is deleted through synchronization.
                if (question.Answer.CreatedOn != default(DateTime))
                {
                    await _synchronizationContext.DeleteAsync(question.Answer);
                }
                else
                {
                    await _synchronizationContext.DeleteLocalAsync(question.Answer);
                }

            }
        }

        /// <summary>
        /// Updates the status of an incomplete survey when cancel is selected,
        /// and removes it from SharePoint if it has been synchronized previously,
        /// retaining it's status as abandoned.
        /// </summary>
        /// <param name="survey">The survey to be removed from SharePoint</param>
        /// <returns>Method Task</returns>
        public async Task RemoveSurveyOnCancel(Survey survey)
        {
            if (survey == null)
            {
                throw new ArgumentNullException(nameof(survey));
            }

            survey.StatusCode = Models.Enums.Survey.StatusCode.Abandoned;
            survey.StateCode = Models.Enums.Survey.StateCode.Inactive;

            //Necessary so that we don't update the template table
            survey.Template = null;

            await _surveyDataStore.RemoveSurveyOnCancelAsync(survey);

            // A non-null counter means the survey was submitted before and exists online, so the
            // abandoned status is also sent online.
            if (survey.ResubmissionCounter != null)
            {
                await _synchronizationContext.UpdateOnlineAsync(survey);
            }

            // A prospect survey that is abandoned may send its prospect back to New.
            if (survey.ProspectId != Guid.Empty)
            {
                await AbandonProspectSurvey(survey);
            }
        }

        /// <summary>
        /// Cancels the back check survey returning it
        /// to the queue in order that another resubmitter can work
        /// on it.
        /// </summary>
        /// <param name="survey">The survey to be placed back in the queue.</param>
        /// <returns>Method Task</returns>
        public async Task CancelBackCheckSurvey(Survey survey)
        {
            if (survey == null)
            {
                throw new ArgumentNullException(nameof(survey));
            }

            survey.BackCheckStatus = Models.Enums.Survey.BackCheckStatusCode.Pending;

            await _synchronizationContext.CreateOrUpdateLocalAsync(survey);
        }

        /// <summary>
        /// Saves the survey question answer asynchronous.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="survey">The survey.</param>
        /// <returns>Task.</returns>
        /// <exception cref="System.ArgumentNullException">
        /// question
        /// or
        /// survey
        /// </exception>
        public async Task SaveSurveyQuestionAnswerAsync(SurveyQuestion question, Survey survey)
        {
            var user = await _currentUserService.GetCurrentLoggedInUser();
            // An answer can be saved only by a user who has an enumerator id and a non-empty
            // territory id.
            if (user == null || string.IsNullOrWhiteSpace(user.EnumeratorId) || !user.TradeCensusTerritoryId.HasValue || user.TradeCensusTerritoryId.Value == Guid.Empty)
            {
                throw new TradeCensusFunctionalException(Resources.Resources.UserTCTerritoryNotAssigned);
            }

            if (question == null)
            {
                throw new ArgumentNullException(nameof(question));
            }

            if (survey == null)
            {
                throw new ArgumentNullException(nameof(survey));
            }

            //Upload this to sharepoint, and update object as file has been uploaded
            if (question.AnswerType == Models.Enums.SurveyAnswerType.Picture && question.Answer.FileId == Guid.Empty && question.Answer.ImageData != null)
            {                
                var fileId = await _surveyDataStore.SaveImageDataAsync(question.Answer.ImageData);
                question.Answer.FileId = fileId;
            }

            question.Answer.QuestionId = question.Id;
            question.Answer.SurveyId = survey.Id;
            // StringValue is taken from the answer's own ToString; multi-option answers replace it
            // below with a joined list.
            question.Answer.StringValue = question.Answer.ToString();
            question.Answer.Username = survey.Username;            
            question.Answer.AnsweredBy = user.TradeCensusRole == (int)UserRole.Administrator ? (int)Talnerex.TradeCensus.Mobile.Models.Enums.Users.EnumeratorType.CentralType : (int)Talnerex.TradeCensus.Mobile.Models.Enums.Users.EnumeratorType.TerritoryType;
            

            if (question.CanHaveMultipleAnswers && question.AnswerType == SurveyAnswerType.MultipleOptions)
            {
                if (question.Answer.SelectedQuestionOptions != null && question.Answer.SelectedQuestionOptions.Any())
                {
                    var options = question.Answer.SelectedQuestionOptions.Select(s => s.Value);
                    // Selected option values are joined with ';', so options "A" and "B" give
                    // "A;B".
                    question.Answer.StringValue = string.Join(";", options);

                    //Deleting answer for summary
                    question.Answer.QuestionOptionId = null;
                }
            }

            //ComboScreen- saving multiple answers
            if (question.AnswerType == Models.Enums.SurveyAnswerType.ComboScreen)
            {
                // Child questions of a combo screen are found through ParentQuestionId; only those
                // with an IntegerAnswerString are saved.
                var comboQuestion = survey.Template.Questions.Where(q => q.ParentQuestionId == question.Id).ToList();
                var questionsStringValue = comboQuestion.Where(qs => qs.Answer.IntegerAnswerString != null);

                foreach (var qs in questionsStringValue)
                {
                    qs.Answer.QuestionId = qs.Id;
                    qs.Answer.SurveyId = survey.Id;
                    qs.Answer.StringValue = qs.Answer.ToString();
                    qs.Answer.Username = survey.Username;
                    qs.Answer.AnsweredBy = user.TradeCensusRole == (int)UserRole.Administrator ? (int)Talnerex.TradeCensus.Mobile.Models.Enums.Users.EnumeratorType.CentralType : (int)Talnerex.TradeCensus.Mobile.Models.Enums.Users.EnumeratorType.TerritoryType;
                    await _synchronizationContext.CreateOrUpdateLocalAsync(qs.Answer);
                }
            }

            // The parent answer is saved last, after any combo child answers.
            await _synchronizationContext.CreateOrUpdateLocalAsync(question.Answer);

        }

        /// <summary>
        /// Saves a survey and all associated survey question
        /// </summary>
        /// <param name="survey">Survey</param>
        /// <param name="questions">Survey Questions</param>
        /// <param name="includeAnswers">possible parameter to read answers from Database</param>
        public async Task SaveSurveyAsync(Survey survey, IList<SurveyQuestion> questions, bool includeAnswers)
        {
            if (survey == null)
            {
                return;
            }

            // Template must not be null here; TemplateId is copied from it before the save.
            survey.TemplateId = survey.Template.Id;

            var user = await _currentUserService.GetCurrentLoggedInUser();
            if (user == null || string.IsNullOrWhiteSpace(user.EnumeratorId) || !user.TradeCensusTerritoryId.HasValue || user.TradeCensusTerritoryId.Value == Guid.Empty)
            {
                throw new TradeCensusFunctionalException(Resources.Resources.UserTCTerritoryNotAssigned);
            }

            // Enumerators own the survey through Username, any other role is recorded as the back
            // checker.
            if (user.TradeCensusRole == (int)UserRole.Enumerator)
            {
                survey.Username = user.EnumeratorId;
            }
            else
            {
                survey.BackCheckerUsername = user.EnumeratorId;
            }

            survey.TradeCensusTerritoryId = user.TradeCensusTerritoryId;

            if (includeAnswers && questions != null)
            {
                //Effectively, here we store all the answers, not interested in the questions as they 
                //can be destroyed
                foreach (var question in questions.Where(q => q.AnswerType != SurveyAnswerType.SurveyComplete))
                {
                    await SaveSurveyQuestionAnswerAsync(question, survey);
                }
            }

            await _synchronizationContext.CreateOrUpdateLocalAsync(survey);
        }

        /// <summary>
        /// Submits a completed survey and all associated survey question
        /// answer pairs.
        /// </summary>
        /// <param name="survey">Survey completed</param>
        /// <param name="questions">Survey Questions</param>
        /// <param name="subQuestions">Sub questions of the questions</param>
        public async Task SubmitSurveyAsync(Survey survey, IList<SurveyQuestion> questions, IList<SurveyQuestion> subQuestions )
        {
            var user = await _currentUserService.GetCurrentLoggedInUser();
            if (user == null || string.IsNullOrWhiteSpace(user.EnumeratorId) || !user.TradeCensusTerritoryId.HasValue || user.TradeCensusTerritoryId.Value == Guid.Empty)
            {
                throw new TradeCensusFunctionalException(Resources.Resources.UserTCTerritoryNotAssigned);
            }

            if (survey == null)
            {
                throw new ArgumentNullException(nameof(survey));
            }

            if (questions == null)
            {
                throw new ArgumentNullException(nameof(questions));
            }

            // Template must not be null; this fills TemplateId before the survey is stored.
            survey.TemplateId = survey.Template.Id;

            if (user.TradeCensusRole == (int)UserRole.Enumerator)
            {
                // With a null counter, null + 1 stays null and the ?? turns it into 1, so a first
                // enumerator submission gives 1 and each later one adds 1.
                survey.ResubmissionCounter = (survey.ResubmissionCounter + 1) ?? 1;
            }

            // Sub-questions are added to the caller's list itself, so the caller sees the longer
            // list afterwards.
            if (subQuestions != null && subQuestions.Any())
            {
                foreach (var subQuestion in subQuestions)
                {
                    questions.Add(subQuestion);
                }
            }

            survey.Completed = true;
            survey.CompletionDate = DateTime.Now;
            survey.StatusCode = Models.Enums.Survey.StatusCode.Submitted;

            var accomplishment = await _accomplishmentService.GetAccomplishmentsForCurrentUser();
            // A user with no accomplishment record submits the survey without one.
            survey.AccomplishmentId = accomplishment?.Id;

            // The survey is stored locally as Submitted before anything goes online, so the local
            // copy keeps the status even if the online step fails.
            await _synchronizationContext.CreateOrUpdateLocalAsync(survey);


            // A counter of 1 means this is the first submission, so the survey and its answers are
            // created online; above 1, or any administrator submission, updates the records
            // already online.
            if (survey.ResubmissionCounter > 1 || user.TradeCensusRole == (int)UserRole.Administrator)
            {
                await UpdateSurvey(survey, questions);
            }
            else
            {
                await CreateSurvey(survey, questions);
            }

            // Runs after create or update so that each option answer's AnswerId can point at an
            // answer that has been sent online.
            await SaveMultipleQuestionOptionsAsync(questions);

            if (survey.ProspectId != Guid.Empty)
            {
                await MarkProspectAsCompleted(survey);
            }
        }

        /// <summary>
        /// Gets a list of surveys by state.
        /// </summary>
        /// <param name="statusCode">The state.</param>
        /// <returns>A list of surveys by state.</returns>
        public async Task<IEnumerable<Survey>> GetSurveysByState(Models.Enums.Survey.StatusCode statusCode)
        {
           return await _surveyDataStore.GetSurveysByStateAsync(statusCode);
        }

        /// <summary>
        /// Retrieves Surveys by the backcheck status code provided.
        /// </summary>
        /// <param name="backCheckStatusCode">The backcheck status code.</param>
        /// <returns>List of surveys.</returns>
        public async Task<IEnumerable<Survey>> GetSurveysByBackCheckStatus(Models.Enums.Survey.BackCheckStatusCode backCheckStatusCode)
        {
            return await _surveyDataStore.GetSurveysByBackCheckStatus(backCheckStatusCode);
        }

        /// <summary>
        /// Gets a list of survey answers for survey by surveyid.
        /// </summary>
        /// <param name="surveyId">The survey id.</param>
        /// <returns>A list of survey answers.</returns>
        public async Task<IList<SurveyQuestionAnswer>> GetSurveyQuestionAnswersByBackCheckerAsync(Guid surveyId)
        {
            return await _surveyDataStore.GetSurveyQuestionAnswersByBackCheckerAsync(surveyId);
        }

        /// <summary>
        /// Get a list of Surveys for a prospect by Id
        /// </summary>
        /// <param name="prospectId">prospect id</param>
        /// <returns>Set of Survey for a prospect</returns>
        public async Task<IList<Survey>> GetSurveysByProspectId(Guid prospectId)
        {
            return await _surveyDataStore.GetSurveysByProspectIdAsync(prospectId);
        }

        /// <summary>
        /// Retrieves the current survey count by the state.
        /// </summary>
        /// <param name="surveyStatus">The survey state.</param>
        /// <returns>Survey count.</returns>
        public Task<int> GetSurveyCountByStatus(Models.Enums.Survey.StatusCode surveyStatus)
        {
            return _surveyDataStore.GetSurveyCountByStatusAsync(surveyStatus);
        }

        /// <summary>
        /// Gets the survey count by the backcheck status.
        /// </summary>
        /// <param name="backCheckSurveyStatus">The backcheck status.</param>
        /// <returns>Count of surveys.</returns>
        public Task<int> GetSurveyCountByBackCheckStatus(Models.Enums.Survey.BackCheckStatusCode backCheckSurveyStatus)
        {
            return _surveyDataStore.GetSurveyCountByBackCheckStatusAsync(backCheckSurveyStatus);
        }

        /// <summary>
        /// Gets the dependent questions.
        /// </summary>
        /// <param name="currentQuestion">Survey question</param>
        /// <param name="survey">Survey</param>
        /// <param name="questionOptionId">Currently selected option of the current question</param>
        /// <returns>List of Survey Questions.</returns>
        public async Task<List<SurveyQuestion>> GetDependentQuestions(SurveyQuestion currentQuestion, Survey survey, Guid questionOptionId)
        {
            if (currentQuestion == null)
            {
                throw new ArgumentNullException(nameof(currentQuestion));
            }

            var dependentQuestions = await _surveyDataStore.GetDependentSurveyQuestionsAsync(currentQuestion.Id, questionOptionId);

            if (dependentQuestions == null)
            {
                return null;
            }

            // Each dependent question gets its options and, if one exists, its stored answer;
            // otherwise it starts with an empty answer.
            for (var i = 0; i < dependentQuestions.Count; i++)
            {
                var dependentQuestion = dependentQuestions[i];
                dependentQuestion.SurveyQuestionOptions = await _surveyDataStore.GetOptionsForQuestionAsync(dependentQuestion.Id);

                var answer = (await _surveyDataStore.GetSurveyQuestionAnswerAsync(dependentQuestion, survey)).FirstOrDefault();

                if (answer == null)
                {
                    InitializeQuestion(dependentQuestion);
                }
                else
                {
                    // The stored answer's type replaces the question's type.
                    dependentQuestion.AnswerType = answer.AnswerType;
                    dependentQuestion.Answer = answer;

                    if (dependentQuestion.CanHaveDependentQuestions)
                    {
                        //get the selected option
                        if (dependentQuestion.Answer.QuestionOptionId.HasValue)
                        {
                            var selectedQuestion = dependentQuestion.SurveyQuestionOptions.FirstOrDefault(sqo => sqo.Id == dependentQuestion.Answer.QuestionOptionId.Value);
                            if (selectedQuestion != null)
                            {
                                //Mark question option as selected
                                selectedQuestion.IsSelected = true;

                                //set selected question option
                                dependentQuestion.SelectedAnswerOption = selectedQuestion;
                            }
                        }
                    }
                }
            }
            return dependentQuestions;
        }
        public Task<SurveyQuestion> GetSurveyQuestion(Guid questionOptionId)
        {
            if (questionOptionId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(nameof(questionOptionId));
            }
            return _surveyDataStore.GetSurveyQuestionByIdAsync(questionOptionId);
        }

        public Task<TradeCensusSurveyTemplate> GetSurveyTemplateById(Guid templateId)
        {
            if (templateId == Guid.Empty)
            {
                throw new ArgumentOutOfRangeException(nameof(templateId));
            }
            return _surveyDataStore.GetSurveyTemplateByIdAsync(templateId);
        }

        /// <summary>
        /// Submits the survey question answer.
        /// </summary>
        /// <param name="question">The question.</param>
        /// <param name="survey">The survey.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Question cannot be null.
        /// or
        /// survey cannot be null.
        /// </exception>
        public async Task SubmitSurveyQuestionAnswerAsync(SurveyQuestion question, Survey survey)
        {
            if (question == null)
            {
                throw new ArgumentNullException(nameof(question));
            }

            if (survey == null)
            {
                throw new ArgumentNullException(nameof(survey));
            }

            question.Answer.QuestionId = question.Id;
            question.Answer.SurveyId = survey.Id;
            // An answer with a CreatedOn came from the server and is updated; one made on the
            // device is created (a back checker updates with a resubmission counter of 1).
            if (question.Answer.CreatedOn != default(DateTime))
            {
                await _synchronizationContext.UpdateOnlineAsync(question.Answer);
            }
            else
            {
                await _synchronizationContext.CreateOnlineAsync(question.Answer);
            }
        }

        /// <summary>
        /// Update list of answers in stored backend
        /// </summary>
        /// <param name="uriDictionary"></param>
        /// <returns>Task for handling parallel work</returns>
        public async Task UpdateQuestionsWithPictureUriAsync(IDictionary<Guid, Uri> uriDictionary)
        {
            if (uriDictionary == null)
            {
                throw new ArgumentNullException(nameof(uriDictionary));
            }

            // With an empty dictionary the answers are not read at all.
            if (uriDictionary.Any())
            {
                var answers = await _surveyDataStore.GetSurveyQuestionAnswersForPictureQuestionsAsync();

                foreach (var answer in answers)
                {
                    // Answers are matched to URIs by FileId; answers whose FileId is not in the
                    // dictionary stay unchanged.
                    if (uriDictionary.ContainsKey(answer.FileId))
                    {
                        var uri = uriDictionary[answer.FileId].AbsoluteUri;

                        answer.SharePointUri = uri;
                        answer.StringValue = uri;
                        await _synchronizationContext.UpdateAsync(answer);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes multiple question option
        /// </summary>
        /// <param name="questionOptionAnswer">QuestionOptionAnswer</param>
        /// <returns></returns>
        public async Task DeleteMultipleQuestionOption(QuestionOptionAnswer questionOptionAnswer)
        {
            if (questionOptionAnswer == null)
                throw new ArgumentNullException(nameof(questionOptionAnswer));

            if (questionOptionAnswer.CreatedOn != default(DateTime))
            {
                await _synchronizationContext.DeleteAsync(questionOptionAnswer);
            }
            else
            {
                await _synchronizationContext.DeleteLocalAsync(questionOptionAnswer);
            }
        }

        /// <summary>
        /// Helper method to insert or update option.
        /// </summary>
        /// <param name="questionOptionAnswer">The questionOptionAnswer to save or update.</param>
        /// <returns></returns>
        public async Task SaveMultipleQuestionOptionAsync(QuestionOptionAnswer questionOptionAnswer)
        {

            if (questionOptionAnswer == null)
                throw new ArgumentNullException(nameof(questionOptionAnswer));

            await _synchronizationContext.CreateLocalAsync(questionOptionAnswer);
        }

        public async Task ProcessUploadedPictures()
        {
            var uploadedResults = await _documentContext.GetAllUploadResults();
            var pictureSyncItems = await _surveyDataStore.GetAllPicturesReadyForSync();


            if (uploadedResults.Any() && pictureSyncItems.Any())
            {
                foreach (var uploadedPicture in uploadedResults)
                {
                    // Upload results with no matching sync item are left in place and checked
                    // again on a later call.
                    var item = pictureSyncItems.FirstOrDefault(s => s.FileId == uploadedPicture.FileId);
                    if (item != null)
                    {
                        // Only Id, SharePointUri and StringValue are set, so UpdateAsync is given
                        // a partial answer keyed by the answer id.
                        var answer = new SurveyQuestionAnswer
                        {
                            Id = item.AnswerId,
                            SharePointUri = uploadedPicture.Value,
                            StringValue = uploadedPicture.Value
                        };

                        await _synchronizationContext.UpdateAsync(answer);
                        await _surveyDataStore.DeletePictureSyncItem(item);
                        // The sync item and upload result are deleted only after the answer update
                        // succeeds, so a failure leaves them for a retry.
                        await _documentContext.DeleteUploadResult(uploadedPicture);
                    }
                }
            }
        }

        /// <summary>
        /// Returns a flag indicating if there is survey and question data to start a survey.
        /// </summary>
        /// <returns>True if there is data to start a survey, otherwise false.</returns>
        public async Task<bool> HasSurveyDataToInitiate()
        {
            var template = await _surveyDataStore.GetSurveyTemplateAsync();
            if (template == null)
            {
                return false;
            }

            var questions = await _surveyDataStore.GetSurveyQuestionsByTemplateIdAsync(template.Id);
            return questions.Any();
        }

        /// <summary>
        /// Sets the last Item
        /// </summary>
        /// <param name="items">Items</param>
        public void SetLastItem(IList<SurveyQuestion> items)
        {
            // An empty list is left as it is; only the last question is marked.
            var last = items.LastOrDefault();
            if (last != null)
            {
                last.IsLastEntry = true;
            }
        }

        /// <summary>
        /// Helper method to save multiple question options asynchronously.
        /// </summary>
        /// <param name="questions">The survey questions to save options.</param>
        /// <returns>Awaitable task</returns>
        /// <exception cref="System.ArgumentNullException">questions</exception>
        private async Task SaveMultipleQuestionOptionsAsync(IList<SurveyQuestion> questions)
        {
            if (questions == null)
                throw new ArgumentNullException(nameof(questions));

            foreach (var question in questions.Where(q => q.AnswerType != SurveyAnswerType.SurveyComplete && q.CanHaveMultipleAnswers))
            {
                if (question.Answer != null && question.Answer.SurveyQuestionOptions != null &&
                    question.Answer.SurveyQuestionOptions.Any())
                {
                    foreach (var questionOptionAnswer in question.Answer.SurveyQuestionOptions)
                    {
                        //if the answer id is not set, which is the case if the answer was never persisted before,
                        //we need to set it here, otherwise the sync adapter will complain when we store the 
                        //product option to the db
                        if (questionOptionAnswer.AnswerId == Guid.Empty)
                        {
                            questionOptionAnswer.AnswerId = question.Answer.Id;
                        }
                        // Only option answers that have never been stored (CreatedOn still
                        // default) are created online; ones already stored are left as they are.
                        if (questionOptionAnswer.CreatedOn == default(DateTime))
                        {
                            // The single-option id is cleared for multi-answer questions so the
                            // answer keeps only the option answers, matching what
                            // SaveSurveyQuestionAnswerAsync does.
                            question.Answer.QuestionOptionId = null;
                            await _synchronizationContext.CreateOnlineAsync(questionOptionAnswer);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Retrieves a list of initialized questions for the specified template id.
        /// </summary>
        /// <param name="templateId">The template id.</param>
        /// <param name="surveyId">The survey id.</param>
        /// <param name="includeAnswers">Include answers in output</param>
        /// <returns>A list of survey questions for the specified template id.</returns>
        private async Task<IList<SurveyQuestion>> GetInitializedQuestionsForSurvey(Guid templateId, Guid surveyId, bool includeAnswers)
        {
            //Get an initialized set of survey questions with the corresponding options
            //for each answer
            var questions = await _surveyDataStore.GetSurveyQuestionsByTemplateIdAsync(templateId);
            // A template with no questions is treated as an error, not as an empty survey.
            if (questions == null || !questions.Any())
            {
                throw new Exception(Resources.Resources.ErrorMessageSurveyTemplateNoQuestions);
            }

            IList<SurveyQuestionAnswer> answers = new List<SurveyQuestionAnswer>();
            //Check if survey needs values for answered questions
            if (includeAnswers)
            {
                answers = await _surveyDataStore.GetSurveyQuestionAnswersAsync(surveyId); //For Existing Surveys 
            }

            foreach (var question in questions)
            {
                InitializeQuestion(question);

                //Get Q options and check if any option already exist
                if (question.CanHaveDependentQuestions &&
                    (question.SurveyQuestionOptions == null || !question.SurveyQuestionOptions.Any()))
                {

                    question.SurveyQuestionOptions = await _surveyDataStore.GetOptionsForQuestionAsync(question.Id);
                }

                if (includeAnswers)
                {
                    var answer = answers.FirstOrDefault(sqa => sqa.QuestionId == question.Id);

                    if (answer != null)
                    {
                        question.Answer = answer;
                    }

                    // Question.Answer is never null here, because InitializeQuestion has just
                    // given it an empty answer if none was stored.
                    if (question.AnswerType == Models.Enums.SurveyAnswerType.Picture && question.Answer.FileId != Guid.Empty)
                    {
                        question.Answer.ImageData = await _surveyDataStore.GetImageDataByIdAsync(question.Answer.FileId);
                    }

                    // Single-choice questions mark their one stored option; multi-answer questions
                    // are handled below from their option answers.
                    if (question.CanHaveDependentQuestions && question.Answer.QuestionOptionId.HasValue && !question.CanHaveMultipleAnswers)
                    {
                        var selectedQuestion = question.SurveyQuestionOptions.FirstOrDefault(sqo => sqo.Id == question.Answer.QuestionOptionId.Value);
                        if (selectedQuestion != null)
                        {
                            selectedQuestion.IsSelected = true;
                            question.SelectedAnswerOption = selectedQuestion;
                        }
                    }

                    if (answer != null && question.AnswerType == SurveyAnswerType.MultipleOptions && question.CanHaveMultipleAnswers)
                    {

                        question.Answer.SurveyQuestionOptions = await GetQuestionOptionAnswersAsync(answer.Id);
                        question.Answer.SelectedQuestionOptions = new List<SurveyQuestionOption>();
                        foreach (var questionOptionAnswer in question.Answer.SurveyQuestionOptions)
                        {
                            // Option answers whose option is no longer in the question's options
                            // are skipped.
                            var selectedQuestionOption = question.SurveyQuestionOptions.FirstOrDefault(sqo => sqo.Id == questionOptionAnswer.QuestionOptionId);
                            if (selectedQuestionOption != null)
                            {
                                selectedQuestionOption.IsSelected = true;
                                question.Answer.SelectedQuestionOptions.Add(selectedQuestionOption);
                            }
                        }
                    }
                }
            }

            return questions;
        }

        /// <summary>
        /// Retrieves the survey completed question.
        /// </summary>
        /// <returns>Survey completed question.</returns>
        private SurveyQuestion GetSurveyCompletedQuestion()
        {
            return new SurveyQuestion
            {
                AnswerType = SurveyAnswerType.SurveyComplete,
                IsMandatory = true,
                QuestionVisibility = Models.Enums.SurveyQuestion.QuestionVisibility.Always
            };
        }

        /// <summary>
        /// Generates the survey identifier.
        /// </summary>
        /// <returns>The generated survey id.</returns>
        private string GenerateSurveyId()
        {
            return DateTime.Now.Ticks.ToString();
        }

        /// <summary>
        /// Initializes a survey question.
        /// </summary>
        /// <param name="question">The question.</param>
        private void InitializeQuestion(SurveyQuestion question)
        {
            var emptyAnswer = new SurveyQuestionAnswer
            {
                QuestionId = question.Id,
                Name = question.QuestionText.LimitStringLength(Constants.QuestionTextMaxLength),
                AnswerType = question.AnswerType
            };

            question.Answer = emptyAnswer;
        }

        /// <summary>
        /// Updates the survey.
        /// </summary>
        /// <param name="survey">The survey to be updated.</param>
        /// <param name="questions">Collection of questions</param>
        /// <returns>Updated survey.</returns>
        private async Task UpdateSurvey(Survey survey, IList<SurveyQuestion> questions)
        {
            await ProcessSharePointPictures(survey, questions);

            foreach (var question in questions.Where(q => q.AnswerType != SurveyAnswerType.SurveyComplete))
            {
                await SubmitSurveyQuestionAnswerAsync(question, survey);
            }

            await _synchronizationContext.UpdateOnlineAsync(survey);
        }

        /// <summary>
        /// Creates the survey.
        /// </summary>
        /// <param name="survey">The survey.</param>
        /// <param name="questions">Collection of questions</param>
        /// <returns>The completed task.</returns>
        private async Task CreateSurvey(Survey survey, IList<SurveyQuestion> questions)
        {
            await ProcessSharePointPictures(survey, questions);
            
            foreach (var question in questions.Where(q => q.AnswerType != SurveyAnswerType.SurveyComplete))
            {
                if (survey.Answers == null)
                {
                    survey.Answers = new List<SurveyQuestionAnswer>();
                }
                survey.Answers.Add(question.Answer);
            }

            await _synchronizationContext.CreateOnlineAsync(survey);
        }

        /// <summary>
        /// Gets the default metadata for the
        /// current survey.
        /// </summary>
        /// <param name="survey">The current survey.</param>
        /// <returns></returns>
        private async Task<Dictionary<string, string>> GetMetaData(Survey survey)
        {
            var timestamp = DateTime.Now.ToString("yyyyMMddHHmmss");

            var metadata = new Dictionary<string, string>();

            metadata.Add("Timestamp", timestamp);
            metadata.Add("Outlet", survey.Name);
            var user = await _currentUserService.GetCurrentLoggedInUser();
            var enumeratorId = user != null ? user.FullName : string.Empty;

            metadata.Add("SurveyId", survey.SurveyId);
            metadata.Add("EnumeratorId", enumeratorId);

            var currentUser = _synchronizationContext.GetCurrentUser();

            if (currentUser != null)
            {
                if (currentUser.Profile != null)
                {
                    // The "_x0020_" parts encode spaces in SharePoint internal field names.
                    metadata.Add("User_x0020_Role_x0020_Profile", currentUser.Profile.Name);
                }

                var territory = await _currentUserService.GetCurrentUserTradeCensusTerritoryAsync();
                if (territory != null)
                {
                    metadata.Add("Territory", territory.Name);
                }
            }
            var businessUnit = await _currentUserService.GetCurrentUserBusinessUnitAsync();

            if (businessUnit != null)
            {
                metadata.Add("Business_x0020_Unit", businessUnit.Name);
            }

            // Location is "latitude,longitude" with the default number format of the current
            // culture.
            metadata.Add("Location", $"{survey.Latitude},{survey.Longitude}");

            return metadata;
        }

        /// <summary>
        /// Gets the user name without the domain part included.
        /// </summary>
        /// <param name="fullUsername">The full username.</param>
        /// <returns></returns>
        private string GetUserNameWithoutDomain(string fullUsername)
        {
            // With no '@' the whole username is returned.
            return (fullUsername).Split(new[] { '@' }).FirstOrDefault();
        }

        /// <summary>
        /// Processes the share point pictures for the specified survey.
        /// </summary>
        /// <param name="survey">The survey.</param>
        /// <returns></returns>
        private async Task ProcessSharePointPictures(Survey survey, IList<SurveyQuestion> questions)
        {
            try
            {
                var metaData = await GetMetaData(survey);

                // Only picture questions that still hold image bytes are uploaded, so a picture
                // already uploaded and cleared from the device is not sent twice.
                foreach (var question in questions.Where(q => q.AnswerType == Models.Enums.SurveyAnswerType.Picture && q.Answer != null && q.Answer.ImageData != null))
                {
                    // The same metadata dictionary is reused for every picture, so the Question
                    // entry is overwritten, not added again, which would throw on a duplicate key.
                    if (metaData.ContainsKey("Question"))
                    {
                        metaData["Question"] = question.QuestionText;
                    }
                    else
                    {
                        metaData.Add("Question", question.QuestionText);
                    }

                    var libraryName = await GetSharePointLibraryName("Trade Census Pictures");

                    var file = await _documentContext.AddFileAsync($"{libraryName}/{survey.Id}_{question.Id}_{GetUserNameWithoutDomain(survey.Username)}.png",
                      question.Answer.ImageData.Data, metaData);

                    //Link now question answer with uploaded document
                    question.Answer.FileId = file.Id;

                    var pictureSyncItem = new PictureSyncItem
                    {
                        FileId = file.Id,
                        AnswerId = question.Answer.Id
                    };

                    // The sync item pairs the uploaded file with its answer;
                    // ProcessUploadedPictures later uses it to write the upload URI onto that
                    // answer.
                    await _surveyDataStore.InsertPictureSyncItem(pictureSyncItem);
                    await SaveSurveyQuestionAnswerAsync(question, survey);
                    // Local image bytes are removed only after the upload, the sync item and the
                    // answer save have all succeeded.
                    await RemoveLocalDeviceImageData(question.Answer.ImageData.Id);
                }
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Gets the name of the share point library.
        /// </summary>
        /// <param name="baseLibraryName">Name of the base library.</param>
        /// <returns>The custom library name if a business unit is present.</returns>
        private async Task<string> GetSharePointLibraryName(string baseLibraryName)
        {
            var businessUnit = await _currentUserService.GetCurrentUserBusinessUnitAsync();

            // The business unit name is prefixed only when that unit asks for it, for example
            // "North Trade Census Pictures".
            if (businessUnit != null && businessUnit.UseBusinessUnitNameForSharePointLibrary == true)
            {
                return $"{businessUnit.Name} {baseLibraryName}";
            }

            return baseLibraryName;
        }

        /// <summary>
        /// Marks the prospect as completed.
        /// </summary>
        /// <param name="survey"></param>
        /// <returns></returns>
        private async Task MarkProspectAsCompleted(Survey survey)
        {
            if (survey.ProspectId != Guid.Empty)
            {
                var prospect = await _prospectService.RetrieveProspectById(survey.ProspectId);
                prospect.StatusCode = Models.Enums.Prospect.StatusCode.Contacted;
                await _prospectService.SaveProspect(prospect);
            }
        }

        /// <summary>
        /// Abandon prospect survey
        /// </summary>
        /// <param name="survey"></param>
        /// <returns></returns>
        private async Task AbandonProspectSurvey(Survey survey)
        {
            if (survey.ProspectId != Guid.Empty)
            {
                var prospect = await _prospectService.RetrieveProspectById(survey.ProspectId);

                //If prospect is not contacted, or contact sheet is not completed... 
                if (prospect.StatusCode == Models.Enums.Prospect.StatusCode.New)
                {
                    return;
                }

                //If prospect was completed, then a submitted survey must be abandoned
                //then the Prospect Status must revert to new, so the prospect never gets
                //lost
                prospect.StatusCode = Models.Enums.Prospect.StatusCode.New;
                await _prospectService.SaveProspect(prospect);
            }
        }

        /// <summary>
        /// If answerid is passed, then return only results with it
        /// </summary>
        /// <param name="answerId">answer id</param>
        /// <returns>List of Question Option Answer</returns>
        private async Task<List<QuestionOptionAnswer>> GetQuestionOptionAnswersAsync(Guid answerId)
        {
            // An empty answer id skips the store and returns an empty list.
            if (answerId == Guid.Empty)
            {
                return new List<QuestionOptionAnswer>();
            }

            return await _surveyDataStore.GetQuestionOptionAnswersAsync(answerId);
        }

        /// <summary>
        /// Removing stored image data once it has synced to SharePoint
        /// </summary>
        /// <param name="fileId">File Id</param>
        /// <returns>Task</returns>
        private async Task RemoveLocalDeviceImageData(Guid fileId)
        {
            // An empty id means there is no stored image, so nothing is removed.
            if (fileId == Guid.Empty)
            {
                return;
            }

            await _surveyDataStore.RemoveImageDataByIdAsync(fileId);
        }

    }
}
