/*
 * Represents a Bluetooth LE device as a name and an address, which Json.NET writes under lowercase
 * keys. Two devices count as equal when their addresses match.
 */
using System;
using Newtonsoft.Json;

namespace EvbeFen.Android
{
    public class BleDevice : IEquatable<BleDevice>
    {
        readonly string name;
        readonly string address;

        [JsonProperty("name")]
        public string Name => name;

        [JsonProperty("address")]
        public string Address => address;

        public BleDevice(string name, string address)
        {
            this.name = name;
            this.address = address;
        }

        /// <summary>
        /// Addresses are compared ignoring case, so "AA:BB" equals "aa:bb".
        /// </summary>
        public bool Equals(BleDevice other)
        {
            return other.Address.Equals(Address, StringComparison.OrdinalIgnoreCase);
        }

        public override bool Equals(object obj) => obj is BleDevice d && Equals(d);

        /// <summary>
        /// Uses the same case-insensitive comparer as Equals so that equal devices hash alike.
        /// </summary>
        public override int GetHashCode() => address == null ? 0 : StringComparer.OrdinalIgnoreCase.GetHashCode(address);
    }
}
