/*
 * Filters log parameters using one support bitmap fetched with a subclass-chosen request byte,
 * keeping those whose read method the subclass allows and whose bit is set.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvbeFen.Logging {
	internal abstract class LogParamDetectorSSM : LogParamFilterBase {
		protected override IEnumerable<LogParam> FilterParams(IEnumerable<LogParam> parameters, ProtocolHandler2 nexus,
			bool enable) {
			Response response = nexus.SendAndReceive(new Request(PidByte));
			byte[] metadata = response.Data;

			return parameters.Where(param => IsParamSupported(param, metadata, enable)).ToArray();
		}

		protected abstract byte PidByte { get; }
		protected abstract string[] AllowedMethods { get; }

		private bool IsParamSupported(LogParam param, byte[] metadata, bool enable) {
			if (!AllowedMethods.Contains(param.ReadMethod))
				return false;

			// The byte number is 1-based and -1 means none; e.g. byte 3, bit 5 tests metadata[2] &
			// 0x20, and an out-of-range byte counts as unset.
			int Byte = param.SubaruInitStringByteNum;

			if (Byte == -1)
				return false;

			int bit = param.SubaruInitStringBitIndex;

			bool result = false;
			if (Byte >= 1 && Byte <= metadata.Length)
				result = (metadata[Byte - 1] & (1 << bit)) != 0;

			if (enable)
				return result;

			return !result;
		}
	}
}
