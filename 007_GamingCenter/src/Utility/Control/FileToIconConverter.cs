using System;
using System.Collections.Generic;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace GamingCenter.Utility.Control
{
    /// <summary>
    /// Pictures of files at a wanted size, kept once made. A file that is itself a picture is
    /// shown as it is; for any other file IssmallSize tells that only its small icon is known.
    /// </summary>
    class FileToIconConverter
    {
        public enum IconSize { small = 16, large = 32, extraLarge = 48, jumbo = 256 }

        static readonly Dictionary<string, ImageSource> dictionary = new Dictionary<string, ImageSource>();

        public bool IssmallSize { get; private set; }

        public ImageSource addToDic(string fileName, IconSize size)
        {
            string key = fileName + "|" + size;
            lock (dictionary)
            {
                if (!dictionary.TryGetValue(key, out ImageSource image))
                {
                    image = Decode(fileName, (int)size);
                    if (image != null)
                        dictionary[key] = image;
                }
                IssmallSize = image == null;
                return image;
            }
        }

        static ImageSource Decode(string fileName, int size)
        {
            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                image.UriSource = new Uri(fileName);
                image.DecodePixelWidth = size;
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
