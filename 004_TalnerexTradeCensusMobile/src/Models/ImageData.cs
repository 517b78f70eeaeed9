using Talnerex.SEM.Synchronization;

namespace Talnerex.TradeCensus.Mobile.Models
{
    /// <summary>
    /// Class model designed for binding purpose
    /// Easily increases the counter of binded questions
    /// needed when taking a full screen picture
    /// </summary>
    public class ImageData : TrackableEntity
    {
        private byte[] _imageData;

        public byte[] Data
        {
            get { return _imageData; }
            set
            {
                _imageData = value;
                RaisePropertyChanged(nameof(Data));
            }
        }

        /// <summary>
        /// Lets callers refresh bindings after the byte array is changed in place, because the
        /// setter only notifies when a new array is assigned.
        /// </summary>
        public void RaisePropertyChangedOnData()
        {
            RaisePropertyChanged(nameof(Data));
        }
    }
}
