using System.Windows.Media;

namespace GamingCenter.Utility.Control
{
    /// <summary>A launcher slot: the file it starts, its name and icon.</summary>
    class IconControlViewModel
    {
        public IconControlViewModel(string filePath)
        {
            FilePath = filePath;
            Name = System.IO.Path.GetFileNameWithoutExtension(filePath);
            Icon = ImageProvider.GetImage(filePath);
        }

        public string FilePath { get; }
        public string Name { get; }
        public ImageSource Icon { get; }
    }
}
