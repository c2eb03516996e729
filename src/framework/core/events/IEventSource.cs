namespace assets.framework.core.events
{
	/// <summary>
	/// Anything that raises events through its own Event.
	/// </summary>
	public interface IEventSource
	{
		Event Event { get; }
	}
}
