using assets.framework.core.events;
using assets.framework.models.users;

namespace assets.framework.core.models
{
	/// <summary>
	/// Model built on demand by a lazy collection from its description and init nodes.
	/// </summary>
	public interface ILazyModel : IModel
	{
		IUser User { get; }

		bool IsSelectable { get; }

		void Initialization();

		bool CheckAvailable();
	}
}
