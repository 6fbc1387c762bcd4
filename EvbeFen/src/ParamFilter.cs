/*
 * Base for filters that narrow a set of LogParam values against a ProtocolSession. The two public
 * entry points differ only in the expand flag they pass to the subclass's FilterParams, and
 * instances are created from a type name through reflection.
 */
using EvbeFen.Logging;
using System;
using System.Collections.Generic;

internal abstract class ParamFilter
{
    protected abstract IEnumerable<LogParam> FilterParams(IEnumerable<LogParam> values, ProtocolSession proto, bool expand);

    public IEnumerable<LogParam> ApplyStrict(IEnumerable<LogParam> values, ProtocolSession proto)
    {
        return FilterParams(values, proto, true);
    }

    public IEnumerable<LogParam> ApplyLenient(IEnumerable<LogParam> values, ProtocolSession proto)
    {
        return FilterParams(values, proto, false);
    }

    public static ParamFilter Create(string name)
    {
        // The name is appended to a fixed prefix from the resources and resolved with
        // Type.GetType; an unknown name throws ArgumentException.
        var type = Type.GetType(ResourceText.GetString(39487) + name);
        if (type == null)
            throw new ArgumentException(ResourceText.GetString(39471) + name + ResourceText.GetString(39444), ResourceText.GetString(39446));
        // The resolved type needs a public parameterless constructor, and a type that is not a
        // ParamFilter fails at the cast.
        return (ParamFilter)Activator.CreateInstance(type);
    }

    protected ParamFilter()
    {
    }
}
