using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.Models.Enums;
using Talnerex.TradeCensus.Mobile.Models.Enums.SurveyQuestionAnswerType;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SQLite;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Model class
    /// Represents the answer given to a survey question; the value is held in the field of its answer type
    /// </summary>
    public sealed class SurveyQuestionAnswer : TrackableEntity
    {
        /// <summary>
        /// Refference to the survey
        /// </summary>
        public Guid SurveyId { get; set; }

        /// <summary>
        /// Refference to the question
        /// </summary>
        public Guid QuestionId { get; set; }

        /// <summary>
        /// Refference to the chosen option of a single choice question
        /// </summary>
        public Guid? QuestionOptionId { get; set; }

        /// <summary>
        /// Index of the answer
        /// </summary>
        public int? Index { get; set; }

        /// <summary>
        /// Name of the answer (the question text)
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of the answer
        /// </summary>
        public SurveyAnswerType AnswerType { get; set; }

        public int? IntegerAnswer { get; set; }

        public decimal? DecimalAnswer { get; set; }

        public bool? BooleanAnswer { get; set; }

        public DateTime? DateTimeAnswer { get; set; }

        public SurveyQuestionAnswerYesNoNA? YesNoNAAnswer { get; set; }

        public string FreeTextAnswer { get; set; }

        public string LongNumbersAnswer { get; set; }

        /// <summary>
        /// The answer as text
        /// </summary>
        public string StringValue { get; set; }

        public decimal? CurrencyAnswer { get; set; }

        /// <summary>
        /// Enumerator id of the survey taker
        /// </summary>
        public string Username { get; set; }

        /// <summary>
        /// Uri of the uploaded picture of a picture question
        /// </summary>
        public string SharePointUri { get; set; }

        /// <summary>
        /// Who answered: a value of Models.Enums.Users.EnumeratorType
        /// </summary>
        public int? AnsweredBy { get; set; }

        /// <summary>
        /// Local status of the answer; inactive answers are removed on synchronization
        /// </summary>
        public StatusCode StatusCode { get; set; }

        /// <summary>
        /// Id of the stored image data until the upload, then the id of the uploaded file
        /// </summary>
        public Guid FileId { get; set; }

        /// <summary>
        /// Picture of a picture question
        /// </summary>
        [Ignore]
        public ImageData ImageData { get; set; }

        /// <summary>
        /// Selected options of a multiple answers question
        /// </summary>
        [Ignore]
        public IList<SurveyQuestionOption> SelectedQuestionOptions { get; set; }

        /// <summary>
        /// Stored option answers of a multiple answers question
        /// </summary>
        [Ignore]
        public List<QuestionOptionAnswer> SurveyQuestionOptions { get; set; }

        /// <summary>
        /// Whole number answer as text, as typed in combo screen entries
        /// </summary>
        [Ignore]
        public string IntegerAnswerString
        {
            get { return IntegerAnswer?.ToString(); }

            set
            {
                int result;
                IntegerAnswer = int.TryParse(value, out result) ? result : (int?)null;
            }
        }

        /// <summary>
        /// Indicates if the answer holds a value
        /// </summary>
        [Ignore]
        public bool Answered
        {
            get
            {
                if (QuestionOptionId.HasValue || (SelectedQuestionOptions != null && SelectedQuestionOptions.Any()))
                {
                    return true;
                }

                return AnswerType == SurveyAnswerType.Picture
                    ? ImageData != null || FileId != Guid.Empty || !string.IsNullOrEmpty(SharePointUri)
                    : !string.IsNullOrEmpty(ToString());
            }
        }

        /// <summary>
        /// Sets the value given as text (a prefilled prospect value) in the field of the answer type
        /// </summary>
        /// <param name="value">The value as text</param>
        public void SetAnswer(string value)
        {
            switch (AnswerType)
            {
                case SurveyAnswerType.WholeNumber:
                    IntegerAnswerString = value;
                    break;
                case SurveyAnswerType.Decimal:
                    DecimalAnswer = ParseDecimal(value);
                    break;
                case SurveyAnswerType.Currency:
                    CurrencyAnswer = ParseDecimal(value);
                    break;
                case SurveyAnswerType.Date:
                    DateTime date;
                    DateTimeAnswer = DateTime.TryParse(value, CultureInfo.InvariantCulture, DateTimeStyles.None, out date) ? date : (DateTime?)null;
                    break;
                case SurveyAnswerType.YesOrNo:
                    bool boolean;
                    BooleanAnswer = bool.TryParse(value, out boolean) ? boolean : (bool?)null;
                    break;
                case SurveyAnswerType.YesNoOrNa:
                    SurveyQuestionAnswerYesNoNA yesNoNa;
                    YesNoNAAnswer = Enum.TryParse(value, true, out yesNoNa) ? yesNoNa : (SurveyQuestionAnswerYesNoNA?)null;
                    break;
                case SurveyAnswerType.LongNumbers:
                    LongNumbersAnswer = value;
                    break;
                case SurveyAnswerType.FreeText:
                    FreeTextAnswer = value;
                    break;
                default:
                    StringValue = value;
                    break;
            }
        }

        /// <summary>
        /// Returns the answer as text, taken from the field of the answer type
        /// </summary>
        public override string ToString()
        {
            switch (AnswerType)
            {
                case SurveyAnswerType.WholeNumber:
                    return IntegerAnswer?.ToString(CultureInfo.InvariantCulture);
                case SurveyAnswerType.Decimal:
                    return DecimalAnswer?.ToString(CultureInfo.InvariantCulture);
                case SurveyAnswerType.Currency:
                    return CurrencyAnswer?.ToString(CultureInfo.InvariantCulture);
                case SurveyAnswerType.Date:
                    return DateTimeAnswer?.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                case SurveyAnswerType.YesOrNo:
                    return BooleanAnswer?.ToString() ?? StringValue;
                case SurveyAnswerType.YesNoOrNa:
                    return YesNoNAAnswer?.ToString() ?? StringValue;
                case SurveyAnswerType.LongNumbers:
                    return LongNumbersAnswer;
                case SurveyAnswerType.FreeText:
                    return FreeTextAnswer;
                case SurveyAnswerType.Picture:
                    return SharePointUri;
                default:
                    return StringValue;
            }
        }

        private static decimal? ParseDecimal(string value)
        {
            decimal result;
            return decimal.TryParse(value, NumberStyles.Number, CultureInfo.InvariantCulture, out result) ? result : (decimal?)null;
        }
    }
}
