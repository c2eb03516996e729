/*
 * Sends an event to the page's ga function by evaluating JavaScript, escaping each argument so it
 * stays inside its single-quoted string.
 */
using UnityEngine;

namespace Assets.game.ga
{
	public static class Ga
	{
		public static void Event(string category, string action, string label)
		{
			Application.ExternalEval("ga('send', 'event', '" + Escape(category) + "', '" + Escape(action) + "', '" + Escape(label) + "');");
		}

		private static string Escape(string value)
		{
			if (value == null)
			{
				return string.Empty;
			}
			// Backslashes are escaped first so the ones added for quotes and line breaks are not
			// doubled again; a null value becomes an empty string.
			return value.Replace("\\", "\\\\").Replace("'", "\\'").Replace("\n", "\\n").Replace("\r", "\\r");
		}
	}
}
