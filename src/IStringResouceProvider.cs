/*
 * A contract for string resources: look up one string by name, or get the whole name-to-string
 * map.
 */
using System.Collections.Generic;

namespace MelvoZa.Form.Core {
	public interface IStringResouceProvider {
		string GetString(string name);

		Dictionary<string, string> GetResources();
	}
}
