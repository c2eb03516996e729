/*
 * A tree of nodes: GetKeys gives the child names and GetChild fetches each child by name.
 */
using System.Collections.Generic;

namespace Assets.game.modelsView {
    public interface IChildren {
        IChildren GetChild(string key);

        IEnumerable<string> GetKeys();
    }
}
