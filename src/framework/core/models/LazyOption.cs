/*
 * Holds either a ready value or a Lazy that produces one. Since it is a struct, GetValue stores
 * the value only in the copy it is called on.
 */
namespace assets.framework.core.models
{
	public struct LazyOption<T> where T : class
	{
		public T value;
		public Lazy<T> lazy;

		public T GetValue()
		{
			if (value != null)
				return value;
			value = lazy.Value;
			return value;
		}
	}
}
