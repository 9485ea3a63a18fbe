// stands in for the Windows Phone SDK types the tested files use
using System.Windows.Media;

namespace System.Windows
{
    public static class MessageBox
    {
        /// <summary>
        /// Prints the text; the phone shows a modal dialog.
        /// </summary>
        public static void Show(string text) => Console.WriteLine(text);
    }

    namespace Media
    {
        public record ImageSource(byte[] Bytes);
    }
}

namespace Microsoft.Phone
{
    public static class PictureDecoder
    {
        public static ImageSource DecodeJpeg(Stream stream) => new(new BinaryReader(stream).ReadBytes((int)stream.Length));
    }
}
