using System.Collections.Generic;
using assets.framework.core.repositories;

namespace assets.framework.core.events
{
	/// <summary>
	/// Node of the model tree: its children are reached by key, and UseInPath puts its Id into the
	/// path of the events that pass through it.
	/// </summary>
	public interface IModel : IEventSource, IHasId, IEnumerable<KeyValuePair<string, IEventSource>>
	{
		bool UseInPath { get; }

		IEventSource GetChild(string key);

		CoreParams GetCoreParamsPooled();
	}
}
