global using ParamReference = EvbeFen.XmlFiles.XmlLogParamRef;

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
}
