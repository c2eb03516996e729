/*
 * Declares a read-only string Id for objects that carry one.
 */
namespace assets.framework.core.repositories
{
	public interface IHasId
	{
		string Id { get; }
	}
}
