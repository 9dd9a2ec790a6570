/*
 * Pictures kept as text: PNG bytes in Base64.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace TgContactMarket.Utils
{
    public static class Base64Util
    {
        public static string ImgToBase64String(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return Convert.ToBase64String(stream.ToArray());
            }
        }

        public static Image Base64StringToImage(string base64)
        {
            // The stream stays open for the image's life, as GDI+ needs.
            return Image.FromStream(new MemoryStream(Convert.FromBase64String(base64)));
        }
    }
}
