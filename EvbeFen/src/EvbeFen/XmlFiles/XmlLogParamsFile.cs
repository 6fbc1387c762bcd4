/*
 * Reads log parameter definitions from XML, joins several loaded sets into one, and turns the
 * entries into runtime LogParam objects. Load resolves the name against the log params directory
 * and deserializes it, reading packed files through a ByteStream wrapper. Merge is then optionally
 * applied to the loaded files, and ToLogParams converts the combined entries for a given ECU type
 * and read method.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EvbeFen.Logging;

namespace EvbeFen.XmlFiles
{
    [XmlRoot(ROOT_XMLNAME)]
    public class XmlLogParamsFile
    {
        private const string ROOT_XMLNAME = "LogParams";

        XmlLogParam[] _xmlLogParams;
        /// <summary>
        /// Both derived item types are listed so that the serializer accepts either one inside the
        /// same array.
        /// </summary>
        [XmlArrayItem(typeof(XmlDigitalLogParam))]
        [XmlArrayItem(typeof(XmlAnalogLogParam))]
        public XmlLogParam[] XmlLogParams
        {
            get { return _xmlLogParams; }
            set { _xmlLogParams = value; }
        }
        
        public static XmlLogParamsFile Load(string relativeFilename)
        {
            // Any failure here, whether opening, unwrapping or parsing, is replaced by a generic
            // exception that names only the relative file and drops the original cause.
            try
            {
                string absoluteFilename = Path.Combine(XmlPaths.GetXmlLogParamsDirectory(), relativeFilename);

                using (var stream = OpenXmlStream(absoluteFilename))
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(XmlLogParamsFile));
                    return (XmlLogParamsFile)serializer.Deserialize(stream);
                }
            }
            catch
            {
                throw new Exception(String.Format("Failed to read XML log params file '{0}'", relativeFilename));
            }
        }

        static Stream OpenXmlStream(string absoluteFilename)
        {
            Stream stream = Dispatcher.OpenRead(absoluteFilename);
            // The extension check ignores case, so both ".X" and ".x" forms of the packed
            // extension are read through ByteStream; any other name uses the raw stream.
            if (absoluteFilename.EndsWith(XmlPaths.PackedXmlExtension, StringComparison.InvariantCultureIgnoreCase))
            {
                return new ByteStream(stream);
            }
            else
            {
                return stream;
            }
        }

        /// <summary>
        /// Entries are concatenated in argument order, and duplicates are not removed. Every file
        /// and its XmlLogParams array must be non-null, because AddRange throws on null.
        /// </summary>
        public static XmlLogParamsFile Merge(params XmlLogParamsFile[] files)
        {
            var combinedParams = new List<XmlLogParam>();
            for(int i=0; i<files.Length; i++)
            {
                XmlLogParamsFile xmlFile = files[i];
                combinedParams.AddRange(xmlFile.XmlLogParams);
            }

            return new XmlLogParamsFile()
            {
                XmlLogParams = combinedParams.ToArray()
            };
        }

        public LogParam[] ToLogParams(EcuType ecuType, string readMethod)
        {
            var logParams = new List<LogParam>();
            for (int i = 0; i < XmlLogParams.Length; i++)
            {
                LogParam logParam = XmlLogParams[i].ToLogParam(ecuType, readMethod);
                // An entry that resolves to address 0 for this ECU type and read method is
                // dropped. For example, three entries with addresses 0x10, 0 and 0x20 yield two
                // LogParams.
                if (logParam.ReadAddress != 0)
                {
                    logParams.Add(logParam);
                }
            }

            return logParams.ToArray();
        }
    }
}
