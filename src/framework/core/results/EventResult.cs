/*
 * Holds one mutable result value, seeded by the constructor and replaceable through SetResult.
 */
namespace assets.framework.core.results
{
	public class EventResult<T>
	{
		public EventResult(T initResult)
		{
			Result = initResult;
		}

		public T Result { get; private set; }

		public void SetResult(T resut)
		{
			Result = resut;
		}
	}
}
