/*
 * Maps string keys to concrete types and creates instances with Activator.CreateInstance, passing
 * one to eight constructor arguments. The constructor is chosen from the runtime argument values,
 * not from the generic type parameters. An unknown key throws KeyNotFoundException, and adding the
 * same key twice throws ArgumentException.
 */
using System;
using System.Collections.Generic;

namespace assets.framework.core.factories
{
	public class Factory
	{
		private readonly Dictionary<string, Type> _variantsString = new Dictionary<string, Type>();

		public object Build<T1>(string key, T1 param)
		{
			return Activator.CreateInstance(_variantsString[key], param);
		}

		public object Build<T1, T2>(string key, T1 param, T2 param2)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2);
		}

		public object Build<T1, T2, T3>(string key, T1 param, T2 param2, T3 param3)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2, param3);
		}

		public object Build<T1, T2, T3, T4>(string key, T1 param, T2 param2, T3 param3, T4 param4)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2, param3, param4);
		}

		public object Build<T1, T2, T3, T4, T5>(string key, T1 param, T2 param2, T3 param3, T4 param4, T5 param5)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2, param3, param4, param5);
		}

		public object Build<T1, T2, T3, T4, T5, T6>(string key, T1 param, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2, param3, param4, param5, param6);
		}

		public object Build<T1, T2, T3, T4, T5, T6, T7>(string key, T1 param, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2, param3, param4, param5, param6, param7);
		}

		public object Build<T1, T2, T3, T4, T5, T6, T7, T8>(
			string key, T1 param, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8
			)
		{
			return Activator.CreateInstance(_variantsString[key], param, param2, param3, param4, param5, param6, param7, param8);
		}

		public void AddVariant(string key, Type type)
		{
			_variantsString.Add(key, type);
		}
	}
}
