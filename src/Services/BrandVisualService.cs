/*
 * Loads the configured brand logo as a WPF image source. It returns null instead of throwing when
 * the path is blank, the file is missing or decoding fails.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;

namespace AlnoNor.Services
{
    public static class BrandVisualService
    {
        public static System.Windows.Media.ImageSource LoadLogo()
        {
            return LoadLogo(AppSettingsService.LogoPath);
        }

        public static System.Windows.Media.ImageSource LoadLogo(string path)
        {
            if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
            {
                return null;
            }

            try
            {
                var image = new BitmapImage();
                image.BeginInit();
                // OnLoad reads the whole file during EndInit, so the file is not held open and can
                // later be overwritten. Freeze makes the image usable from other threads.
                image.CacheOption = BitmapCacheOption.OnLoad;
                image.UriSource = new Uri(path, UriKind.Absolute);
                image.EndInit();
                image.Freeze();
                return image;
            }
            catch
            {
                return null;
            }
        }
    }
}
