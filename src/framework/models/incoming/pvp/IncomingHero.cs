/*
 * Reads a hero's id and level from a node, using 0 for a missing field.
 */
using assets.framework.core.repositories;

namespace Assets.framework.models.incoming.pvp
{
    public class IncomingHero
    {
        public IncomingHero(RawNode rawNode)
        {
            Id = rawNode.GetInt("id", 0);
            Level = rawNode.GetInt("level", 0);
        }

        public int Id { get; private set; }
        public int Level { get; private set; }
    }
}
