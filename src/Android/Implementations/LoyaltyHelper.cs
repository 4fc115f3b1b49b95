/*
 * Renders text as a barcode or QR code with ZXing, optionally rotates it, and returns the image as
 * PNG bytes in a memory stream positioned at its start.
 */
using Android.Graphics;
using System.IO;
using SylaFen.Abstractions;
using SylaFen.Models;
using ZXing;
using ZXing.Common;
using ZXing.Mobile;

namespace SylaFen.Android.Implementations
{
    public class LoyaltyHelper : ILoyaltyHelper
    {

        /// <summary>
        /// Ean13, Code128 and Pdf47 are all drawn as CODE_128 and UpcA as UPC_A; every other type
        /// keeps the QR_CODE default.
        /// </summary>
        public Stream GenerateCode(string dataToEncode, int width, int height, bool rotate, CodeGenerationType codeType)
        {
            BarcodeFormat zxingFormat = BarcodeFormat.QR_CODE;

            switch (codeType)
            {
                case CodeGenerationType.Ean13:
                case CodeGenerationType.Code128:
                case CodeGenerationType.Pdf47:
                    zxingFormat = BarcodeFormat.CODE_128;

                    break;
                case CodeGenerationType.UpcA:
                    zxingFormat = BarcodeFormat.UPC_A;

                    break;
            }

            var writer = new BarcodeWriter
            {
                Format = zxingFormat,
                Options = new EncodingOptions
                {
                    Width = width,
                    Height = height,
                    Margin = 2,

                },
                Renderer = new BitmapRenderer()
            };
            var ms = new MemoryStream();

            var bitmap = writer.Write(dataToEncode);
            // The ZXing bitmap is scaled to exactly width by height, with filtering, before any
            // rotation.
            var bitmapScaled = Bitmap.CreateScaledBitmap(bitmap, width, height, true);

            if (rotate)
            {
                Matrix matrix = new Matrix();
                // A -90 degree turn swaps the output dimensions, e.g. a 300 by 100 code becomes a
                // 100 by 300 image.
                matrix.PostRotate(-90);
                var rotatedBitmap = Bitmap.CreateBitmap(bitmapScaled, 0, 0, bitmapScaled.Width, bitmapScaled.Height, matrix, true);
                rotatedBitmap.Compress(Bitmap.CompressFormat.Png, 100, ms);
                rotatedBitmap.Recycle();
            }
            else
            {
                bitmapScaled.Compress(Bitmap.CompressFormat.Png, 100, ms);
            }
            // Native bitmap memory is freed once the PNG bytes are in the stream; the returned
            // stream belongs to the caller.
            bitmapScaled.Recycle();
            bitmap.Recycle();

            //Stream position very important
            ms.Position = 0;
            return ms;
        }
    }
}
