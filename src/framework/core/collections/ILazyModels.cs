using System.Collections.Generic;
using assets.framework.core.events;
using assets.framework.core.models;

namespace assets.framework.core.collections
{
	/// <summary>
	/// Keyed collection of lazy models; its Id is the collection's key in event paths.
	/// </summary>
	public interface ILazyModels : IEventSource
	{
		string Id { get; }

		ILazyModel GetChild(string key);

		IEnumerable<string> GetKeys();
	}
}
