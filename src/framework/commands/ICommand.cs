using System.Collections.Generic;

namespace assets.framework.commands
{
    /// <summary>
    /// A player action sent to the server; Value holds the request's variables.
    /// </summary>
    public interface ICommand
    {
        Dictionary<string, object> Value { get; }
    }
}
