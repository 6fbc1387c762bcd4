/*
 * Maps text names to handler classes and creates a new handler for a given name. The static
 * constructor fills the table once, before first use, and CreateByName only reads it. Several
 * names point to the same class, so those names differ only in their key and each call returns its
 * own fresh instance.
 */
using System;
using System.Collections.Generic;

internal static class MessageHandlerFactory
{
	/// <summary>
	/// Keys use the default string comparer, so a lookup matches only the exact, case-sensitive
	/// text.
	/// </summary>
	private readonly static Dictionary<string, Type> registeredTypes;

	public static MessageHandlerBase CreateByName(string name)
	{
		Type type;
		// A null name makes TryGetValue throw ArgumentNullException before this branch; any name
		// not in the table throws an Exception whose message is a resource text followed by the
		// name.
		if (MessageHandlerFactory.registeredTypes.TryGetValue(name, out type))
		{
			// CreateInstance needs a public parameterless constructor on the mapped type, and the
			// "as" cast returns null rather than throwing if that type does not derive from
			// MessageHandlerBase.
			return Activator.CreateInstance(type) as MessageHandlerBase;
		}
		else
		{
			throw new Exception(ResourceText.GetString(9727) + name);
		}
	}

	/// <summary>
	/// Dictionary.Add throws on a duplicate key, so two names resolving to the same text would make
	/// the type initializer fail and every later use of MessageHandlerFactory throw.
	/// </summary>
	static MessageHandlerFactory()
	{
		Dictionary<string, Type> dictionaries = new Dictionary<string, Type>();
		dictionaries.Add(ResourceText.GetString(9693), typeof(RecordMessageHandler));
		dictionaries.Add(ResourceText.GetString(9678), typeof(EcuSessionHandler));
		// These six keys all create a StateMachineDecoder.
		dictionaries.Add(ResourceText.GetString(9649), typeof(StateMachineDecoder));
		dictionaries.Add(ResourceText.GetString(9640), typeof(StateMachineDecoder));
		dictionaries.Add(ResourceText.GetString(9634), typeof(StateMachineDecoder));
		dictionaries.Add(ResourceText.GetString(9629), typeof(StateMachineDecoder));
		dictionaries.Add(ResourceText.GetString(9623), typeof(StateMachineDecoder));
		dictionaries.Add(ResourceText.GetString(9614), typeof(StateMachineDecoder));
		dictionaries.Add(ResourceText.GetString(9592), typeof(TimedProtocolHandler));
		dictionaries.Add(ResourceText.GetString(9579), typeof(MemoryImageHandler));
		dictionaries.Add(ResourceText.GetString(9563), typeof(AlternateMemoryImageHandler));
		dictionaries.Add(ResourceText.GetString(9547), typeof(ExtendedProtocolHandler));
		dictionaries.Add(ResourceText.GetString(9543), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(9523), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(9511), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(9480), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(9479), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(10992), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(10989), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(10969), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(10967), typeof(AlternateProtocolHandler));
		dictionaries.Add(ResourceText.GetString(10944), typeof(HeaderReader));
		dictionaries.Add(ResourceText.GetString(10932), typeof(ImageDecoder));
		dictionaries.Add(ResourceText.GetString(10914), typeof(PacketDispatcher));
		dictionaries.Add(ResourceText.GetString(10896), typeof(PayloadHandler));
		dictionaries.Add(ResourceText.GetString(10894), typeof(ControlHandler));
		dictionaries.Add(ResourceText.GetString(10876), typeof(ControlHandler));
		dictionaries.Add(ResourceText.GetString(10861), typeof(ControlHandler));
		dictionaries.Add(ResourceText.GetString(10842), typeof(ControlHandler));
		dictionaries.Add(ResourceText.GetString(10824), typeof(ControlHandler));
		// The field is set only after every Add has succeeded, so it is never left partly filled.
		MessageHandlerFactory.registeredTypes = dictionaries;
	}
}
