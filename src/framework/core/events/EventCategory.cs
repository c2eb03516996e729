/*
 * Identifies an event category by instance, with a distinct hash code taken from a static counter.
 */
namespace assets.framework.core.events
{
	public class EventCategory
	{
		private static int _id;
		private readonly int _hashCode;

		public EventCategory(string description = "")
		{
			Description = description;
			_hashCode = _id++;
		}

		public string Description { get; private set; }

		public override int GetHashCode()
		{
			return _hashCode;
		}
	}
}
