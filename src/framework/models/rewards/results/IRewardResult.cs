namespace assets.framework.models.rewards.results
{
    /// <summary>
    /// What an award gave; a null Type means nothing was granted.
    /// </summary>
    public interface IRewardResult
    {
        string Type { get; }
    }
}
