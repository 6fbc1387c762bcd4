#nullable disable
using System;
using System.Collections.Generic;

/// <summary>
/// Maps protocol identifiers to handler types; one handler type may serve several identifiers.
/// </summary>
internal static class TypeRegistry {
    private static readonly Dictionary<string, Type> types;
    public static EcuProtocol Create(string key) {
        Type type;
        // Keys are case-sensitive and a null key makes TryGetValue throw ArgumentNullException
        // before this message is built.
        if (!types.TryGetValue(key, out type)) {
            // Unknown identifiers fail here with the identifier appended to the message, rather
            // than returning null.
            throw new Exception(StringTable.GetString(28397) + key);
        }
        // Each call builds a new instance, so handlers are never shared between callers; the type
        // needs a public parameterless constructor.
        return Activator.CreateInstance(type) as EcuProtocol;
    }
    static TypeRegistry() {
        // Dictionary.Add throws on a duplicate key, so two table strings resolving to the same
        // text would make the static constructor fail and leave the class unusable.
        Dictionary<string, Type> registry = new Dictionary<string, Type>();
        registry.Add(StringTable.GetString(28007), typeof(ProtocolHandler));
        registry.Add(StringTable.GetString(28052), typeof(DiagnosticRequestHandler));
        registry.Add(StringTable.GetString(27813), typeof(RawPacketHandler));
        registry.Add(StringTable.GetString(27868), typeof(RawPacketHandler));
        registry.Add(StringTable.GetString(20873), typeof(RawPacketHandler));
        registry.Add(StringTable.GetString(20913), typeof(RawPacketHandler));
        registry.Add(StringTable.GetString(28026), typeof(RawPacketHandler));
        registry.Add(StringTable.GetString(28017), typeof(RawPacketHandler));
        registry.Add(StringTable.GetString(27997), typeof(DeviceCommandHandler));
        registry.Add(StringTable.GetString(27980), typeof(ExtendedCommandProcessor));
        registry.Add(StringTable.GetString(27858), typeof(AlternateCommandProcessor));
        registry.Add(StringTable.GetString(27842), typeof(TimerRequestHandler));
        registry.Add(StringTable.GetString(20903), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(20488), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(21304), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(20744), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(28095), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(28084), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(28143), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(27658), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(28073), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(28126), typeof(SecondaryCommandHandler));
        registry.Add(StringTable.GetString(27894), typeof(DrareTo.Droid.FrameHandler));
        registry.Add(StringTable.GetString(27874), typeof(ScoreHandler));
        registry.Add(StringTable.GetString(21268), typeof(SeedProvider));
        registry.Add(StringTable.GetString(21254), typeof(StatusFrameReader));
        registry.Add(StringTable.GetString(20795), typeof(ExtendedFrameReader));
        registry.Add(StringTable.GetString(20817), typeof(ExtendedFrameReader));
        registry.Add(StringTable.GetString(20802), typeof(ExtendedFrameReader));
        registry.Add(StringTable.GetString(20836), typeof(ExtendedFrameReader));
        registry.Add(StringTable.GetString(27792), typeof(ExtendedFrameReader));
        // Assigned only after every entry is added, so no caller sees a partly filled map.
        types = registry;
    }
}
