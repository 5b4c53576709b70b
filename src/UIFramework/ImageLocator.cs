using System.Drawing;
using System.Reflection;

namespace Telbezo.Palplus.LocalTerminal.UIFramework
{
    /// <summary>
    /// Finds the terminal's images (embedded from the Images folder) by name.
    /// </summary>
    public class ImageLocator
    {
        public Image GetImageByName(string name)
        {
            var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("Images." + name + ".png");
            return stream == null ? null : Image.FromStream(stream);
        }
    }
}
