namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Container class sent as navigation parameter when going to the camera 
    /// to add the question as an attachment
    /// </summary>
    public class ResumeSurveyContainer
    {
        /// <summary>
        /// Survey that should be resumed
        /// </summary>
        public Survey Survey { get; set; }

        /// <summary>
        /// Question in need of an attachment
        /// </summary>
        public string QuestionId { get; set; }

        /// <summary>
        /// The bytes of the image sent from the camera if there is one
        /// </summary>
        public byte[] ImageData { get; set; }
    }
}
