using assets.framework.core.repositories;

namespace assets.framework.models.resources.resources {
    /// <summary>
    /// A player resource with a current amount.
    /// </summary>
    public interface IResource : IHasId {
        int Amount { get; }
    }
}
