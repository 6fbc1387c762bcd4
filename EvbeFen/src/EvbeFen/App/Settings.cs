/*
 * Keeps the application's settings in an abstract base that is written to and read from one XML
 * file in the documents directory, along with a list of named interface passcode entries. A
 * derived type loads itself through LoadGeneric. That method deserialises the file, runs Migrate
 * on the interface names, and falls back to a fresh default object when the file is missing or
 * unreadable. Save writes the current object back under its runtime type. The serialiser sees the
 * interface list only through the XmlInterfaces array, and the passcode methods find, add, rename
 * or remove entries by exact name.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using System.Linq;

namespace EvbeFen.App
{
    public abstract class SettingsBase
    {
        /// <summary>
        /// Evaluated once when the type is first used; LoadGeneric, Save and Delete all share this
        /// single path.
        /// </summary>
        static readonly string settingsPath = Path.Combine(AppHost.DocumentsDirectory, "Settings.xml");

        /// <summary>
        /// Starts true, so a default object created when there is no file or loading fails reports
        /// a first run; a loaded object takes the stored value instead.
        /// </summary>
        bool isFirstRun = true;
        private string _demoVehicle;
        private bool _testerMode;
        private bool _forceRomDumps;
        private bool _useResourceUpdates = true;
        private List<InterfaceSettings> interfaces = new List<InterfaceSettings>();
        /// <summary>
        /// Stays DateTime.MinValue until it is assigned or read from a saved file.
        /// </summary>
        DateTime lastResourceUpdate = DateTime.MinValue;
        private string lastRecognisedVehicleId;

        /// <summary>
        /// Protected so only derived types construct it; LoadGeneric also needs those types to have
        /// a public parameterless constructor.
        /// </summary>
        protected SettingsBase()
        {

        }

        public bool IsFirstRun
        {
            get { return isFirstRun; }
            set { isFirstRun = value; }
        }

        /// <summary>
        /// Kept out of the XML so the list is written only once, through XmlInterfaces.
        /// </summary>
        [XmlIgnoreAttribute]
        public List<InterfaceSettings> Interfaces
        {
            get { return interfaces; }
            set { interfaces = value; }
        }

        public DateTime LastResourceUpdate
        {
            get { return lastResourceUpdate; }
            set { lastResourceUpdate = value; }
        }

        public string DemoVehicle
        {
            get
            {
                return _demoVehicle;
            }

            set
            {
                _demoVehicle = value;
            }
        }

        public bool TesterMode
        {
            get
            {
                return _testerMode;
            }

            set
            {
                _testerMode = value;
            }
        }

        public bool UseResourceUpdates
        {
            get
            {
                return _useResourceUpdates;
            }

            set
            {
                _useResourceUpdates = value;
            }
        }

        public bool ForceRomDumps
        {
            get
            {
                return _forceRomDumps;
            }

            set
            {
                _forceRomDumps = value;
            }
        }

        public string LastRecognisedVehicleId
        {
            get
            {
                return lastRecognisedVehicleId;
            }

            set
            {
                lastRecognisedVehicleId = value;
            }
        }

        // XML serializer can't handle lists of non-shared-base-type objects, so we
        // need to swap the list to an array we can serialise.
        [XmlElement("Interfaces")]
        public InterfaceSettings[] XmlInterfaces
        {
            get
            {
                // Returns a new array on each call, so adding or removing array items doesn't
                // change the list, though the entries themselves are shared.
                return Interfaces.ToArray();
            }
            set
            {
                // A null value still leaves an empty list, so later loops over Interfaces never
                // meet null.
                if (value != null)
                {
                    Interfaces = new List<InterfaceSettings>(value);
                }
                else
                {
                    Interfaces = new List<InterfaceSettings>();
                }
            }
        }

        public void SetInterfacePasscode(string interfaceName, string passcode)
        {
            if (interfaceName == null)
            {
                throw new ArgumentNullException("interfaceName");
            }
            if (passcode == null)
            {
                throw new ArgumentNullException("passcode");
            }

            // Only the first entry whose name matches is updated; string == compares ordinally, so
            // names that differ in case are separate entries.
            foreach (InterfaceSettings s in Interfaces)
            {
                if (s.Name == interfaceName)
                {
                    s.Passcode = passcode;
                    // Done - existing one updated
                    return;
                }
            }

            // If we get here then we didn't find an existing one, so add a new one
            Interfaces.Add(new InterfaceSettings() { Name = interfaceName, Passcode = passcode });
        }

        public void DiscardInterfacePasscode(string interfaceName)
        {
            // Removes every entry with that name; an unknown name leaves the list unchanged.
            Interfaces.RemoveAll(s => s.Name == interfaceName);
        }

        public string PasscodeForInterface(string interfaceName)
        {
            if (interfaceName == null)
            {
                throw new ArgumentNullException("interfaceName");
            }

            // Returns the first match's passcode, or null when no entry has that name.
            foreach (InterfaceSettings s in Interfaces)
            {
                if (s.Name == interfaceName)
                {
                    return s.Passcode;
                }
            }

            return null;
        }

        /// <summary>
        /// The target name is cleared first so the rename never leaves two entries sharing newName.
        /// If oldName is absent, any entry already named newName is still removed. If oldName
        /// equals newName, nothing is changed.
        /// </summary>
        public void ChangeInterfaceName(string oldName, string newName)
        {
            if (oldName == newName)
            {
                return;
            }

            // Remove any with the new name - its a direct replacement
            Interfaces.RemoveAll(s => s.Name == newName);

            // Every entry named oldName is renamed. Example: with entries A and B, renaming A to B
            // first removes B, then A becomes B, leaving a single B.
            foreach (InterfaceSettings s in Interfaces)
            {
                if (s.Name == oldName)
                {
                    s.Name = newName;
                }
            }
        }

        protected static T LoadGeneric<T>() where T : SettingsBase, new()
        {
            T settingsObj;
            if (File.Exists(settingsPath))
            {
                try
                {
                    // Built for T, so elements for the derived type's own properties are read as
                    // well.
                    XmlSerializer serialiser = new XmlSerializer(typeof(T));
                    using (FileStream stream = new FileStream(settingsPath, FileMode.Open))
                    {
                        settingsObj = (T)serialiser.Deserialize(stream);
                        // Migrate runs inside the try, so an exception from it also falls back to
                        // defaults.
                        settingsObj.Migrate();
                    }
                }
                catch
                {
                    // Any failure to open, parse or migrate throws away the file's contents and
                    // returns defaults; the file stays on disk until the next Save overwrites it.
                    settingsObj = new T();
                }
            }
            else
            {
                settingsObj = new T();
            }

            return settingsObj;
        }

        public static void Delete()
        {
            // Deleting a settings file that doesn't exist does nothing.
            if (!File.Exists(settingsPath))
            {
                return;
            }

            File.Delete(settingsPath);
        }

        public void Save()
        {
            // Uses the runtime type rather than SettingsBase, so a derived object's extra
            // properties are written in the form LoadGeneric<T> reads back.
            XmlSerializer serialiser = new XmlSerializer(GetType());
            // FileMode.Create truncates an existing file, so the previous contents are replaced
            // entirely.
            using (FileStream stream = new FileStream(settingsPath, FileMode.Create))
            {
                serialiser.Serialize(stream, this);
            }
        }

        /// <summary>
        /// Migrate settings from an older format of the object if required
        /// </summary>
        private void Migrate()
        {
            // Called only from LoadGeneric after deserialising; names that start with one table
            // string get another table string put in front, and other names are left as they are.
            foreach (InterfaceSettings settings in Interfaces)
            {
                if (settings.Name.StartsWith(StringTable.GetString(32047), StringComparison.Ordinal))
                {
                    settings.Name = StringTable.GetString(32042) + settings.Name;
                }
            }
        }
    }

    /// <summary>
    /// Plain name and passcode pair stored as one element of the Interfaces array; the name is the
    /// key that the settings methods match on.
    /// </summary>
    public class InterfaceSettings
    {
        private string name;
        private string passcode;

        public string Name
        {
            get { return name; }
            set { name = value; }
        }

        public string Passcode
        {
            get { return passcode; }
            set { passcode = value; }
        }
    }
}
