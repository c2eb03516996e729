/*
 * Base for objects that return themselves to their pool on Release; after UnPool, Release does
 * nothing.
 */
namespace assets.framework.core.utils
{
	public abstract class Pooled
	{
		private IObjectPool _pool;

		protected Pooled(IObjectPool pool)
		{
			_pool = pool;
		}

		public void Release()
		{
			if(_pool != null)
				_pool.Release(this);
		}

		public void UnPool()
		{
			_pool = null;
		}
	}
}
