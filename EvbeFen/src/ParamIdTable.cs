using System;
using System.Collections.Generic;
using System.Linq;

using EvbeFen;
using EvbeFen.Logging;

/// <summary>
/// Table of code / value pairs read from binary data.
/// </summary>
class ParamIdTable
{
    /// <summary>
    /// Maintain pairs in a List to keep them in a defined order.
    /// Duplicate keys are allowed.
    /// </summary>
    private readonly List<KeyValuePair<ResponseCode, uint>> pairs;
    /// <summary>
    /// Keys
    /// </summary>
    public ResponseCode[] Keys => pairs.Select(p=>p.Key).Distinct().ToArray();

    public ParamIdTable()
    {
        //Default constructor. Empty table
        pairs = new List<KeyValuePair<ResponseCode, uint>>();
    }

    /// <summary>
    /// Construct from an Enumerable. No sort order is guaranteed.
    /// </summary>
    /// <param name="pairs">Enumerable</param>
    public ParamIdTable(IEnumerable<KeyValuePair<ResponseCode, uint>> pairs)
    {
        // Copies the given pairs in enumeration order, keeping duplicates and zero keys, unlike
        // the byte-array constructor.
        this.pairs = new List<KeyValuePair<ResponseCode, uint>>(pairs);
    }

    /// <summary>
    /// Construct from a byte array
    /// </summary>
    /// <param name="data">byte array containing required data</param>
    public ParamIdTable(byte[] data)
    {
        pairs = new List<KeyValuePair<ResponseCode, uint>>();
        // Each entry is 8 bytes: a big-endian 32-bit code followed by a big-endian 32-bit value,
        // so any other length cannot be split into whole entries.
        if((data.Length % 8) != 0)
            throw new Exception("BuildInfo length is not correct. BuildDumper needs to be fixed!");

        int itemsize = 8;
        int count = data.Length / itemsize;


        for(int i=0;i<count;i++)
        {
            ResponseCode h;
            uint l = EndianBitConverter.ToUInt32(data, Endian.Big, itemsize * i + 0);
            uint v = EndianBitConverter.ToUInt32(data, Endian.Big, itemsize * i + 4);
            // Entries whose code is zero are skipped rather than stored, so a zero code can never
            // be looked up. A 24-byte image holding one zero-code entry yields a table of two
            // pairs.
            if (l==0)
            {
                continue;
            }
            h = (ResponseCode)l;
            pairs.Add(new KeyValuePair<ResponseCode, uint>(h, v));
        }
    }

    /// <summary>
    /// Try to get a value
    /// </summary>
    /// <param name="key">key</param>
    /// <param name="value">value</param>
    /// <returns>true if value found, otherwise false</returns>
    public bool TryGetValue(ResponseCode key, out uint value) 
    {
        // Linear scan in stored order; with duplicate keys the first pair added wins, so only
        // TryGetValues sees the later ones.
        foreach (var pair in pairs)
        {
            if (pair.Key == key)
            {
                value = pair.Value;
                return true;
            }
        }

        // Value is set to zero on a miss, so callers must check the return value rather than test
        // for zero.
        value = 0;
        return (false);
    }

    /// <summary>
    /// Get value, throws if the key is not found
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public uint GetValue(ResponseCode key)
    {
        if (!TryGetValue(key, out uint value))
        {
            throw new KeyNotFoundException("Cannot find key: ");
        }

        return (value);
    }

    /// <summary>
    /// Try to get values
    /// NOTE, returns all items with a matching key
    /// </summary>
    /// <param name="key"></param>
    /// <param name="value"></param>
    /// <returns></returns>
    public bool TryGetValues(ResponseCode key, out uint[] value)
    {
        var valueList = new List<uint>();

        foreach (var pair in pairs)
        {
            if (pair.Key == key)
            {
                valueList.Add(pair.Value);
            }
        }
        // An empty array means the key was not found; the array is never null.
        value = valueList.ToArray();
        return value.Length > 0;
    }

    /// <summary>
    /// Get values, throws if the key is not found
    /// NOTE, returns all items with a matching key
    /// </summary>
    /// <param name="key"></param>
    /// <returns></returns>
    public uint[] GetValues(ResponseCode key)
    {
        if (!TryGetValues(key, out var value))
        {
            throw new KeyNotFoundException("Cannot find key: ");
        }

        return (value);
    }

    public bool ContainsKey(ResponseCode key)
    {
        foreach(var pair in pairs)
        {
            if (pair.Key == key)
                return true;
        }
        return false;
    }
}
