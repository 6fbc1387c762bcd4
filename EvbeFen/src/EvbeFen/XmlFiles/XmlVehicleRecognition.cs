/*
 * Describes how to recognize vehicle ECUs in XML: a list of entries, each giving an id, an ECU
 * type, a calibration id type and the calibration ids to match.
 */
using System;
using System.Xml.Serialization;

namespace EvbeFen.XmlFiles
{
    [XmlTypeAttribute("VehicleRecognition")]
    public class XmlVehicleRecognition
    {
        XmlVehicleRecognitionEcu[] _xmlEcus;
        
        public XmlVehicleRecognitionEcu[] Ecus
        {
            get { return _xmlEcus; }
            set { _xmlEcus = value; }
        }
    }

    /// <summary>
    /// The XmlType names make the serialized element types VehicleRecognition and Ecu instead of
    /// the class names.
    /// </summary>
    [XmlTypeAttribute("Ecu")]
    public class XmlVehicleRecognitionEcu
    {
        string _id;
        EcuType _ecuType;
        CalibrationIdType _calIdType;
        string[] _calIds;

        public string Id
        {
            get { return _id; }
            set { _id = value; }
        }

        public EcuType Type
        {
            get { return _ecuType; }
            set { _ecuType = value; }
        }

        public CalibrationIdType CalIdType
        {
            get { return _calIdType; }
            set { _calIdType = value; }
        }

        /// <summary>
        /// Each array element is written as a CalId element inside the CalIds wrapper.
        /// </summary>
        [XmlArrayItemAttribute("CalId")]
        public string[] CalIds
        {
            get { return _calIds; }
            set { _calIds = value; }
        }

        /// <summary>
        /// The defaults remain in effect when the XML omits CalIdType or CalIds, so an entry
        /// without CalIds gets an empty array rather than null.
        /// </summary>
        public XmlVehicleRecognitionEcu()
        {
            CalIdType = CalibrationIdType.ObdStandard;
            CalIds = new string[0];
        }
    }
}
