/*
 * Runs one survey on screen. Initialize receives the survey, or resume data, and Load builds the
 * ordered question path in SurveyQuestions once. ShowQuestion is the only place that changes the
 * current question, and it mirrors that question into CurrentQuestions and its combo children into
 * ComboQuestions for binding. Next validates, saves and recalculates dependent questions before
 * moving on; Previous only moves back. Submit, Abandon and Keep as draft hand the survey to the
 * survey service and return to the root page.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Talnerex.SEM.SharePoint;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Common;
using Talnerex.TradeCensus.Mobile.Factories;
using Talnerex.TradeCensus.Mobile.Managers;
using Talnerex.TradeCensus.Mobile.Models;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Services.Interfaces;
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.ViewModels
{
    /// <summary>
    /// Takes a survey one question after another: saves each answer when moving on, shows the
    /// dependent questions of the chosen options, takes pictures, checks mandatory questions and
    /// submits, abandons or keeps the survey as a draft.
    /// </summary>
    public class SurveyPageViewModel : BaseViewModel
    {
        #region Attributes

        private readonly ISurveyService _surveyService;
        private readonly IQuestionManager _questionManager;
        private readonly ICurrentUserService _currentUserService;
        private Survey _survey;
        private SurveyQuestion _currentSurveyQuestion;
        /// <summary>
        /// Id of the question to resume at; it is compared with each question's Id.ToString().
        /// </summary>
        private string _resumeQuestionId;
        /// <summary>
        /// Picture data to attach to the resumed question when the user accepts resuming.
        /// </summary>
        private byte[] _resumeImageData;

        #endregion Attributes

        public SurveyPageViewModel(INavigation navigation, IAnalyticsService analyticsService, ISynchronizationContext synchronizationContext, IDialogService dialogService, IDocumentContext documentContext, IProspectService prospectService, ICurrentUserService currentUserService, ISurveyService surveyService, IQuestionManager questionManager)
            : base(navigation, analyticsService, synchronizationContext, dialogService, documentContext, prospectService, currentUserService, surveyService)
        {
            _surveyService = surveyService;
            _questionManager = questionManager;
            _currentUserService = currentUserService;
            SurveyQuestions = new ObservableCollection<SurveyQuestion>();
            CurrentQuestions = new ObservableCollection<SurveyQuestion>();
            ComboQuestions = new ObservableCollection<SurveyQuestion>();
            NextCommand = new Command(async () => await NextQuestion());
            // Goes back without validating or saving; at the first question the index is -1, which
            // ShowQuestion ignores.
            PreviousCommand = new Command(() => ShowQuestion(SurveyQuestions.IndexOf(CurrentSurveyQuestion) - 1));
            TakePictureCommand = new Command(async () => await TakePicture());
            SubmitCommand = new Command(async () => await SubmitSurvey());
            AbandonCommand = new Command(async () => await AbandonSurvey());
            KeepAsDraftCommand = new Command(async () => await KeepAsDraft());
        }

        #region Commands

        public ICommand NextCommand { get; set; }
        public ICommand PreviousCommand { get; set; }
        public ICommand TakePictureCommand { get; set; }
        public ICommand SubmitCommand { get; set; }
        public ICommand AbandonCommand { get; set; }
        public ICommand KeepAsDraftCommand { get; set; }

        #endregion Commands

        #region Bindable Properties

        public Survey Survey
        {
            get { return _survey; }
            set
            {
                _survey = value;
                NotifyPropertyChanged("Survey");
            }
        }

        /// <summary>
        /// The questions on the survey's path, dependent questions right after the question whose
        /// option unlocked them; the completion question is last.
        /// </summary>
        public ObservableCollection<SurveyQuestion> SurveyQuestions { get; set; }

        /// <summary>
        /// Holds only the current question, so the page shows it through the
        /// QuestionTypeTemplateSelector.
        /// </summary>
        public ObservableCollection<SurveyQuestion> CurrentQuestions { get; set; }

        /// <summary>
        /// The child questions of the current combo-screen question.
        /// </summary>
        public ObservableCollection<SurveyQuestion> ComboQuestions { get; set; }

        public SurveyQuestion CurrentSurveyQuestion
        {
            get { return _currentSurveyQuestion; }
            set
            {
                // Unsubscribes from the previous question, so only the shown question can raise
                // HasPicture.
                if (_currentSurveyQuestion != null)
                    _currentSurveyQuestion.PropertyChanged -= CurrentSurveyQuestion_PropertyChanged;
                _currentSurveyQuestion = value;
                if (_currentSurveyQuestion != null)
                    _currentSurveyQuestion.PropertyChanged += CurrentSurveyQuestion_PropertyChanged;
                // The derived properties below all depend on the current question, so each one is
                // notified with it.
                NotifyPropertyChanged("CurrentSurveyQuestion");
                NotifyPropertyChanged("IsPictureQuestion");
                NotifyPropertyChanged("HasPicture");
                NotifyPropertyChanged("IsSurveyCompletedQuestion");
                NotifyPropertyChanged("HasPreviousQuestion");
                NotifyPropertyChanged("QuestionProgress");
            }
        }

        public bool IsBackChecker { get; set; }

        public bool IsPictureQuestion => CurrentSurveyQuestion?.AnswerType == SurveyAnswerType.Picture;

        public bool HasPicture => IsPictureQuestion && IsAnswered(CurrentSurveyQuestion);

        public bool IsSurveyCompletedQuestion => CurrentSurveyQuestion?.AnswerType == SurveyAnswerType.SurveyComplete;

        /// <summary>
        /// IndexOf returns -1 for a null or missing question, which gives false.
        /// </summary>
        public bool HasPreviousQuestion => SurveyQuestions.IndexOf(CurrentSurveyQuestion) > 0;

        /// <summary>
        /// For example, the third of twelve questions shows "3/12"; the total grows when dependent
        /// questions are inserted.
        /// </summary>
        public string QuestionProgress => CurrentSurveyQuestion == null ? string.Empty : $"{SurveyQuestions.IndexOf(CurrentSurveyQuestion) + 1}/{SurveyQuestions.Count}";

        #endregion Bindable Properties

        /// <summary>
        /// Takes a Survey, or a ResumeSurveyContainer to reopen the survey at its saved question.
        /// </summary>
        internal override void Initialize(object parameter)
        {
            // Resume data is kept in fields until Load, where the path exists to find the question
            // in.
            if (parameter is ResumeSurveyContainer container)
            {
                Survey = container.Survey;
                _resumeQuestionId = container.QuestionId;
                _resumeImageData = container.ImageData;
            }
            else
            {
                Survey = parameter as Survey;
            }
        }

        protected override async void Load()
        {
            base.Load();
            // The page appears again after the camera or a dialog; the questions stay where they
            // are.
            if (Survey == null || SurveyQuestions.Any())
                return;

            var user = await _currentUserService.GetCurrentLoggedInUser();
            // Set before filtering, because the filter below depends on it.
            IsBackChecker = user?.TradeCensusRole == (int)TradeCensusRole.BackChecker;
            // A survey reopened from a list carries its template without questions or answers.
            if (Survey.Template?.Questions == null)
                Survey = await _surveyService.GetSurveyById(Survey.Id);

            // Back checkers answer only the back-check questions; combo-screen children show inside
            // their parent.
            var questions = Survey.Template.Questions.Where(q => q.QuestionVisibility == Models.Enums.SurveyQuestion.QuestionVisibility.Always && q.ParentQuestionId == null
                && (!IsBackChecker || q.IsForBackChecking || q.AnswerType == SurveyAnswerType.SurveyComplete));
            // The filtered questions go through the question manager together with the template,
            // and what it yields is appended in that order.
            foreach (var question in _questionManager.RetrieveQuestionsFromExistingSurvey(Survey.Template, questions))
                SurveyQuestions.Add(question);
            _surveyService.SetLastItem(SurveyQuestions);

            var index = 0;
            // Without resume data nothing matches, since Id.ToString() is never null, so the
            // survey starts at the first question.
            var resumeQuestion = SurveyQuestions.FirstOrDefault(q => q.Id.ToString() == _resumeQuestionId);
            // Resuming needs both the saved question on the path and the user's confirmation;
            // otherwise the survey starts at index 0 and the saved picture is not attached.
            if (resumeQuestion != null && await UserDialogService.ConfirmAsync(Resources.Resources.ContinueSurveyMessage, Resources.Resources.ContinueSurveyTitle, Resources.Resources.ContinueSurveyAnswerOk, Resources.Resources.ContinueSurveyAnswerNo))
            {
                index = SurveyQuestions.IndexOf(resumeQuestion);
                if (_resumeImageData != null)
                    _questionManager.AddPictureToQuestion(resumeQuestion, _resumeImageData);
            }
            ShowQuestion(index);
        }

        /// <summary>
        /// Marks the tapped option: toggles it on a multiple-answer question, otherwise replaces
        /// the earlier choice.
        /// </summary>
        public void SelectOption(SurveyQuestionOption option)
        {
            var question = CurrentSurveyQuestion;
            // Taps are ignored until the question has an Answer object to record them in.
            if (option == null || question?.Answer == null)
                return;

            if (question.CanHaveMultipleAnswers)
            {
                // Creates the selection list on first use and stores it on the answer.
                var selected = question.Answer.SelectedQuestionOptions ?? (question.Answer.SelectedQuestionOptions = new List<SurveyQuestionOption>());
                option.IsSelected = !option.IsSelected;
                if (option.IsSelected)
                    selected.Add(option);
                else
                    selected.Remove(option);
            }
            else
            {
                question.SelectedAnswerOption = null;
                question.SelectedAnswerOption = option;
                // Both the option id and its Value are stored: IsAnswered checks the id for
                // questions with dependent questions, and the StringValue check for the others.
                question.Answer.QuestionOptionId = option.Id;
                question.Answer.StringValue = option.Value;
            }
            // Any selection hides the mandatory warning.
            question.ShowMandatoryQuestionMessage = false;
        }

        /// <summary>
        /// A question counts as answered by its kind: a chosen option, a picture, every combo
        /// entry, or some text; statements and the completion question always do.
        /// </summary>
        internal bool IsAnswered(SurveyQuestion question)
        {
            // The checks run in order: the answer type first, then option-based questions, then
            // plain text.
            switch (question.AnswerType)
            {
                case SurveyAnswerType.Statement:
                case SurveyAnswerType.SurveyComplete:
                    return true;
                case SurveyAnswerType.Picture:
                    // A picture counts either when taken in memory now or when a file id from an
                    // earlier save exists.
                    return question.Answer.ImageData != null || question.Answer.FileId != Guid.Empty;
                case SurveyAnswerType.ComboScreen:
                    // The combo answer is complete only when every child has text; a combo
                    // question with no children counts as answered, because All over an empty set
                    // is true.
                    return GetComboQuestions(question).All(q => !string.IsNullOrWhiteSpace(q.Answer.IntegerAnswerString));
            }
            if (question.CanHaveDependentQuestions)
            {
                // Multiple-answer questions need at least one option selected; single-answer
                // questions need an option id.
                return question.CanHaveMultipleAnswers
                    ? question.Answer.SelectedQuestionOptions != null && question.Answer.SelectedQuestionOptions.Any()
                    : question.Answer.QuestionOptionId.HasValue;
            }
            return !string.IsNullOrWhiteSpace(question.Answer.StringValue);
        }

        private IEnumerable<SurveyQuestion> GetComboQuestions(SurveyQuestion question)
        {
            // Children are looked up in the whole template, because Load keeps them off the path.
            return Survey.Template.Questions.Where(q => q.ParentQuestionId == question.Id);
        }

        private void ShowQuestion(int index)
        {
            // Out-of-range indexes are ignored, which covers Previous at the first question and
            // moving past the last one.
            if (index < 0 || index >= SurveyQuestions.Count)
                return;

            CurrentSurveyQuestion = SurveyQuestions[index];
            CurrentQuestions.Clear();
            CurrentQuestions.Add(CurrentSurveyQuestion);
            ComboQuestions.Clear();
            // Only combo-screen questions fill ComboQuestions; for the others it stays empty after
            // the Clear above.
            if (CurrentSurveyQuestion.AnswerType == SurveyAnswerType.ComboScreen)
            {
                foreach (var comboQuestion in GetComboQuestions(CurrentSurveyQuestion))
                    ComboQuestions.Add(comboQuestion);
            }
        }

        private void CurrentSurveyQuestion_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // QuestionManager raises Answer once a taken picture is resized and attached.
            if (e.PropertyName == nameof(SurveyQuestion.Answer))
                NotifyPropertyChanged("HasPicture");
        }

        private async Task NextQuestion()
        {
            var question = CurrentSurveyQuestion;
            // The completion question ends the path, so Next does nothing there.
            if (question == null || question.AnswerType == SurveyAnswerType.SurveyComplete)
                return;

            // A mandatory question that is not answered shows its warning and stays on screen.
            if (question.IsMandatory && !IsAnswered(question))
            {
                question.ShowMandatoryQuestionMessage = true;
                return;
            }
            question.ShowMandatoryQuestionMessage = false;

            try
            {
                // The answer is saved before the dependent questions are recalculated from it.
                await SaveQuestion(question);
                if (question.CanHaveDependentQuestions)
                    await RecalculateDependentQuestions(question);
            }
            catch (Exception ex)
            {
                // On any failure the message is shown and the current question stays on screen.
                await UserDialogService.AlertAsync(ex.Message, Resources.Resources.ErrorMessageTitleSurveyError);
                return;
            }
            // The index is read after the recalculation, so newly inserted dependent questions
            // come next.
            ShowQuestion(SurveyQuestions.IndexOf(question) + 1);
        }

        /// <summary>
        /// Saves an answered question: typed text is parsed into the answer's typed value, and the
        /// options of a multiple-answer question are added or deleted to match the selection.
        /// </summary>
        private async Task SaveQuestion(SurveyQuestion question)
        {
            // Statements and unanswered questions are not saved.
            if (question?.Answer == null || question.AnswerType == SurveyAnswerType.Statement || !IsAnswered(question))
                return;

            if (question.AnswerType == SurveyAnswerType.ComboScreen)
            {
                // Each child's typed text is parsed into its typed value.
                foreach (var comboQuestion in GetComboQuestions(question))
                    comboQuestion.Answer.SetAnswer(comboQuestion.Answer.IntegerAnswerString);
            }
            else if (!question.CanHaveDependentQuestions && question.AnswerType != SurveyAnswerType.Picture)
            {
                // Only text answers are parsed here; option and picture answers are already set on
                // the answer.
                question.Answer.SetAnswer(question.Answer.StringValue);
            }
            await _questionManager.SaveAnswer(false, Survey, question);

            // Only multiple-answer questions of type MultipleOptions go on to store their options
            // as separate rows.
            if (!question.CanHaveMultipleAnswers || question.AnswerType != SurveyAnswerType.MultipleOptions)
                return;

            var selected = question.Answer.SelectedQuestionOptions;
            var stored = question.Answer.SurveyQuestionOptions ?? (question.Answer.SurveyQuestionOptions = new List<QuestionOptionAnswer>());
            // Brings the stored rows in line with the selection: with stored {A, B} and selected
            // {B, C}, A is deleted, C is added and B is left. ToList takes a snapshot, so removing
            // entries during the loop is allowed.
            foreach (var optionAnswer in stored.Where(a => selected.All(o => o.Id != a.QuestionOptionId)).ToList())
            {
                await _surveyService.DeleteMultipleQuestionOption(optionAnswer);
                stored.Remove(optionAnswer);
            }
            foreach (var option in selected.Where(o => stored.All(a => a.QuestionOptionId != o.Id)).ToList())
            {
                // The new row points to the answer's Id, which SaveAnswer above has already
                // handled.
                var optionAnswer = new QuestionOptionAnswer { QuestionOptionId = option.Id, AnswerId = question.Answer.Id };
                await _surveyService.SaveMultipleQuestionOptionAsync(optionAnswer);
                stored.Add(optionAnswer);
            }
        }

        /// <summary>
        /// Drops the dependent questions of options no longer chosen (with their answers and their
        /// own dependents) and inserts those of the chosen options right after the question.
        /// </summary>
        private async Task RecalculateDependentQuestions(SurveyQuestion question)
        {
            // The ids of the options that are chosen now; these options keep their dependent
            // questions.
            var optionIds = question.CanHaveMultipleAnswers
                ? question.Answer.SelectedQuestionOptions.Select(o => o.Id).ToList()
                : new List<Guid> { question.Answer.QuestionOptionId.Value };
            // Dependent questions of dropped options are removed before new ones are inserted.
            await RemoveDependentQuestions(question, optionIds);

            var dependentQuestions = new List<SurveyQuestion>();
            if (question.CanHaveMultipleAnswers)
            {
                foreach (var optionId in optionIds)
                    dependentQuestions.AddRange(await _surveyService.GetDependentQuestions(question, Survey, optionId) ?? new List<SurveyQuestion>());
            }
            else
            {
                dependentQuestions.AddRange(await _questionManager.RecalculateDependentQuestions(question, Survey));
            }

            var index = SurveyQuestions.IndexOf(question);
            // Questions already on the path are skipped, so the dependents of options that are
            // still chosen are not duplicated. New ones go directly after the question, in the
            // order returned: with the question at index 4, two new ones land at 5 and 6.
            foreach (var dependentQuestion in dependentQuestions.Where(d => SurveyQuestions.All(q => q.Id != d.Id)))
                SurveyQuestions.Insert(++index, dependentQuestion);
        }

        private async Task RemoveDependentQuestions(SurveyQuestion question, IList<Guid> keptOptionIds)
        {
            // Dependents are found by PrecedingQuestionId and ShowForSelectedOption, with a null
            // option read as Guid.Empty. The recursive call with an empty list removes their own
            // dependents at every depth. ToList takes a snapshot before any removal.
            foreach (var dependentQuestion in SurveyQuestions.Where(q => q.PrecedingQuestionId == question.Id && !keptOptionIds.Contains(q.ShowForSelectedOption ?? Guid.Empty)).ToList())
            {
                await RemoveDependentQuestions(dependentQuestion, new List<Guid>());
                SurveyQuestions.Remove(dependentQuestion);
                // Only an answer that was saved (it then carries the survey id) is removed.
                if (dependentQuestion.Answer != null && dependentQuestion.Answer.SurveyId != Guid.Empty)
                    await _surveyService.RemoveSurveyQuestionAnswerAsync(dependentQuestion);
            }
        }

        private async Task TakePicture()
        {
            var question = CurrentSurveyQuestion;
            if (!IsPictureQuestion)
                return;

            // Without a camera the user only gets an alert.
            if (!PluginFactory.MediaPlugin.IsCameraAvailable)
            {
                await UserDialogService.AlertAsync(Resources.Resources.NoCameraMessage, Resources.Resources.NoCameraTitle, Resources.Resources.NoCameraOkButton);
                return;
            }

            var file = await PluginFactory.MediaPlugin.TakePhotoAsync(PlatformConfig.CameraMediaOptions);
            // A null file, meaning no photo was taken, leaves the question unchanged.
            if (file != null)
            {
                // HasPicture is updated later through the PropertyChanged handler, when the
                // manager raises Answer.
                _questionManager.AddPictureToQuestion(question, file);
                question.ShowMandatoryQuestionMessage = false;
            }
        }

        private async Task SubmitSurvey()
        {
            // The first open mandatory question is shown with its warning instead of submitting.
            var openQuestion = SurveyQuestions.FirstOrDefault(q => q.IsMandatory && !IsAnswered(q));
            // The search covers only the questions on the path, including any inserted dependent
            // questions.
            if (openQuestion != null)
            {
                await UserDialogService.AlertAsync(Resources.Resources.SubmitSurveyValidationOpenMandatoryQuestionsMessage, null, Resources.Resources.SubmitSurveyValidationOpenMandatoryQuestionsOkButton);
                openQuestion.ShowMandatoryQuestionMessage = true;
                ShowQuestion(SurveyQuestions.IndexOf(openQuestion));
                return;
            }

            // Nothing is sent unless the user confirms.
            if (!await UserDialogService.ConfirmAsync(Resources.Resources.SubmitValidationMessage, Resources.Resources.Confirm))
                return;

            try
            {
                var questions = SurveyQuestions.ToList();
                // Combo children are taken from the template and not from the path, and only those
                // with text are sent with the path.
                var subQuestions = questions.Where(q => q.AnswerType == SurveyAnswerType.ComboScreen)
                    .SelectMany(GetComboQuestions).Where(q => q.Answer.IntegerAnswerString != null).ToList();
                // A submitted back check leaves the Pending queue on the server as well (the home
                // page moves it to Draft only locally).
                if (IsBackChecker)
                    Survey.BackCheckStatus = Models.Enums.Survey.BackCheckStatusCode.Draft;
                await _surveyService.SubmitSurveyAsync(Survey, questions, subQuestions);
                await UserDialogService.AlertAsync(Resources.Resources.SurveySubmittedDedicationMessage, Resources.Resources.SurveySubmittedMessage);
                // Returns to the root page only after the survey is submitted and the confirmation
                // alert is closed.
                await Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                // On failure the user stays on the survey with the message shown.
                await UserDialogService.AlertAsync(ex.Message, Resources.Resources.ErrorMessageTitleSurveyError);
            }
        }

        private async Task AbandonSurvey()
        {
            // A refusal leaves the survey as it is.
            if (!await UserDialogService.ConfirmAsync(Resources.Resources.AbandonValidationmessage, Resources.Resources.Confirm))
                return;

            // A back check goes back to the queue; an enumerator's survey is abandoned.
            if (IsBackChecker)
                await _surveyService.CancelBackCheckSurvey(Survey);
            else
                await _surveyService.RemoveSurveyOnCancel(Survey);
            // Returns to the root page whichever of the two branches ran.
            await Navigation.PopToRootAsync();
        }

        private async Task KeepAsDraft()
        {
            try
            {
                // Only the current question is saved here, because questions left through Next
                // were already saved; an unanswered current question is skipped by SaveQuestion's
                // check.
                await SaveQuestion(CurrentSurveyQuestion);
                // Then the whole survey, with the current path, is saved as a draft.
                await _surveyService.SaveSurveyAsync(Survey, SurveyQuestions, false);
                await Navigation.PopToRootAsync();
            }
            catch (Exception ex)
            {
                await UserDialogService.AlertAsync(ex.Message, Resources.Resources.ErrorMessageTitleSurveyError);
            }
        }
    }
}
