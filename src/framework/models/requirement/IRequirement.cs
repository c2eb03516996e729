namespace assets.framework.models.requirement
{
    /// <summary>
    /// A condition on the player's state, built from a requirement node.
    /// </summary>
    public interface IRequirement
    {
        bool Check();

        string Id();

        IRequirement GetRequirement<T>() where T : IRequirement;
    }
}
