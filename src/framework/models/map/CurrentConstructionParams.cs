/*
 * An empty parameter object sent with every construction slot event.
 */
using assets.framework.core.events;

namespace Assets.framework.models.map {
    public class CurrentConstructionParams : IModelParams {
        public CurrentConstructionParams() {
        }
    }
}
