using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EvbeFen.Logging;

namespace EvbeFen.XmlFiles
{
    /// <summary>
    /// Saved reference to a chosen log parameter, identifying it by ECU type, name, display unit
    /// and read method together.
    /// </summary>
    public class XmlLogParamRef
    {
        public string Name { get; set; }
        public string DisplayUnitString { get; set; }
        public string ReadMethod { get; set; }
        public EcuType EcuType { get; set; }

		public XmlLogParamRef()
		{
		}

        public XmlLogParamRef(LogParam logParam)
        {
            Name = logParam.Name;
            EcuType = logParam.EcuType;
            DisplayUnitString = logParam.DisplayUnitString;
            ReadMethod = logParam.ReadMethod;
        }

        /// <summary>
        /// All four fields must equal those of the parameter; a parameter whose unit or read method
        /// changed no longer matches an old reference.
        /// </summary>
        public bool MatchesLogParam(LogParam logParam)
        {
            if (logParam.EcuType != EcuType)
            {
                return false;
            }

            if (logParam.Name != Name)
            {
                return false;
            }

            if (logParam.DisplayUnitString != DisplayUnitString)
            {
                return false;
            }

            if (logParam.ReadMethod != ReadMethod)
            {
                return false;
            }

            return true;
        }
    }

    public class XmlLogParamsFile
    {
        private const string ROOT_XMLNAME = "LogParams";

        XmlLogParam[] _xmlLogParams;
        [XmlArrayItem(typeof(XmlDigitalLogParam))]
        [XmlArrayItem(typeof(XmlAnalogLogParam))]
        public XmlLogParam[] XmlLogParams
        {
            get { return _xmlLogParams; }
            set { _xmlLogParams = value; }
        }
        
        /// <summary>
        /// Any failure while opening or deserializing is replaced by one exception naming the
        /// relative file, so the inner cause is not carried along.
        /// </summary>
        public static XmlLogParamsFile Load(string relativeFilename)
        {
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

        /// <summary>
        /// Files ending in the packed extension, compared without regard to case, are wrapped in
        /// ByteStream before the serializer reads them; other files are read as they are.
        /// </summary>
        static Stream OpenXmlStream(string absoluteFilename)
        {
            Stream stream = Dispatcher.OpenRead(absoluteFilename);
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
        /// Concatenates in argument order without removing duplicates, so the same parameter from
        /// two files appears twice. A file whose XmlLogParams is null makes AddRange throw.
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

        /// <summary>
        /// Parameters whose ReadAddress is 0 are dropped, so the result can be shorter than
        /// XmlLogParams or empty.
        /// </summary>
        public LogParam[] ToLogParams(EcuType ecuType, string readMethod)
        {
            var logParams = new List<LogParam>();
            for (int i = 0; i < XmlLogParams.Length; i++)
            {
                LogParam logParam = XmlLogParams[i].ToLogParam(ecuType, readMethod);
                if (logParam.ReadAddress != 0)
                {
                    logParams.Add(logParam);
                }
            }

            return logParams.ToArray();
        }
    }
}
