using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;

namespace assets.framework.core.repositories
{
	/// <summary>
	/// Read access to parsed JSON: objects are Dictionary&lt;string, object&gt;, arrays List&lt;object&gt;,
	/// numbers long or double. A missing or null entry gives emptyNode, or the getter's default.
	/// </summary>
	public class RawNode : IEnumerable<KeyValuePair<string, RawNode>>
	{
		/// <summary>
		/// The one node that holds nothing; GetNode returns this very instance for a missing key.
		/// </summary>
		public static readonly RawNode emptyNode = new RawNode((object)null);

		private readonly object _value;

		/// <summary>
		/// No argument: an empty dictionary. One: the value itself. Two: a key and its value, the form
		/// that Concatenate adds to a dictionary.
		/// </summary>
		public RawNode(params object[] args)
		{
			if (args == null)
			{
				return;
			}
			if (args.Length == 0)
			{
				_value = new Dictionary<string, object>();
			}
			else if (args.Length == 1)
			{
				_value = args[0];
			}
			else
			{
				Key = Convert.ToString(args[0], CultureInfo.InvariantCulture);
				_value = args[1];
			}
		}

		/// <summary>
		/// The key that this node had in its parent, or null.
		/// </summary>
		public string Key { get; private set; }

		public object Value
		{
			get { return _value; }
		}

		/// <summary>
		/// The object's entries; a node that is no object gives a new empty dictionary.
		/// </summary>
		public Dictionary<string, object> Dictionary
		{
			get { return _value as Dictionary<string, object> ?? new Dictionary<string, object>(); }
		}

		/// <summary>
		/// The array's items; a node that is no array gives a new empty list.
		/// </summary>
		public List<object> Array
		{
			get
			{
				var list = _value as List<object>;
				if (list != null)
					return list;
				list = new List<object>();
				var items = _value as IList;
				if (items != null)
				{
					foreach (object item in items)
						list.Add(item);
				}
				return list;
			}
		}

		public bool IsInit()
		{
			return _value != null;
		}

		public bool CheckKey(string key)
		{
			object value;
			return TryGetChild(_value, key, out value);
		}

		#region Nodes

		/// <summary>
		/// Walks the path one key at a time, e.g. "elements/lined"; array items are reached by their
		/// index. The node found shares its value with this one, so changes to it show here.
		/// </summary>
		public RawNode GetNode(string path, char separator = '/')
		{
			object value = _value;
			string key = path;
			foreach (string part in path.Split(separator))
			{
				if (!TryGetChild(value, part, out value) || value == null)
				{
					return emptyNode;
				}
				key = part;
			}
			return new RawNode(key, value);
		}

		public RawNode GetNode(int index)
		{
			return GetNode(Convert.ToString(index, CultureInfo.InvariantCulture), '/');
		}

		/// <summary>
		/// A node with a Key sets that key to its value; otherwise the node's entries are copied in.
		/// Either way an existing key is overwritten.
		/// </summary>
		public void Concatenate(RawNode node)
		{
			var dictionary = Dictionary;
			if (node.Key != null)
			{
				dictionary[node.Key] = node.Value;
				return;
			}
			foreach (var pair in node.Dictionary)
			{
				dictionary[pair.Key] = pair.Value;
			}
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		/// <summary>
		/// The entries of an object, or the items of an array keyed by their index.
		/// </summary>
		public IEnumerator<KeyValuePair<string, RawNode>> GetEnumerator()
		{
			var dictionary = _value as Dictionary<string, object>;
			if (dictionary != null)
			{
				foreach (var pair in dictionary)
				{
					yield return new KeyValuePair<string, RawNode>(pair.Key, new RawNode(pair.Key, pair.Value));
				}
				yield break;
			}
			var array = Array;
			for (int i = 0; i < array.Count; i++)
			{
				string key = Convert.ToString(i, CultureInfo.InvariantCulture);
				yield return new KeyValuePair<string, RawNode>(key, new RawNode(key, array[i]));
			}
		}

		#endregion

		#region Values

		private static readonly Func<object, string> ToText = value => Convert.ToString(value, CultureInfo.InvariantCulture);
		private static readonly Func<object, int> ToInt = value => Convert.ToInt32(value, CultureInfo.InvariantCulture);
		private static readonly Func<object, long> ToLong = value => Convert.ToInt64(value, CultureInfo.InvariantCulture);
		private static readonly Func<object, float> ToFloat = value => Convert.ToSingle(value, CultureInfo.InvariantCulture);
		private static readonly Func<object, double> ToDouble = value => Convert.ToDouble(value, CultureInfo.InvariantCulture);

		public string GetString(string key, string defaultValue = "")
		{
			return Get(key, defaultValue, ToText);
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			return Get(key, defaultValue, ToInt);
		}

		public long GetLong(string key, long defaultValue = 0)
		{
			return Get(key, defaultValue, ToLong);
		}

		public float GetFloat(string key, float defaultValue = 0f)
		{
			return Get(key, defaultValue, ToFloat);
		}

		public double GetDouble(string key, double defaultValue = 0.0)
		{
			return Get(key, defaultValue, ToDouble);
		}

		/// <summary>
		/// Besides true and false, the strings "true" and "1" and any non-zero number count as true.
		/// </summary>
		public bool GetBool(string key, bool defaultValue = false)
		{
			return Get(key, defaultValue, value =>
			{
				var text = value as string;
				if (text != null)
					return text == "1" || string.Equals(text, "true", StringComparison.OrdinalIgnoreCase);
				return Convert.ToBoolean(value, CultureInfo.InvariantCulture);
			});
		}

		private T Get<T>(string key, T defaultValue, Func<object, T> convert)
		{
			object value;
			if (!TryGetChild(_value, key, out value) || value == null)
				return defaultValue;
			return convert(value);
		}

		#endregion

		#region Arrays

		/// <summary>
		/// The items of this node itself when it is an array.
		/// </summary>
		public string[] GetStringArray()
		{
			return ToArray(Array, ToText);
		}

		/// <summary>
		/// A missing key gives an empty array.
		/// </summary>
		public string[] GetStringArray(string key)
		{
			return GetNode(key, '/').GetStringArray();
		}

		public int[] GetIntArray(string key)
		{
			return ToArray(GetNode(key, '/').Array, ToInt);
		}

		public long[] GetLongArray(string key)
		{
			return ToArray(GetNode(key, '/').Array, ToLong);
		}

		public float[] GetFloatArray(string key)
		{
			return ToArray(GetNode(key, '/').Array, ToFloat);
		}

		private static T[] ToArray<T>(List<object> items, Func<object, T> convert)
		{
			var result = new T[items.Count];
			for (int i = 0; i < result.Length; i++)
			{
				result[i] = convert(items[i]);
			}
			return result;
		}

		#endregion

		private static bool TryGetChild(object container, string key, out object value)
		{
			var dictionary = container as Dictionary<string, object>;
			if (dictionary != null)
			{
				return dictionary.TryGetValue(key, out value);
			}
			var list = container as IList;
			int index;
			if (list != null && !(container is string)
				&& int.TryParse(key, NumberStyles.None, CultureInfo.InvariantCulture, out index) && index < list.Count)
			{
				value = list[index];
				return true;
			}
			value = null;
			return false;
		}
	}
}
