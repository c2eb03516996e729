/*
 * Payload of the converter's made event, holding the source amount passed to Make.
 */
using assets.framework.core.events;

namespace Assets.framework.models.converters
{
	public class ConverterParams : IModelParams
	{
		public ConverterParams ( int source )
		{
			Source = source;
		}

		public int Source { get; private set; }
	}
}
