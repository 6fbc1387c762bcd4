/*
 * Loads and saves a named list of parameter references as JSON with Newtonsoft.Json. Load rejects
 * a null result, and for each reference whose name starts with a prefix taken from the string
 * table it removes the first five characters of the name; Save writes the object back as it is.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

namespace EvbeFen.Logging
{
    class LogProfile
    {
        [JsonProperty("Name")]
        public string Name { get; set; } = "";

        [JsonProperty("ParamRefs")]
        public List<ParamRef> ParamRefs { get; set; } = new List<ParamRef>();

        public static LogProfile Load(string path)
        {
            string json = File.ReadAllText(path);
            LogProfile profile = JsonConvert.DeserializeObject<LogProfile>(json);
            // A JSON literal null deserializes to null rather than throwing, so that case is
            // caught here.
            if (profile == null)
                throw new Exception(StringTable.GetString(64240));

            foreach (ParamRef paramRef in profile.ParamRefs)
            {
                if (paramRef.Name.StartsWith(StringTable.GetString(63756)))
                {
                    string name = paramRef.Name;
                    paramRef.Name = name.Substring(5, name.Length - 5);
                }
            }

            return profile;
        }

        public void Save(string path)
        {
            string json = JsonConvert.SerializeObject(this);
            File.WriteAllText(path, json);
        }
    }
}
