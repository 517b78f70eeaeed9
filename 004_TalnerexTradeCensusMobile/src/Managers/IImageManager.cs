/*
 * Declares resizing of raw image bytes to a target width and height, in an awaitable form and a
 * blocking form.
 */
using System.Threading.Tasks;

namespace Talnerex.TradeCensus.Mobile.Managers
{
	public interface IImageManager
	{
		Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height);

		byte[] ResizeImage(byte[] imageData, float width, float height);
	}
}
