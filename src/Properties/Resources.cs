using System.IO;

namespace TeltaTor.Properties
{
    /// <summary>
    /// The program's embedded resources. logo.zenvatro is a placeholder archive: entry 0 a blank
    /// white image, entry 1 a short silent sound.
    /// </summary>
    internal static class Resources
    {
        internal static byte[] logo
        {
            get
            {
                using (Stream stream = typeof(Resources).Assembly.GetManifestResourceStream("TeltaTor.Properties.logo.zenvatro"))
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
