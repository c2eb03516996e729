using assets.framework.core.events;

namespace assets.framework.models.users
{
	/// <summary>
	/// The player at the root of the model tree; paths are resolved from it.
	/// </summary>
	public interface IUser : IModel
	{
	}
}
