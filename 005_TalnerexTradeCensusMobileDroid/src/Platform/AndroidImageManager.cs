/*
 * Scales an image so that its longer side matches the given bound while keeping the aspect ratio,
 * then re-encodes it as JPEG at quality 100. Decoded bitmaps are recycled once they are no longer
 * needed. If anything throws, the input bytes are returned unchanged.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Android.Graphics;
using Talnerex.TradeCensus.Mobile.Managers;


namespace Talnerex.TradeCensus.Mobile.Droid.Platform
{
    public class AndroidImageManager : IImageManager
    {
        public byte[] ResizeImage(byte[] imageData, float width, float height)
        {
            try
            {
                Bitmap originalImage = BitmapFactory.DecodeByteArray(imageData, 0, imageData.Length);
                float newWidth = 0;
                float newHeight = 0;

                int originalHeight = originalImage.Height;
                int originalWidth = originalImage.Width;
                // Portrait images are bounded by height. Landscape and square images are bounded
                // by width. Example: 3000x2000 with width 800 gives ratio 3.75 and a new height of
                // 533.33, which is truncated to 533.
                if (originalHeight > originalWidth)
                {
                    // The longer side is set to the bound even when the original is smaller, so
                    // small images are enlarged.
                    newHeight = height;
                    float ratio = originalHeight / height;
                    newWidth = originalWidth / ratio;
                }
                else
                {
                    newWidth = width;
                    float ratio = originalWidth / width;
                    newHeight = originalHeight / ratio;
                }

                // The float sizes are truncated to int. Passing false turns off bilinear
                // filtering.
                Bitmap resizedImage = Bitmap.CreateScaledBitmap(originalImage, (int)newWidth, (int)newHeight, false);
                // CreateScaledBitmap can return the same bitmap when the size is unchanged.
                // Recycling it here would break the Compress call that follows.
                if (originalImage != resizedImage && !originalImage.IsRecycled)
                {
                    originalImage.Recycle();
                }


                using (MemoryStream ms = new MemoryStream())
                {
                    resizedImage.Compress(Bitmap.CompressFormat.Jpeg, 100, ms);
                    // Replacing imageData makes the final return yield the new bytes. An exception
                    // before this point leaves the original bytes to be returned.
                    imageData = ms.ToArray();
                }

                if (!resizedImage.IsRecycled)
                {
                    resizedImage.Recycle();
                }
            }
            catch (Exception) { }

            return imageData;
        }

        public Task<byte[]> ResizeImageAsync(byte[] imageData, float width, float height)
        {
            // Runs the resize synchronously on the calling thread and wraps the result in a
            // completed task.
            return Task.FromResult(this.ResizeImage(imageData, width, height));
        }
    }
}
