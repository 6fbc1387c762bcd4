/*
 * Walks a zero-terminated table of 32-bit pointers from the given address and decodes each
 * pointed-to record into an analog or digital log parameter, keeping those not flagged debug-only.
 * Each record starts with a 16-bit kind and a shared header. Analog records then hold a
 * scaling-block pointer at offset 24. Digital records hold a mask at offset 24 and a state-list
 * pointer at offset 28.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using EvbeFen;
using EvbeFen.Logging;

class ParamListParser
{
    public const ushort ParamKindAnalog = 0;
    public const ushort ParamKindDigital = 1;
    public const ushort ParamKindDigitalAlias = 1;
    public const ushort ParamKindOther = 2;


    public LogParam[] Params{ get; private set; }

    public ParamListParser(BinaryDataReader build, uint pointer)
    {
        var list = new List<LogParam>();
        uint parampointer = pointer;
        uint pipointer;

        // Entries are 4 bytes apart and the first zero pointer ends the loop, so a table at 0x1000
        // is read at 0x1000, 0x1004 and so on until one holds 0.
        while((pipointer = build.ReadUInt32(parampointer)) != 0)
        {
            var param = ParseParam(build, pipointer);
            if(!param.DebugOnly)
                list.Add(param);
            parampointer += 4;
        }

        Params = list.ToArray();
    }

    private LogParam ParseParam(BinaryDataReader build, uint pipointer)
    {
        // Any kind other than 0 or 1 throws, which aborts the whole constructor.
        var LOG_TYPE = build.ReadUInt16(pipointer);
        switch (LOG_TYPE)
        {
            case ParamKindAnalog:
                var analogParam = new AnalogLogParam();
                ParseHeader(analogParam, build, pipointer);
                ParseAnalog(analogParam, build, pipointer);
                return analogParam;

            case ParamKindDigital:
                var digitalParam = new DigitalLogParam();
                ParseHeader(digitalParam, build, pipointer);
                ParseDigital(digitalParam, build, pipointer);
                return digitalParam;

            default:
                throw new Exception("Unknown LogParam Type: ");
        }
    }

    private void ParseHeader(LogParam param, BinaryDataReader build, uint pipointer)
    {
        var flags = build.ReadUInt16(pipointer + 2);
        param.Name = build.ReadStringAt(pipointer + 4, false);
        param.ReadMethod = ErrorMessages.GetMessage(build.ReadUInt32(pipointer + 12));
        param.ReadAddress = build.ReadUInt32(pipointer + 16);
        param.DataType = (DataType)build.ReadUInt32(pipointer + 20);

        // Bit 0x0002 marks a debug-only parameter, which the constructor drops, while bit 0x0001
        // sets LogByDefault.
        param.DebugOnly = (flags & 0x0002) != 0 ? true : false;
        param.Origin = ParamOrigin.RaceRom;

        param.Description = build.ReadStringAt(pipointer + 8, false);

        param.LogByDefault = (flags & 0x0001) != 0 ? true : false;
    }

    private void ParseAnalog(AnalogLogParam param, BinaryDataReader build, uint pipointer)
    {
        // The scaling block holds a unit-name pointer at 0, offset and multiplier floats at 4 and
        // 8, and invert and decimals bytes at 12 and 13.
        uint scalepointer = build.ReadUInt32(pipointer + 24);

        AnalogScaling scaling = new AnalogScaling()
        {
            UnitName = build.ReadStringAt(scalepointer, false),
            Offset = build.ReadSingle(scalepointer + 4),
            Multiplier = build.ReadSingle(scalepointer + 8),
            Invert = build.ReadByte(scalepointer + 12) != 0,
            Decimals = build.ReadByte(scalepointer + 13)
        };

        param.Scaling = scaling;
    }

    private void ParseDigital(DigitalLogParam param, BinaryDataReader build, uint pipointer)
    {
        uint statepointer = build.ReadUInt32(pipointer + 28);

        var list = new List<DigitalState>();

        // State entries are 12 bytes, with the value at 0 and the name pointer at 8. A zero name
        // pointer ends the list, and that entry's value is not kept.
        while(true)
        {
            uint curEntry = statepointer;
            uint value = build.ReadUInt32(curEntry);
            uint name = build.ReadUInt32(curEntry + 8);

            if(name == 0)
            {
                break;
            }

            list.Add(new DigitalState()
            {
                Value = value,
                Name = build.ReadString(name)
            });

            statepointer += 12;
        }

        param.Mask = build.ReadUInt32(pipointer + 24);
        param.States = list.ToArray();
    }
}
