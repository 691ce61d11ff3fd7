using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds each program's scene as its Unity scene would (one GameObject per field that the scripts read,
/// named after the field) and turns each typed line into one user action.
/// </summary>
public static class Host
{
	static readonly Dictionary<string, GameObject> _objects = new Dictionary<string, GameObject>();

	public static GameObject Get(string name) => _objects[name];

	public static void Build(string program, string prefsFile)
	{
		Engine.Start(prefsFile);
		_objects.Clear();
		switch (program)
		{
			case "server": BuildServer(); break;
			case "client": BuildClient(); break;
			case "cardboard": BuildCardboard(); break;
			default: throw new ArgumentException("Start with server, client or cardboard, not '" + program + "'.");
		}
	}

	static void BuildServer()
	{
		var server = Obj("Server", typeof(Server), typeof(NetworkView), typeof(RPCFunctions), typeof(UpdServerBroadcast));
		var broadcast = server.GetComponent<UpdServerBroadcast>();
		// Points the broadcast at this machine, on the port where the client scene's UpdClientDiscovering listens.
		broadcast._remoteAddress = "127.0.0.1";
		broadcast._remotePort = 5100;
		MeshObject("simBodyMesh");
		MeshObject("simBody");
	}

	static void BuildClient()
	{
		var client = Obj("Client", typeof(Client2), typeof(NetworkView), typeof(RPCFunctions), typeof(UpdClientDiscovering)).GetComponent<Client2>();
		client.ip = "127.0.0.1";
		Obj("panelStart", typeof(RectTransform));
		Obj("panelDiscoverServerIP", typeof(RectTransform));
		SharedObjects("DemoModels", "FacesDemo");
		Wire(client);
		Script<Prefs>("Prefs");
		Script<Switcher>("Switcher");
		Obj("Lookdown", typeof(Lookdown));
		// Shown by the scripts themselves once they start.
		foreach (var name in new[] { "panelStart", "PanelWellcome", "PanelCabecera", "PanelFlecha", "panelError", "FacesDemo", "menus" })
		{
			_objects[name].SetActive(false);
		}
	}

	static void BuildCardboard()
	{
		var client = Obj("Client", typeof(ClientCardboard), typeof(NetworkView), typeof(RPCFunctions)).GetComponent<ClientCardboard>();
		client.ip = "127.0.0.1";
		Obj("CamGUI", typeof(Camera));
		Obj("CamVR", typeof(Camera));
		Obj("CardboardContainer", typeof(Cardboard)).GetComponent<Cardboard>().head = Obj("CamaraHead").transform;
		SharedObjects("Cuerpos", "Caras");
		Wire(client);
		_objects["FacesDemo"].SetActive(false);
		// The mirror cameras render only while UpdateMirrors runs them.
		foreach (var camera in client.RenderToTextureCameras) camera.enabled = false;
	}

	/// <summary>
	/// The streamed model, the rotation manager that turns it or the demo face against the head, and the
	/// two sets of demo models (bodies, faces) that a click cycles.
	/// </summary>
	static void SharedObjects(string bodies, string faces)
	{
		MeshObject("ConnectedModel");
		var rotation = Obj("Rotman", typeof(RotationManager)).GetComponent<RotationManager>();
		rotation.simMbody = _objects["ConnectedModel"];
		rotation.nullrot = Obj("nullemp");
		Wire(rotation);
		Script<ToggleGameObjectsActive>(bodies);
		Script<ToggleGameObjectsActive>(faces);
	}

	static T Script<T>(string name) where T : MonoBehaviour
	{
		var script = Obj(name, typeof(T)).GetComponent<T>();
		Wire(script);
		return script;
	}

	static GameObject Obj(string name, params Type[] components)
	{
		if (!_objects.TryGetValue(name, out var go)) return _objects[name] = new GameObject(name, components);
		foreach (var type in components.Where(t => go.GetComponent(t) == null)) go.AddComponent(type);
		return go;
	}

	/// <summary>An object with a small generated mesh: a 3 x 3 grid of vertices, two triangles a cell.</summary>
	static void MeshObject(string name)
	{
		var vertices = new List<Vector3>();
		var uv = new List<Vector2>();
		var triangles = new List<int>();
		for (int y = 0; y < 3; y++)
		{
			for (int x = 0; x < 3; x++)
			{
				vertices.Add(new Vector3(x, y, 0));
				uv.Add(new Vector2(x / 2f, y / 2f));
				if (x < 2 && y < 2) triangles.AddRange(new[] { y * 3 + x, y * 3 + x + 3, y * 3 + x + 1, y * 3 + x + 1, y * 3 + x + 3, y * 3 + x + 4 });
			}
		}
		var mesh = Obj(name, typeof(MeshFilter), typeof(MeshRenderer)).GetComponent<MeshFilter>().mesh;
		mesh.vertices = vertices.ToArray();
		mesh.normals = vertices.Select(v => new Vector3(0, 0, -1)).ToArray();
		mesh.uv = uv.ToArray();
		mesh.triangles = triangles.ToArray();
	}

	/// <summary>
	/// Fills each empty inspector field of the script with the object named after the field (arrays get
	/// four), adding the component the field asks for, and wires the scripts it adds in turn.
	/// </summary>
	static void Wire(Component script)
	{
		foreach (var field in script.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
		{
			if (!field.IsPublic && field.GetCustomAttribute<SerializeField>() == null || field.GetValue(script) != null) continue;
			var type = field.FieldType.IsArray ? field.FieldType.GetElementType() : field.FieldType;
			if (!typeof(UnityEngine.Object).IsAssignableFrom(type)) continue;
			if (field.FieldType.IsArray)
			{
				var items = Array.CreateInstance(type, 4);
				for (int i = 0; i < items.Length; i++) items.SetValue(Resolve(script.name + "." + field.Name + "[" + i + "]", type), i);
				field.SetValue(script, items);
			}
			else field.SetValue(script, Resolve(field.Name, type));
		}
	}

	static object Resolve(string name, Type type)
	{
		if (type == typeof(GameObject)) return Obj(name);
		bool added = !_objects.ContainsKey(name) || _objects[name].GetComponent(type) == null;
		var component = Obj(name, type).GetComponent(type);
		if (added && component is MonoBehaviour) Wire(component);
		return component;
	}

	/// <summary>One user action, as design.md's host commands give it.</summary>
	public static void Run(string line)
	{
		var words = line.Trim().Split(' ', 2);
		string rest = words.Length > 1 ? words[1] : string.Empty;
		switch (words[0])
		{
			case "click": Engine.Click(rest); break;
			case "field":
				int split = rest.LastIndexOf(' ');
				Engine.Field(rest.Substring(0, Math.Max(split, 0)), rest.Substring(split + 1));
				break;
			case "type":
				var parts = rest.Split(' ', 2);
				Get(parts[0]).GetComponent<InputField>().text = parts.Length > 1 ? parts[1] : string.Empty;
				break;
			case "key": Engine.Key(Enum.Parse<KeyCode>(rest)); break;
			case "mouse": Engine.Mouse(); break;
			case "head":
				var angles = rest.Split(' ').Select(a => float.Parse(a, CultureInfo.InvariantCulture)).ToArray();
				Get("CamaraHead").transform.rotation = Quaternion.Euler(angles[0], angles[1], angles[2]);
				break;
			case "show": Show(); break;
			default: Call(words[0], rest); break;
		}
	}

	/// <summary>
	/// What a uGUI button or event calls: "Object.Method", with one optional argument, on the first script
	/// of the object that has the method (each program's own script comes first).
	/// </summary>
	static void Call(string target, string argument)
	{
		var names = target.Split('.', 2);
		var scripts = names.Length == 2 && _objects.TryGetValue(names[0], out var go) ? go.GetComponents<MonoBehaviour>() : new MonoBehaviour[0];
		var script = scripts.FirstOrDefault(s => s.GetType().GetMethod(names[1]) != null);
		if (script == null)
		{
			Debug.Log("Unknown command: " + target);
			return;
		}
		var method = script.GetType().GetMethod(names[1]);
		var parameters = method.GetParameters();
		method.Invoke(script, parameters.Length == 0 ? null : new[] { Convert.ChangeType(argument, parameters[0].ParameterType, CultureInfo.InvariantCulture) });
	}

	static void Show()
	{
		foreach (var control in Engine.Controls) Console.WriteLine(control);
		foreach (var go in Engine.Objects)
		{
			var line = go.name + ": " + (go.activeSelf ? "active" : "inactive");
			var text = go.GetComponent<Text>();
			if (text != null) line += ", text \"" + text.text.Replace("\n", "\\n") + "\"";
			var camera = go.GetComponent<Camera>();
			if (camera != null) line += ", camera " + (camera.enabled ? "on" : "off");
			var filter = go.GetComponent<MeshFilter>();
			if (filter != null) line += ", mesh " + filter.mesh.vertexCount + " vertices";
			var renderer = go.GetComponent<MeshRenderer>();
			var texture = renderer?.material.mainTexture;
			if (texture != null) line += ", texture " + texture.width + "x" + texture.height + ", ColorMult " + renderer.material.GetFloat("ColorMult");
			if (renderer != null && renderer.material.color.a < 1f) line += ", alpha " + renderer.material.color.a;
			Console.WriteLine(line);
		}
	}
}
