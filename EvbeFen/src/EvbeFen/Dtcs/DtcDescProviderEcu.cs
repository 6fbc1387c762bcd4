/*
 * Adds a string-to-string dictionary field to this part of a ConfigurationBase-derived partial
 * class.
 */
using System.Collections.Generic;
using System.IO.Compression;

namespace EvbeFen.Dtcs
{
    internal partial class DtcDescProviderEcu : ConfigurationBase
    {
#pragma warning disable 0414  
        /// <summary>
        /// Holds null until a dictionary is assigned to it.
        /// </summary>
        private Dictionary<string, string> _dtcTranslationAdapters;
#pragma warning restore 0414
    }
}
