/*
 * Builds a seven-pair table of strings read from ResourceText.GetString by id and passes it to the
 * inherited MergeEntries during construction, after the base constructor has run.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace EvbeFen.Dtcs
{
    class DtcDescProviderEcuSubaruDit : DtcDescProviderEcuSubaru
    {
        private Dictionary<String, String> dtcToDescriptionMap;

        public DtcDescProviderEcuSubaruDit() : base()
        {
            dtcToDescriptionMap = new Dictionary<String, String>()
            {
                { ResourceText.GetString(298852), ResourceText.GetString(298842) },
                { ResourceText.GetString(298802), ResourceText.GetString(298792) },
                { ResourceText.GetString(298752), ResourceText.GetString(298758) },
                { ResourceText.GetString(298206), ResourceText.GetString(298196) },
                { ResourceText.GetString(298156), ResourceText.GetString(298146) },
                { ResourceText.GetString(298121), ResourceText.GetString(298127) },
                { ResourceText.GetString(298102), ResourceText.GetString(298092) }
            };
            // Reached only after all seven pairs are added; a duplicate or null key string throws
            // in the initializer above, so this call is then skipped.
            MergeEntries(dtcToDescriptionMap);
        }
    }
}
