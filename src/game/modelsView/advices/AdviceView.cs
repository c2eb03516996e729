/*
 * Holds one advice entry whose Advices list is a new list copied from the node's "advices" string
 * array.
 */
using System.Collections.Generic;
using assets.framework.core.repositories;

namespace Assets.game.modelsView.advices {
    public class AdviceView : ModelView {
        public List<string> Advices { get; private set; }

        public AdviceView(RawNode node) : base(node) {
            Advices = new List<string>(node.GetStringArray("advices"));
        }
    }
}
