/*
 * Chooses the display template for each survey question from its answer type, returning one of
 * eight template properties that callers assign before the selector is used.
 */
using Xamarin.Forms;

namespace Talnerex.TradeCensus.Mobile.Selectors
{
    using Models;
    using Models.Enums;

    public class QuestionTypeTemplateSelector: DataTemplateSelector
    {
        public QuestionTypeTemplateSelector()
        {
        }

        public DataTemplate MultipleChoiceDataTemplate { get; set; }
        public DataTemplate FreeTextDataTemplate { get; set; }
        public DataTemplate NumericDataTemplate { get; set; }
        public DataTemplate PictureDataTemplate { get; set; }
        public DataTemplate StatementDataTemplate { get; set; }
        public DataTemplate LongNumbersDataTemplate { get; set; }
        public DataTemplate ComboScreenDataTemplate { get; set; }
        public DataTemplate SurveyCompletedDataTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // Any item that is not a SurveyQuestion, including null, gets a null template, so the
            // list shows no template for it.
            var surveyQuestion = item as SurveyQuestion;
            if (surveyQuestion == null) 
                return null;

            switch (surveyQuestion.AnswerType)
            {
                case SurveyAnswerType.SurveyComplete:
                    return SurveyCompletedDataTemplate;
                case SurveyAnswerType.Statement:
                    return StatementDataTemplate;
                case SurveyAnswerType.LongNumbers:
                    return LongNumbersDataTemplate;
                case SurveyAnswerType.ComboScreen:
                    return ComboScreenDataTemplate;
                // The three answer types that offer fixed choices share one multiple-choice
                // template.
                case SurveyAnswerType.YesNoOrNa:
                case SurveyAnswerType.YesOrNo:
                case SurveyAnswerType.MultipleOptions:
                    return MultipleChoiceDataTemplate;
                case SurveyAnswerType.FreeText:
                    return FreeTextDataTemplate;
                // Whole numbers, decimals and currency share one numeric template.
                case SurveyAnswerType.WholeNumber:
                case SurveyAnswerType.Decimal:
                case SurveyAnswerType.Currency:
                    return NumericDataTemplate;
                case SurveyAnswerType.Picture:
                    return PictureDataTemplate;
                // Answer types not listed above fall back to the free-text template. A template
                // property that was never assigned is returned as null.
                default:
                    return FreeTextDataTemplate;
            }
        }
    }
}
