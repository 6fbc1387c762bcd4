using System;
using System.Collections.Generic;

namespace EvbeFen.Logging
{
	/// <summary>
	/// A filter named by an ECU's FilterNames: it asks the ECU which params it supports, and Apply
	/// returns the ones it does not, for the caller to exclude.
	/// </summary>
	internal abstract class LogParamFilterBase
	{
		protected abstract IEnumerable<LogParam> FilterParams(IEnumerable<LogParam> parameters, ProtocolHandler2 nexus, bool enable);

		public IEnumerable<LogParam> Apply(IEnumerable<LogParam> parameters, ProtocolHandler2 nexus)
		{
			return FilterParams(parameters, nexus, false);
		}

		/// <summary>
		/// The name is the class name of a filter in this namespace.
		/// </summary>
		public static LogParamFilterBase Create(string name)
		{
			var type = Type.GetType(typeof(LogParamFilterBase).Namespace + "." + name);
			if (type == null)
				throw new ArgumentException("Unknown log param filter " + name, nameof(name));
			return (LogParamFilterBase)Activator.CreateInstance(type);
		}
	}
}
