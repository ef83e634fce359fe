/*
 * Keeps a process-wide static registry of ad rewards, each an amount and a text, keyed by a type
 * string. Add replaces any existing entry for the key, and Get returns null for unknown keys.
 */
using System.Collections.Generic;
using Calrario.Net;

namespace Calrario.Model
{
	public class AdModel
	{
		public long Amount { get; internal set; }
		public string Text { get; internal set; }
		public AdModel(long amount, string text)
		{
			Amount = amount;
			Text = text;
		}
		private static Dictionary<string, AdModel> _adMap = new Dictionary<string, AdModel>();

		public static void Add(string type, AdModel model)
		{
			_adMap.Remove(type);
			_adMap.Add(type, model);
		}

		public static AdModel Get(string id)
		{
			if(_adMap.TryGetValue(id, out var ret))
				return ret;
			return null!;
		}
	}
}
