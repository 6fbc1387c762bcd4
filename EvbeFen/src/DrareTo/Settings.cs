/*
 * Holds the app's user settings as one object tree: flags, a log size limit, text values and
 * nested settings objects such as units, account, tuner, dashboard and performance analyzer. Each
 * field starts from its initializer value, and the static Load method gets a Settings instance
 * through the base class's generic loader.
 */
using EvbeFen.Tools;
using Android.Runtime;
using Newtonsoft.Json;

namespace DrareTo
{
    public class Settings : EvbeFen.App.SettingsBase
    {
        /// <summary>
        /// Nested settings objects start as new instances, so a new Settings never has them null.
        /// The setters do not check for null, so assigning null replaces them.
        /// </summary>
        private PerformanceAnalizerSettings performanceAnalyzer = new PerformanceAnalizerSettings();
        public PerformanceAnalizerSettings PerformanceAnalyzer { get { return performanceAnalyzer; } set { performanceAnalyzer = value; } }

        private DashboardSettings dashboard = new DashboardSettings();
        public DashboardSettings Dashboard { get => dashboard; set => dashboard = value; }

        private bool saveDtcsToArchive = true;
        public bool SaveDtcsToArchive { get => saveDtcsToArchive; set => saveDtcsToArchive = value; }

		/// <summary>
		/// The value is 10 × 1024 × 1024 bytes. It is a long, so limits above the int range can
		/// also be stored.
		/// </summary>
		private long maxLogFileSize = 10485760;	// 10 MB
		public long MaxLogFileSize { get => maxLogFileSize; set => maxLogFileSize = value; }

		private EvbeFen.Units.UnitSettings units = new EvbeFen.Units.UnitSettings();

		public EvbeFen.Units.UnitSettings Units
		{
			get { return units; }
			set { units = value; }
		}

        private bool gpsCoordinatesInLogFiles = false;
        public bool GpsCoordinatesInLogFiles { get => gpsCoordinatesInLogFiles; set => gpsCoordinatesInLogFiles = value; }

        /// <summary>
        /// These strings have no initializer, so they stay null until they are set.
        /// </summary>
        private string lastTestedOsVersion;
        public string LastTestedOsVersion { get => lastTestedOsVersion; set => lastTestedOsVersion = value; }

        private string lastTestedLansavexBluetoothVersion;
        public string LastTestedLansavexBluetoothVersion { get => lastTestedLansavexBluetoothVersion; set => lastTestedLansavexBluetoothVersion = value; }

        private AccountSettings account = new AccountSettings();
        public AccountSettings Account { get => account; set => account = value; }

        private TunerSettings tuner = new TunerSettings();
        public TunerSettings Tuner { get => tuner; set => tuner = value; }

        /// <summary>
        /// A null path is kept as is; nothing here replaces it with a default.
        /// </summary>
        private string logProfilePath = null;
        public string LogProfilePath { get => logProfilePath; set => logProfilePath = value; }
        /// <summary>
        /// Returns whatever the base loader gives for the Settings type.
        /// </summary>
        public static Settings Load()
        {
            return LoadGeneric<Settings>();
        }
	}

    public class PerformanceAnalizerSettings
    {
        /// <summary>
        /// Two measurements are selected by default. The setter stores the given array itself, so
        /// later changes to that array show through this property.
        /// </summary>
        private PerfMeas[] selectedMeasurements = new PerfMeas[] { PerfMeas.Time0To100kph, PerfMeas.Time0To400m };

        public PerfMeas[] SelectedMeasurements { get => selectedMeasurements; set => selectedMeasurements = value; }
    }

}
