// Stand-in for Unity's object model: GameObjects, components and script life cycle in a flat scene.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
	public class Object
	{
		public virtual string name { get; set; }

		public static void Destroy(Object obj)
		{
			// Destroy takes effect at once here and acts only on GameObjects and textures; Unity
			// defers destruction to the end of the current frame and also removes a destroyed
			// component from its GameObject.
			if (obj is GameObject go) GameObject.all.Remove(go);
			if (obj is Texture2D tex) tex.Release();
		}
	}

	public sealed class GameObject : Object
	{
		internal static readonly List<GameObject> all = new List<GameObject>();
		internal readonly List<Component> components = new List<Component>();
		bool _active = true;

		public GameObject(string name, params Type[] types)
		{
			this.name = name;
			transform = new Transform();
			foreach (var type in types)
			{
				if (typeof(Transform).IsAssignableFrom(type)) transform = (Transform)Activator.CreateInstance(type);
				else AddComponent(type);
			}
			Attach(transform);
			all.Add(this);
		}

		public Transform transform { get; private set; }
		public GameObject gameObject => this;
		public bool activeSelf => _active;

		public static GameObject Find(string name) => all.FirstOrDefault(go => go._active && go.name == name);

		public void SetActive(bool value)
		{
			_active = value;
			if (!value) foreach (var mb in components.OfType<MonoBehaviour>()) mb.routines.Clear();
		}

		public T GetComponent<T>() where T : Component => (T)GetComponent(typeof(T));
		public Component GetComponent(Type type) => components.FirstOrDefault(type.IsInstanceOfType);
		public T[] GetComponents<T>() where T : Component => components.OfType<T>().ToArray();
		public T AddComponent<T>() where T : Component => (T)AddComponent(typeof(T));

		public Component AddComponent(Type type)
		{
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (GetComponent(required.type) == null) AddComponent(required.type);
			}
			return Attach((Component)Activator.CreateInstance(type));
		}

		Component Attach(Component component)
		{
			component.gameObject = this;
			components.Add(component);
			return component;
		}
	}

	public class Component : Object
	{
		public GameObject gameObject { get; internal set; }
		public override string name { get => gameObject.name; set => gameObject.name = value; }
		public Transform transform => gameObject.transform;
		public T GetComponent<T>() where T : Component => gameObject.GetComponent<T>();
	}

	public class Transform : Component
	{
		public Vector3 position;
		public Quaternion rotation = Quaternion.identity;
		public Vector3 localScale = new Vector3(1, 1, 1);
	}

	public class RectTransform : Transform
	{
	}

	public class Behaviour : Component
	{
		public bool enabled = true;
		public bool isActiveAndEnabled => enabled && gameObject.activeSelf;
	}

	public class Camera : Behaviour
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started;
		internal readonly List<Coroutine> routines = new List<Coroutine>();

		/// <summary>Runs the first step now, the rest from the engine loop, as Unity does.</summary>
		public Coroutine StartCoroutine(IEnumerator routine)
		{
			var coroutine = new Coroutine(routine);
			routines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(Coroutine routine)
		{
			routines.Remove(routine);
			routine.done = true;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float until;
		/// <summary>
		/// The end time is fixed from real time when the instruction is constructed, whereas Unity
		/// counts scaled game time from the moment the coroutine yields it.
		/// </summary>
		public WaitForSeconds(float seconds) { until = Time.realtimeSinceStartup + seconds; }
	}

	public sealed class Coroutine : YieldInstruction
	{
		readonly IEnumerator _routine;
		object _waitingOn;
		int _steppedFrame = -1;
		internal bool done;

		internal Coroutine(IEnumerator routine) { _routine = routine; }

		bool Ready()
		{
			if (_steppedFrame == Engine.frame) return false;
			switch (_waitingOn)
			{
				case WaitForSeconds wait: return Time.realtimeSinceStartup >= wait.until;
				case Coroutine inner: return inner.done;
				case WWW request: return request.isDone;
				default: return true;
			}
		}

		internal void Step()
		{
			if (done || !Ready()) return;
			_steppedFrame = Engine.frame;
			try
			{
				if (_routine.MoveNext()) _waitingOn = _routine.Current;
				else done = true;
			}
			catch (Exception e)
			{
				done = true;
				Debug.LogError(e);
			}
		}
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public readonly Type type;
		public RequireComponent(Type type) { this.type = type; }
	}

	public class MeshFilter : Component
	{
		public Mesh mesh = new Mesh();
	}

	public class MeshRenderer : Component
	{
		public Material material = new Material();
	}
}
