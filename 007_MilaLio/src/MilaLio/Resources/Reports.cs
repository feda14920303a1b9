/*
 * Each property reads its report definition anew on every access. Read copies the manifest
 * resource named after the property into a new byte array, so each caller gets its own copy.
 */
using System.IO;

namespace MilaLio.Resources
{
    /// <summary>
    /// The report definitions (RDLC) embedded in the assembly.
    /// </summary>
    public static class Reports
    {
        public static byte[] PodkladyKeMzdam => Read(nameof(PodkladyKeMzdam));

        public static byte[] VykazPrace => Read(nameof(VykazPrace));

        public static byte[] VykazPraceKum => Read(nameof(VykazPraceKum));

        private static byte[] Read(string name)
        {
            // VykazPraceKum, for example, reads the resource MilaLio.Resources.VykazPraceKum.rdlc.
            using (var stream = typeof(Reports).Assembly.GetManifestResourceStream("MilaLio.Resources." + name + ".rdlc"))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }
}
