namespace assets.framework.core.events
{
	/// <summary>
	/// Set of the event categories that a model raises.
	/// </summary>
	public interface IModelEvent
	{
	}
}
