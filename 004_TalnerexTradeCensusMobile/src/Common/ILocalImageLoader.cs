namespace Talnerex.TradeCensus.Mobile.Common
{
    /// <summary>
    /// Reads an image stored on the device, implemented per platform.
    /// </summary>
    public interface ILocalImageLoader
    {
        byte[] FindLocalImage(string name);
    }
}
