/*
 * Describes one factory variant: the concrete type to build, the base type whose factory it joins,
 * and the key that selects it.
 */
using System;

namespace assets.framework.core.factories
{
	public class FactoryVariant
	{
		public FactoryVariant(Type type, Type primaryType, string key)
		{
			Type = type;
			PrimaryType = primaryType;
			Key = key;
		}

		public Type Type { get; private set; }

		public Type PrimaryType { get; private set; }

		public string Key { get; private set; }
	}
}
