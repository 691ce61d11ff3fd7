// Stand-in for Unity's IMGUI and Input: nothing is drawn; each frame's controls are recorded, and clicks,
// field text, keys and mouse presses come from the host through Engine.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class GUI
	{
		public static bool enabled = true;
	}

	public sealed class GUILayoutOption
	{
	}

	public static class GUILayout
	{
		internal static string lastLabel = string.Empty;

		public static GUILayoutOption ExpandWidth(bool expand) => new GUILayoutOption();
		public static GUILayoutOption Height(float height) => new GUILayoutOption();

		// Layout groups only place controls on screen; nothing is drawn here, so they record nothing.
		public static void BeginArea(Rect screenRect, string text, string style) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] options) { }
		public static void BeginHorizontal(string text, string style) { }
		public static void EndHorizontal() { }
		public static void FlexibleSpace() { }

		public static void Label(string text, params GUILayoutOption[] options)
		{
			Engine.Controls.Add("label: " + text);
			lastLabel = text;
		}

		/// <summary>True once for a click the host queued on this label, never while GUI.enabled is false.</summary>
		public static bool Button(string text, params GUILayoutOption[] options)
		{
			Engine.Controls.Add("button: " + text + (GUI.enabled ? "" : " (disabled)"));
			return GUI.enabled && Engine.clicks.Remove(text.Trim());
		}

		/// <summary>The text the host queued for the field after the last label, else the text it got.</summary>
		public static string TextField(string text, params GUILayoutOption[] options)
		{
			if (GUI.enabled && Engine.fields.Remove(lastLabel.Trim(), out var typed)) text = typed;
			Engine.Controls.Add("field: " + text);
			return text;
		}
	}

	public enum KeyCode
	{
		Escape,
	}

	public static class Input
	{
		internal static readonly HashSet<KeyCode> keys = new HashSet<KeyCode>();
		internal static bool mouse;

		public static bool GetKeyDown(KeyCode key) => keys.Contains(key);
		public static bool GetMouseButtonDown(int button) => button == 0 && mouse;
	}
}
