namespace Talnerex.TradeCensus.Mobile.Models.Enums.Survey
{
    /// <summary>
    /// Status code of a survey (ava_questionnaire statuscode).
    /// Values: Submitted 915240000 (removed locally by the clean-up after a sync), Draft 915240001,
    /// Rejected 915240002 (= Primitives.SurveyStatus.NotSubmitted, downloaded for rework), Abandoned 915240003.
    /// </summary>
    public enum StatusCode
    {
        Submitted = 915240000,
        Draft = 915240001,
        Rejected = 915240002,
        Abandoned = 915240003
    }
}
