namespace assets.framework.core.events
{
	/// <summary>
	/// Payload handed with an event to the categorized handlers.
	/// </summary>
	public interface IModelParams
	{
	}
}
