using System;
using System.Collections.Generic;
using Assets.game.logger;
using assets.framework.core.repositories;
using assets.framework.models.users;

namespace assets.framework.core.factories
{
	/// <summary>
	/// A lazily created singleton that holds one Factory per base type. Each Build overload uses
	/// the registered factory to create the variant for a key when one exists, and otherwise
	/// creates the requested type directly with the same arguments. CreateFactories must register
	/// every base type before it adds the variants, because GetFactory throws for a type that has
	/// no factory.
	/// </summary>
	public class FactoryManager
	{
		private static FactoryManager _instance;
		private readonly Dictionary<Type, Factory> _factories = new Dictionary<Type, Factory>();

		private FactoryManager()
		{
		}

		public static FactoryManager Instance
		{
			get { return _instance ?? (_instance = new FactoryManager()); }
		}

		public static void ResetInstance()
		{
			// The next Instance access creates a new, empty manager.
			_instance = null;
		}

		public void AddFactory(Type factoryType, Factory factory)
		{
			// Dictionary.Add throws if a factory for the same type is already registered.
			_factories.Add(factoryType, factory);
		}

		public Factory GetFactory(Type factoryType)
		{
			// Throws KeyNotFoundException if the type has no factory.
			return _factories[factoryType];
		}


		public object Build<T1>(Type type, string key, T1 param1)
		{
			Factory factory;
			// A registered type with a null or empty key falls through to direct construction; for
			// example key "" creates the requested type itself.
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1);
			}
			return Activator.CreateInstance(type, param1);
		}

		public object Build<T1, T2>(Type type, string key, T1 param1, T2 param2)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2);
			}
			return Activator.CreateInstance(type, param1, param2);
		}

		public object Build<T1, T2, T3>(Type type, string key, T1 param1, T2 param2, T3 param3)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2, param3);
			}
			return Activator.CreateInstance(type, param1, param2, param3);
		}

		public object Build<T1, T2, T3, T4>(Type type, string key, T1 param1, T2 param2, T3 param3, T4 param4)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2, param3, param4);
			}
			return Activator.CreateInstance(type, param1, param2, param3, param4);
		}

		public object Build<T1, T2, T3, T4, T5>(Type type, string key, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2, param3, param4, param5);
			}
			return Activator.CreateInstance(type, param1, param2, param3, param4, param5);
		}

		public object Build<T1, T2, T3, T4, T5, T6>(Type type, string key, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2, param3, param4, param5, param6);
			}
			return Activator.CreateInstance(type, param1, param2, param3, param4, param5, param6);
		}

		public object Build<T1, T2, T3, T4, T5, T6, T7>(Type type, string key, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2, param3, param4, param5, param6, param7);
			}
			return Activator.CreateInstance(type, param1, param2, param3, param4, param5, param6, param7);
		}

		public object Build<T1, T2, T3, T4, T5, T6, T7, T8>(Type type, string key, T1 param1, T2 param2, T3 param3, T4 param4, T5 param5, T6 param6, T7 param7, T8 param8)
		{
			Factory factory;
			if (_factories.TryGetValue(type, out factory) && !string.IsNullOrEmpty(key))
			{
				return factory.Build(key, param1, param2, param3, param4, param5, param6, param7, param8);
			}
			return Activator.CreateInstance(type, param1, param2, param3, param4, param5, param6, param7, param8);
		}

		public TRet Build<TRet>(string key, RawNode rawNode)
		{
			Type type = typeof(TRet);
			Factory factory;
			// This overload does not check for an empty key, so a registered type with an empty or
			// unknown key throws inside the Factory lookup.
			if (_factories.TryGetValue(type, out factory))
			{
				return (TRet)factory.Build(key, rawNode);
			}
			return (TRet)Activator.CreateInstance(type, rawNode);
		}

		public TRet Build<TRet>(RawNode rawNode, IUser user)
		{
			Type type = typeof(TRet);
			// Only an initialized node with a "type" entry can select a variant; otherwise, or
			// when no factory is registered, TRet is created from (rawNode, user).
			if (rawNode.IsInit() && rawNode.CheckKey("type"))
			{
				Factory factory;
				string key = rawNode.GetString("type");
				if (_factories.TryGetValue(type, out factory))
				{
					return (TRet)factory.Build(key, rawNode, user);
				}
			}
			return (TRet)Activator.CreateInstance(type, rawNode, user);
		}

		public TRet Build<TRet>(RawNode rawNode)
		{
			Type type = typeof(TRet);
			// The node's "type" value goes to the key-based overload above, which uses the factory
			// if one is registered.
			if (rawNode.CheckKey("type"))
				return Build<TRet>(rawNode.GetString("type"), rawNode);
			return (TRet)Activator.CreateInstance(type, rawNode);
		}

		public void CreateFactories(List<Type> factories, List<FactoryVariant> factoriesVariants)
		{
			foreach (Type factory in factories)
			{
				GameLogger.Log(factory.Name);
				AddFactory(factory, new Factory());
			}

			// Variants are added only after every factory exists, so GetFactory finds each
			// PrimaryType.
			foreach (FactoryVariant variant in factoriesVariants)
			{
				Factory factory = GetFactory(variant.PrimaryType);
				factory.AddVariant(variant.Key, variant.Type);
			}
		}
	}
}
