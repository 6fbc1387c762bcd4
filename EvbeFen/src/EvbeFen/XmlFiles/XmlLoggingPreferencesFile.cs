/*
 * Stores the selected ECU types and parameter references as XML. Load reads an existing file, and
 * Save writes the current state back out.
 */
using System.IO;
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
    public class XmlLoggingPreferencesFile
    {
        /// <summary>
        /// Both arrays start empty, so a freshly created instance saves as empty lists and callers
        /// never see null before assigning.
        /// </summary>
        EcuType[] _selectedEcuTypes = new EcuType[0];
		public EcuType[] SelectedEcuTypes
		{
			get { return _selectedEcuTypes; }
			set { _selectedEcuTypes = value; }
		}

		XmlLogParamRef[] _logParamRefs = new XmlLogParamRef[0];
		public XmlLogParamRef[] LogParamsRefs
		{
			get { return _logParamRefs; }
			set { _logParamRefs = value; }
		}

		public static XmlLoggingPreferencesFile Load(string filename)
        {
            // FileMode.Open requires the file to exist; a missing file throws instead of returning
            // defaults.
            using (Stream input = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XmlLoggingPreferencesFile));
                return (XmlLoggingPreferencesFile)serializer.Deserialize(input);
            }
        }

        public void Save(string filename)
        {
            // FileMode.Create replaces any existing file, so the previous contents are lost even
            // if serialization fails partway.
            using (Stream output = new FileStream(filename, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XmlLoggingPreferencesFile));
                serializer.Serialize(output, this);
            }
        }
    }
}
