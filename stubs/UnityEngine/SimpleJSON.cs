// Stand-in for the SimpleJSON library (not served by any registry): parsing hands on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
	public static class JSON
	{
		public static JSONNode Parse(string text) => new JSONNode(JsonDocument.Parse(text).RootElement.Clone());
	}

	public sealed class JSONNode
	{
		readonly JsonElement _element;

		internal JSONNode(JsonElement element) { _element = element; }

		/// <summary>The member of that name, or null where the node has none.</summary>
		public JSONNode this[string key] =>
			_element.ValueKind == JsonValueKind.Object && _element.TryGetProperty(key, out var value) ? new JSONNode(value) : null;

		public string Value => _element.ValueKind == JsonValueKind.String ? _element.GetString() : _element.GetRawText();

		public int AsInt => int.TryParse(Value, out var number) ? number : 0;
	}
}
