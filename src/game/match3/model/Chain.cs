/*
 * A list of cell ids tagged with the kind of chain.
 */
using System.Collections.Generic;

namespace Assets.game.match3.model
{
    public class Chain : List<int>
    {
        public ChainType TypeOfChain;
    }
}
