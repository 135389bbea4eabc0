// Stand-in for LORVIVIO.Editor.View.CommonIcons, which cannot be had: each icon is a blank placeholder.
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace LORVIVIO.Editor.View
{
    public static class CommonIcons
    {
        private static readonly BitmapSource Blank =
            BitmapSource.Create(1, 1, 96, 96, PixelFormats.Bgra32, null, new byte[4], 4);

        public static BitmapSource UnknownFile { get { return Blank; } }

        public static BitmapSource Resource { get { return Blank; } }

        public static BitmapSource BlankFile { get { return Blank; } }

        public static BitmapSource ClosedFolder { get { return Blank; } }

        public static BitmapSource Playstation { get { return Blank; } }

        public static BitmapSource XBox { get { return Blank; } }

        public static BitmapSource Windows { get { return Blank; } }
    }
}
