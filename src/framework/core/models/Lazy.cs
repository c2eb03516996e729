/*
 * Creates a value on first access and caches it once it is non-null.
 */
using System;

namespace assets.framework.core.models
{
	public class Lazy<T> where T : class
	{
		private T _value;
		private Func<T> _initFunc;

		public Action<T> OnCreateValue;

		public Lazy(Func<T> initFunc)
		{
			_initFunc = initFunc;
		}

		public T Value
		{
			get { return InnerValue(); }
		}

		public bool IsValueCreated
		{
			get { return _value != null; }
		}

		public void Create()
		{
			InnerValue();
		}

		private T InnerValue()
		{
			if (_value != null)
				return _value;
			_value = _initFunc.Invoke();
			// A null result is not cached and the init function is kept, so the next access runs
			// it again.
			if (_value == null)
				return _value;
			// The init function is released and OnCreateValue runs only once, after the first
			// non-null value.
			_initFunc = null;
			if (OnCreateValue != null)
			{
				OnCreateValue.Invoke(_value);
			}
			return _value;
		}
	}
}
