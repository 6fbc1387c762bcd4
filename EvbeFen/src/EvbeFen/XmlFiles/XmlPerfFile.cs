/*
 * Loads and saves performance results, with a comment, a vehicle short name and free-form string
 * properties. The property dictionary cannot be serialized by XmlSerializer directly. It is
 * therefore hidden, and saved and restored through the NameValuePair array in XmlProperties.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using EvbeFen.Tools;

namespace EvbeFen.XmlFiles
{
	public class XmlPerfFile
	{
		Dictionary<string, string> _properties = new Dictionary<string, string>();
		string _comment = "";
		PerfResults _results = new PerfResults();
		string _vehicleShortName;

        /// <summary>
        /// Excluded from XML because XmlSerializer cannot handle Dictionary; the XmlProperties
        /// array carries the same data instead.
        /// </summary>
        [XmlIgnore]
		public Dictionary<string, string> Properties
        {
			get { return _properties; }
            set { _properties = value; }
        }

		public string Comment
		{
			get { return _comment; }
			set { _comment = value; }
		}		    

		public PerfResults Results
		{
			get { return _results; }
			set { _results = value; }
		}

        public string VehicleShortName
        {
            get { return _vehicleShortName; }
            set { _vehicleShortName = value; }
        }
        		
		public static XmlPerfFile Load(string filename)
        {
			// The file must exist; Save's FileMode.Create truncates any earlier file before
			// writing.
			using (Stream input = File.Open(filename, FileMode.Open, FileAccess.Read))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XmlPerfFile));
				return (XmlPerfFile)serializer.Deserialize(input);
            }
        }

        public void Save(string filename)
        {
			using (Stream output = File.Open(filename, FileMode.Create, FileAccess.Write))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(XmlPerfFile));
                serializer.Serialize(output, this);
            }
        }

        #region SERIALIZATION
        /// <summary>
        /// Each read builds a new array from the dictionary. Each write replaces the dictionary
        /// with one built from the array, so a duplicate name in the XML makes loading fail.
        /// </summary>
        public NameValuePair[] XmlProperties
        {
            get
            {
                return XmlUtils.ToNameValuePairArray(Properties);
            }
            set
            {
                Properties = XmlUtils.ToDictionary(value);
            }
        }
        #endregion
    }
}
