/*
 * Keeps log parameters whose OBD PID the connection reports as supported: it reads PID-support
 * bitmaps in 32-PID blocks, derives four flags from one status byte, then tests each parameter
 * against both. Both are gathered once per FilterParams call before any parameter is tested.
 */
using System.Collections.Generic;
using System.Linq;

namespace EvbeFen.Logging {
	internal class LogParamDetectorObdPid : LogParamFilterBase {
		/// <summary>
		/// Bits set by ParsePIDAvailabilityFlags that gate specific read addresses in
		/// IsParamSupported.
		/// </summary>
		private enum ParamFlags {
			Flag1 = 1,
			Flag2 = 2,
			Flag3 = 4,
			Flag4 = 8,
		}

		protected override IEnumerable<LogParam> FilterParams(IEnumerable<LogParam> parameters, ProtocolHandler2 nexus,
			bool enable) {
			bool[] pidAvailability = ParsePIDAvailability(nexus);
			ParamFlags pidAvailabilityFlags = ParsePIDAvailabilityFlags(nexus, pidAvailability);

			return parameters.Where(param =>
				IsParamSupported(param, pidAvailability, pidAvailabilityFlags, enable)).ToArray();
		}

		private static bool[] ParsePIDAvailability(ProtocolHandler2 nexus) {
			bool[] result = new bool[256];
			// PID 0 is seeded as supported so the first block is always queried; each later block
			// is queried only if the previous block's last bit marked its base PID supported.
			result[0] = true;

			const int bytesPerMessage = 4;
			byte pidBase = 0;
			// pidBase steps through 0x00, 0x20 ... 0xC0, then becomes 0xE0 and the loop ends, so
			// the byte never wraps.
			while (pidBase <= 0xc0) {
				if (!result[pidBase])
					break;

				byte[] responseData = nexus.ExchangeByteCommand(1, pidBase);

				uint pidData = EndianBitConverter.ToUInt32(responseData, Endian.Big, 0);

				for (int pidOffset = 0; pidOffset < bytesPerMessage * 8; pidOffset++) {
					byte pid = (byte)(pidBase + 1 + pidOffset);

					// Bits are read most significant first: with pidBase 0x20, bit 31 marks PID
					// 0x21 and bit 0 marks PID 0x40.
					if (EndianBitConverter.IsBitSet(pidData, 31 - pidOffset))
						result[pid] = true;
				}

				pidBase += bytesPerMessage * 8;
			}

			return result;
		}

		private static ParamFlags ParsePIDAvailabilityFlags(ProtocolHandler2 nexus,
			bool[] pidAvailability) {
			ParamFlags flags = 0;

			// With PID 0x13 supported, its low and high nibbles set Flag1 and Flag2 only;
			// otherwise each 2-bit group of PID 0x1D sets one flag, e.g. 0x41 gives Flag1 and
			// Flag4.
			if (pidAvailability[0x13]) {
				byte data = ReadPID(nexus, 0x13);
				if ((data & 0x0f) != 0) flags |= ParamFlags.Flag1;
				if ((data & 0xf0) != 0) flags |= ParamFlags.Flag2;
			} else {
				byte data = ReadPID(nexus, 0x1d);
				if ((data & 0x03) != 0) flags |= ParamFlags.Flag1;
				if ((data & 0x0c) != 0) flags |= ParamFlags.Flag2;
				if ((data & 0x30) != 0) flags |= ParamFlags.Flag3;
				if ((data & 0xc0) != 0) flags |= ParamFlags.Flag4;
			}

			return flags;
		}

		private static byte ReadPID(ProtocolHandler2 nexus, byte pid) {
			byte[] data = nexus.ExchangeByteCommand(1, pid);

			return data[0];
		}

		private bool IsParamSupported(LogParam param, bool[] pidAvailability,
			ParamFlags pidAvailabilityFlags, bool enable) {
			// This rejects the parameter regardless of enable, so the inverted mode never returns
			// parameters with another read method.
			if (param.ReadMethod != ErrorMessages.Message512)
				return false;

			// Only the low byte picks the PID, so 0x01_0006 checks availability of PID 6 just like
			// 0x06.
			byte pid = (byte)(param.ReadAddress & 0xff);

			bool fResult = pidAvailability[pid];

			// The gates below only clear the result: 0x06, 0x07, 0x55 and 0x56 need Flag1 (Flag3
			// for their 0x01_ forms), while 0x08, 0x09, 0x57 and 0x58 need Flag2 (Flag4 for their
			// 0x01_ forms).
			if (param.ReadAddress == 0x06) {
				if ((pidAvailabilityFlags & ParamFlags.Flag1) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0006) {
				if ((pidAvailabilityFlags & ParamFlags.Flag3) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x07) {
				if ((pidAvailabilityFlags & ParamFlags.Flag1) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0007) {
				if ((pidAvailabilityFlags & ParamFlags.Flag3) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x08) {
				if ((pidAvailabilityFlags & ParamFlags.Flag2) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0008) {
				if ((pidAvailabilityFlags & ParamFlags.Flag4) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x09) {
				if ((pidAvailabilityFlags & ParamFlags.Flag2) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0009) {
				if ((pidAvailabilityFlags & ParamFlags.Flag4) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x55) {
				if ((pidAvailabilityFlags & ParamFlags.Flag1) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0055) {
				if ((pidAvailabilityFlags & ParamFlags.Flag3) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x56) {
				if ((pidAvailabilityFlags & ParamFlags.Flag1) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0056) {
				if ((pidAvailabilityFlags & ParamFlags.Flag3) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x57) {
				if ((pidAvailabilityFlags & ParamFlags.Flag2) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0057) {
				if ((pidAvailabilityFlags & ParamFlags.Flag4) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x58) {
				if ((pidAvailabilityFlags & ParamFlags.Flag2) == 0)
					fResult = false;
			}

			if (param.ReadAddress == 0x01_0058) {
				if ((pidAvailabilityFlags & ParamFlags.Flag4) == 0)
					fResult = false;
			}

			// With enable false the method returns the parameters the vehicle does not support.
			if (enable)
				return fResult;

			return !fResult;
		}
	}
}
