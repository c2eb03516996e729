/*
 * Empty payload raised when a balloon has generated its islands.
 */
using assets.framework.core.events;

namespace Assets.framework.models.balloon {
	public class BaloonGeneratedParams : IModelParams { }
}
