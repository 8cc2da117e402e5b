// Stand-in for the ZXing.Net.Mobile package (the phone's camera scanner, not served by any
// registry here). The camera is the PNG file named by the environment variable DORTEREL_CAMERA:
// its pixels are read with SkiaSharp and decoded with the served ZXing.Net package. Nothing set,
// nothing readable or no barcode found gives null, as a cancelled scan does.
using System;
using System.Threading.Tasks;
using SkiaSharp;

namespace ZXing.Mobile
{
    public class MobileBarcodeScanner
    {
        public Task<Result> Scan()
        {
            string file = Environment.GetEnvironmentVariable("DORTEREL_CAMERA");
            Result result = null;
            using (SKBitmap picture = string.IsNullOrEmpty(file) ? null : SKBitmap.Decode(file))
            using (SKBitmap bitmap = picture?.Copy(SKColorType.Rgba8888))
            {
                if (bitmap != null)
                {
                    var source = new RGBLuminanceSource(bitmap.Bytes, bitmap.Width, bitmap.Height, RGBLuminanceSource.BitmapFormat.RGBA32);
                    var reader = new BarcodeReaderGeneric();
                    reader.Options.TryHarder = true;
                    result = reader.Decode(source);
                }
            }
            return Task.FromResult(result);
        }
    }
}
