namespace Talnerex.SEM.Platform.Primitives
{
    /// <summary>
    /// Survey status on the server (ava_questionnaire statuscode): NotSubmitted 915240002,
    /// a survey sent back to its enumerator (Models.Enums.Survey.StatusCode.Rejected)
    /// </summary>
    public enum SurveyStatus
    {
        NotSubmitted = 915240002
    }
}
