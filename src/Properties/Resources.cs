using System.IO;
using System.Reflection;

namespace Kit_Studio_2021.Properties
{
    /// <summary>
    /// The program's embedded files.
    /// </summary>
    internal static class Resources
    {
        /// <summary>
        /// A blank 120-byte kit config; every call gives a new copy.
        /// </summary>
        internal static byte[] dummy_realUni
        {
            get
            {
                using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream("dummy_realUni.bin"))
                using (MemoryStream ms = new MemoryStream())
                {
                    stream.CopyTo(ms);
                    return ms.ToArray();
                }
            }
        }
    }
}
