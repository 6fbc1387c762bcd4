/*
 * Loads an XML document rooted at ProgDefFile into an array of Rom entries. Load joins the given
 * name to XmlBaseFile.Location and opens it through GetStream, which wraps any file whose name
 * ends in .gz in a ByteStream. Load turns any failure, from opening or from parsing, into one
 * plain Exception naming the file.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
    [XmlRoot("ProgDefFile")]
    public class XmlProgDefFile
    {
        const string DefsFile = "ProgDefs";
        
        [XmlArrayItem("Rom")]
        public XmlProgDefRom[] KnownRoms { get; set; } = new XmlProgDefRom[0];

        public static XmlProgDefFile Load(string filename)
        {
            try
            {
                using (var stream = GetStream(Path.Combine(XmlBaseFile.Location, filename)))
                    return (XmlProgDefFile)new XmlSerializer(typeof(XmlProgDefFile)).Deserialize(stream);
            }
            catch
            {
                // The caught exception is not attached, so callers only see the file name.
                throw new Exception(string.Format("Cannot load progdefs file {0}", filename));
            }
        }

        /// <summary>
        /// If the source file is compressed, the normal Stream returned by File.Open won't do. Wrap it in a
        /// ByteStream instead.
        /// </summary>
        static Stream GetStream(string filename)
        {
            Stream stream = File.OpenRead(filename);
            if (filename.EndsWith(".gz", StringComparison.OrdinalIgnoreCase))
                return new ByteStream(stream);
            return stream;
        }
    }
}
