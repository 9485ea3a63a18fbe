/*
 * Stores, reads and deletes image files in the application's isolated storage. Each method opens
 * the user store for its own call and disposes of it afterwards.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Windows.Media;
using Microsoft.Phone;

namespace WindowsPhoneApp
{
	public static class ImageFileHelper
	{
		public static void SaveFile(string filename, Stream data)
		{
			using (IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication())
			{
				// CreateFile replaces any file with the same name. Data is copied in 4096-byte
				// chunks from the stream's current position until Read returns 0, and the caller's
				// stream is left open.
				using (IsolatedStorageFileStream sw = isolatedStore.CreateFile(filename))
				{
					byte[] buffer = new byte[4096];
					int count;
					while ((count = data.Read(buffer, 0, buffer.Length)) > 0)
					{
						sw.Write(buffer, 0, count);
					}
				}
			}
		}
        public static ImageSource LoadFile(string filename)
        {
            using (IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // FileMode.Open needs an existing file. The stream is decoded as JPEG before it is
                // disposed.
                using (IsolatedStorageFileStream stream = isolatedStore.OpenFile(filename, FileMode.Open))
                {
                    return PictureDecoder.DecodeJpeg(stream);
                }
            }            
        }
        public static void DeleteFile(string filename)
        {
            using (IsolatedStorageFile isolatedStore = IsolatedStorageFile.GetUserStoreForApplication())
            {
                isolatedStore.DeleteFile(filename);
            }
        }
	}
}
