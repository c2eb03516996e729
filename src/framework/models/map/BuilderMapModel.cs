/*
 * Holds the builder map's building index limit, read from the "buildings_max_index" value of the
 * init node when the model is built.
 */
using assets.framework.core.repositories;

namespace Assets.framework.models.map {
    public class BuilderMapModel {
        public BuilderMapModel(RawNode initNode) {
            BuildingsMaxIndex = initNode.GetInt("buildings_max_index");
        }

        public int BuildingsMaxIndex { get; set; }
    }
}
