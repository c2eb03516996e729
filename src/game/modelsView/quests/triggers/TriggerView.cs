/*
 * Holds one quest trigger's description text, which is empty when the node has no "description"
 * key.
 */
using System;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.quests.triggers
{
    public class TriggerView : ModelView
    {
        public string Description { get; private set; }

        public TriggerView(RawNode node) : base(node)
        {
            Description = node.GetString("description", String.Empty);
        }
    }
}
