/*
 * Adds one private string-to-string dictionary field to a partial class.
 */
using System.Collections.Generic;

namespace EvbeFen.Dtcs
{
	internal partial class DtcDescProviderEcuVolkswagen : ConfigurationBase
	{
		/// <summary>
		/// No initializer here, so it starts out null.
		/// </summary>
		private Dictionary<string, string> DtcMap;
	}
}
