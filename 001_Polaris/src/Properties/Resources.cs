using System.Drawing;

namespace Polaris.Properties
{
    /// <summary>
    /// Images of the program. The splash picture is not in the repository: it is read from the
    /// images folder when present, else it is a blank placeholder of the About window's size.
    /// </summary>
    internal static class Resources
    {
        internal static Image splash
        {
            get
            {
                try
                {
                    return LoadResources.LoadPack.GetImage("splash");
                }
                catch
                {
                    Bitmap b = new Bitmap(640, 400);
                    using (Graphics g = Graphics.FromImage(b))
                        g.Clear(Color.White);
                    return b;
                }
            }
        }
    }
}
