// Stand-in for the Unity engine (namespace UnityEngine): not the engine, only the parts that src/
// calls, plus the host entries (marked so) with which the example and the tests play Unity's part.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine {

	public class Object {
		public string name;
		internal bool destroyed;

		public static implicit operator bool(Object exists)
		{
			return exists != null && !exists.destroyed;
		}

		/// <summary>
		/// Only a GameObject is accepted here, and a component throws InvalidCastException on the
		/// cast; Unity also clones from a component, copying its whole GameObject and returning the
		/// clone's component.
		/// </summary>
		public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
		{
			var source = (GameObject)original;
			var copies = new Dictionary<object, object>();
			var copy = source.Copy(null, copies);
			// Fields that point at a part of the original point at the copy's part; the rest stays.
			foreach (var pair in copies)
			{
				foreach (var field in pair.Key.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
				{
					object value = field.GetValue(pair.Key);
					field.SetValue(pair.Value, value != null && copies.ContainsKey(value) ? copies[value] : value);
				}
			}
			copy.name = source.name + "(Clone)";
			copy.transform.position = position;
			copy.transform.rotation = rotation;
			copy.SetActive(source.activeSelf);
			return copy;
		}

		/// <summary>
		/// Removal is immediate here and only a GameObject is accepted; Unity delays destruction
		/// until after the current Update loop and can destroy a single component.
		/// </summary>
		public static void Destroy(Object obj)
		{
			((GameObject)obj).Remove();
		}
	}

	public class GameObject : Object {
		internal static List<GameObject> all = new List<GameObject>();
		internal List<Component> components = new List<Component>();
		public string tag;

		// Host entry.
		public GameObject(string name)
		{
			this.name = name;
			activeSelf = true;
			transform = AddComponent<Transform>();
			all.Add(this);
		}

		public Transform transform { get; private set; }

		public bool activeSelf { get; private set; }

		public bool activeInHierarchy
		{
			get { return !destroyed && activeSelf && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); }
		}

		public static GameObject Find(string name)
		{
			return all.FirstOrDefault(found => found.activeInHierarchy && found.name == name);
		}

		public static GameObject FindGameObjectWithTag(string tag)
		{
			return all.FirstOrDefault(found => found.activeInHierarchy && found.tag == tag);
		}

		public T GetComponent<T>()
		{
			return components.OfType<T>().FirstOrDefault();
		}

		// Host entry.
		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		Component AddComponent(Type type)
		{
			var component = (Component)Activator.CreateInstance(type);
			component.gameObject = this;
			components.Add(component);
			return component;
		}

		public void SetActive(bool value)
		{
			bool wasActive = activeInHierarchy;
			activeSelf = value;
			if (activeInHierarchy != wasActive)
			{
				Broadcast(wasActive ? "OnDisable" : "OnEnable");
			}
		}

		// Host entry.
		public void SendMessage(string methodName)
		{
			// A message that no behaviour handles is ignored silently here; Unity's SendMessage,
			// with its default options, logs an error when it finds no receiver.
			foreach (var behaviour in components.OfType<MonoBehaviour>().ToList())
			{
				behaviour.Send(methodName);
			}
		}

		void Broadcast(string methodName)
		{
			SendMessage(methodName);
			foreach (var child in transform.children.ToList())
			{
				if (child.gameObject.activeSelf)
				{
					child.gameObject.Broadcast(methodName);
				}
			}
		}

		internal void Collect<T>(List<T> found, bool includeInactive)
		{
			if (includeInactive || activeInHierarchy)
			{
				found.AddRange(components.OfType<T>());
				foreach (var child in transform.children)
				{
					child.gameObject.Collect(found, includeInactive);
				}
			}
		}

		// The copy's root stays inactive until Instantiate has set its fields.
		internal GameObject Copy(Transform parent, Dictionary<object, object> copies)
		{
			var copy = new GameObject(name);
			copy.activeSelf = parent != null && activeSelf;
			copy.transform.parent = parent;
			copies[this] = copy;
			copies[transform] = copy.transform;
			foreach (var component in components.Where(component => !(component is Transform)))
			{
				copies[component] = copy.AddComponent(component.GetType());
			}
			foreach (var child in transform.children)
			{
				child.gameObject.Copy(copy.transform, copies);
			}
			return copy;
		}

		internal void Remove()
		{
			if (activeInHierarchy)
			{
				Broadcast("OnDisable");
			}
			transform.parent = null;
			Forget();
		}

		void Forget()
		{
			SendMessage("OnDestroy");
			destroyed = true;
			components.ForEach(component => component.destroyed = true);
			all.Remove(this);
			foreach (var child in transform.children)
			{
				child.gameObject.Forget();
			}
		}
	}

	public class Component : Object {
		public GameObject gameObject;

		public Transform transform
		{
			get { return gameObject.transform; }
		}

		public T GetComponent<T>()
		{
			return gameObject.GetComponent<T>();
		}

		public T[] GetComponentsInChildren<T>(bool includeInactive = false)
		{
			var found = new List<T>();
			gameObject.Collect(found, includeInactive);
			return found.ToArray();
		}
	}

	public class Transform : Component {
		public Vector3 localPosition;
		public Quaternion rotation;
		internal List<Transform> children = new List<Transform>();
		Transform parentTransform;

		public Vector3 position
		{
			get { return parentTransform == null ? localPosition : parentTransform.position + localPosition; }
			set { localPosition = parentTransform == null ? value : value - parentTransform.position; }
		}

		// Keeps the world position, as Unity does.
		public Transform parent
		{
			get { return parentTransform; }
			set
			{
				Vector3 world = position;
				if (parentTransform != null)
				{
					parentTransform.children.Remove(this);
				}
				parentTransform = value;
				if (value != null)
				{
					value.children.Add(this);
				}
				position = world;
			}
		}

		// The stand-in keeps no orientation.
		public void Rotate(Vector3 axis, float angle, Space relativeTo)
		{
		}
	}

	public class MonoBehaviour : Component {
		internal static List<Coroutine> coroutines = new List<Coroutine>();
		internal bool started;

		public Coroutine StartCoroutine(string methodName)
		{
			var coroutine = new Coroutine { owner = this, routine = (IEnumerator)Send(methodName) };
			coroutines.Add(coroutine);
			coroutine.Resume();
			return coroutine;
		}

		// Messages are found by name, private ones included.
		internal object Send(string methodName)
		{
			var method = GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
			return method == null ? null : method.Invoke(this, null);
		}
	}

	public class Coroutine {
		internal MonoBehaviour owner;
		internal IEnumerator routine;
		internal float wait;

		internal void Resume()
		{
			if (routine.MoveNext())
			{
				var delay = routine.Current as WaitForSeconds;
				wait = delay == null ? 0 : delay.seconds;
			}
			else
			{
				MonoBehaviour.coroutines.Remove(this);
			}
		}
	}

	public class WaitForSeconds {
		internal float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public class Rigidbody : Component {
		public Vector3 velocity;
		public Vector3 angularVelocity;
		public RigidbodyConstraints constraints;
		public bool isKinematic;
		public bool useGravity = true;
		// Host entry.
		public float drag;
		Vector3 velocityChange;

		public void AddForce(Vector3 force, ForceMode mode)
		{
			velocityChange = velocityChange + (mode == ForceMode.Impulse ? force : force * Time.deltaTime);
		}

		// The stand-in has no spin, so the position is not used.
		public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode)
		{
			AddForce(force, mode);
		}

		internal void Simulate()
		{
			velocity = velocity + velocityChange;
			velocityChange = Vector3.zero;
			if (useGravity)
			{
				velocity.y -= 9.81f * Time.deltaTime;
			}
			velocity = velocity * (1 - drag * Time.deltaTime);
			transform.position = transform.position + velocity * Time.deltaTime;
		}
	}

	public class Animation : Component {
		// Host entry: the clip last cross-faded to.
		public string crossFadedClip;
		Dictionary<string, AnimationState> states = new Dictionary<string, AnimationState>();

		public void CrossFade(string animation, float fadeLength, PlayMode mode = PlayMode.StopAll)
		{
			crossFadedClip = animation;
		}

		public AnimationState this[string name]
		{
			get
			{
				if (!states.ContainsKey(name))
				{
					states[name] = new AnimationState();
				}
				return states[name];
			}
		}
	}

	public class AnimationState {
		public float speed = 1f;
	}

	public class ParticleSystem : Component {
		public bool enableEmission = true;
	}

	public class ParticleEmitter : Component {
		public bool emit = true;
	}

	public class AudioSource : Component {
		// Host entry: whether it played.
		public bool isPlaying;

		/// <summary>
		/// Once set, isPlaying stays true here; in Unity it turns false when the clip ends or the
		/// source is stopped.
		/// </summary>
		public void Play()
		{
			isPlaying = true;
		}
	}

	public class Texture2D : Object {
	}

	public struct RaycastHit {
	}

	public struct Quaternion {
		public static Quaternion identity
		{
			get { return new Quaternion(); }
		}
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0, 0, 0); }
		}

		public static Vector3 up
		{
			get { return new Vector3(0, 1, 0); }
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public override string ToString()
		{
			return string.Format("({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public static class Mathf {
		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Math.Clamp(t, 0f, 1f);
		}

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}
	}

	public static class Random {
		static System.Random generator = new System.Random();

		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}

		public static int Range(int min, int max)
		{
			return generator.Next(min, max);
		}
	}

	public static class Time {
		public static float deltaTime
		{
			// Fixed at 0.02 here; in Unity it is the last frame's duration, and inside FixedUpdate
			// it returns Time.fixedDeltaTime, 0.02 by default.
			get { return 0.02f; }
		}

		// Host entry: one fixed step: Start where due, FixedUpdate, coroutines that are due, physics.
		public static void FixedStep()
		{
			var behaviours = GameObject.all.SelectMany(found => found.components.OfType<MonoBehaviour>()).ToList();
			foreach (var behaviour in behaviours.Where(behaviour => !behaviour.started && behaviour.gameObject.activeInHierarchy))
			{
				behaviour.started = true;
				behaviour.Send("Start");
			}
			foreach (var behaviour in behaviours.Where(behaviour => behaviour.started && behaviour.gameObject.activeInHierarchy))
			{
				behaviour.Send("FixedUpdate");
			}
			// Coroutines resume within the fixed step here; Unity resumes those waiting on null or
			// WaitForSeconds after Update each frame.
			foreach (var coroutine in MonoBehaviour.coroutines.ToList())
			{
				coroutine.wait -= deltaTime;
				if (!coroutine.owner.gameObject.activeInHierarchy)
				{
					MonoBehaviour.coroutines.Remove(coroutine);
				}
				else if (coroutine.wait < 0.001f)
				{
					coroutine.Resume();
				}
			}
			foreach (var body in GameObject.all.Where(found => found.activeInHierarchy).SelectMany(found => found.components.OfType<Rigidbody>()))
			{
				if (!body.isKinematic)
				{
					body.Simulate();
				}
			}
		}
	}

	public static class Application {
		// A desktop value unless a test sets another.
		public static RuntimePlatform platform = RuntimePlatform.WindowsPlayer;
		// Host entry: the level last loaded.
		public static string loadedLevelName;

		// There are no scene files: the old scene ends and the new level starts empty.
		public static void LoadLevel(string name)
		{
			// Every root goes, unlike Unity, which keeps objects marked with DontDestroyOnLoad
			// across a level load.
			foreach (var root in GameObject.all.Where(found => found.transform.parent == null).ToList())
			{
				root.Remove();
			}
			loadedLevelName = name;
		}
	}

	public enum Space { Self }

	public enum ForceMode { Acceleration, Impulse }

	public enum RigidbodyConstraints { None, FreezeRotation }

	public enum PlayMode { StopAll }

	public enum RuntimePlatform { WindowsPlayer, IPhonePlayer, Android }
}
