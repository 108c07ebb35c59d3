// Stand-in for the Unity engine (UnityEngine): Unity is the host that loads this code and is not rebuilt here.
// Only the members the project calls, doing their work plainly, in a blank scene: GameObject.Find and Transform.Find
// make a blank object where none exists, GetComponent adds a blank component where none exists, Instantiate of a
// missing prefab gives a blank object. Engine (not Unity API) is the player loop the host drives: RunFrame calls
// Start/Update, runs coroutines and ends the frame (destroys, level loads); game time moves by FrameTime a frame.
// Debug writes to standard output, Application.persistentDataPath is a setting (BRASS_DATA_DIR), PlayerPrefs are
// kept in a file there, Resources reads src/Assets/Resources as copied to the output and gives blank sprites and clips.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	#region Player loop

	// The host's side of Unity: the frame loop, the scene-load hook and the quit request.
	public static class Engine
	{
		public const float FrameTime = 1f / 60f;

		// Called by Application.LoadLevel (at the end of the frame, once the old scene is cleared) to build the scene's root scripts.
		public static Action<string> SceneLoader;

		// Set by Application.Quit.
		public static bool QuitRequested;

		internal static readonly List<Transform> roots = new List<Transform>();
		internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
		internal static float time;
		internal static int frameCount;
		private static readonly List<Object> pendingDestroy = new List<Object>();
		private static string pendingLevel;

		/// <summary>
		/// Unity's own loop also calls FixedUpdate, LateUpdate and OnGUI, and it renders before
		/// end-of-frame yields resume. This loop calls only Start and Update, then resumes waiting
		/// coroutines, then end-of-frame ones, and then runs queued destroys and the queued level
		/// load.
		/// </summary>
		public static void RunFrame()
		{
			frameCount++;
			time += Time.deltaTime;
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				if (!behaviour.started && behaviour.awoken && behaviour.IsLive())
				{
					behaviour.started = true;
					Call(behaviour, "Start");
				}
			}
			foreach (MonoBehaviour behaviour in behaviours.ToArray())
			{
				MethodInfo update;
				if (!updates.TryGetValue(behaviour.GetType(), out update))
				{
					updates[behaviour.GetType()] = update = FindMethod(behaviour.GetType(), "Update", 0);
				}
				if (update != null && behaviour.started && behaviour.IsLive())
				{
					Invoke(behaviour, update);
				}
			}
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (!coroutine.waitsForEndOfFrame && coroutine.ReadyToResume())
				{
					coroutine.Step();
				}
			}
			foreach (Coroutine coroutine in coroutines.ToArray())
			{
				if (coroutine.waitsForEndOfFrame && !coroutine.done)
				{
					coroutine.waitsForEndOfFrame = false;
					coroutine.Step();
				}
			}
			coroutines.RemoveAll(c => c.done);
			while (pendingDestroy.Count > 0)
			{
				Object target = pendingDestroy[0];
				pendingDestroy.RemoveAt(0);
				DestroyNow(target);
			}
			if (pendingLevel != null)
			{
				string level = pendingLevel;
				pendingLevel = null;
				LoadLevelNow(level);
			}
		}

		// Runs frames for that much real time: frames go on while the game is paused (Time.timeScale 0).
		public static void RunFor(float seconds)
		{
			for (float elapsed = 0f; elapsed < seconds && !QuitRequested; elapsed += FrameTime)
			{
				RunFrame();
			}
		}

		internal static void LoadLevel(string name)
		{
			pendingLevel = name;
		}

		private static void LoadLevelNow(string name)
		{
			foreach (Transform root in roots.ToArray())
			{
				if (!root.gameObject.dontDestroyOnLoad)
				{
					DestroyNow(root.gameObject);
				}
			}
			if (SceneLoader == null)
			{
				Debug.LogError("No scene loader to load level " + name);
				return;
			}
			SceneLoader(name);
		}

		internal static void DestroyLater(Object target)
		{
			if (target != null && !pendingDestroy.Contains(target))
			{
				pendingDestroy.Add(target);
			}
		}

		internal static void DestroyNow(Object target)
		{
			if (target == null)
			{
				return;
			}
			GameObject gameObject = target as GameObject;
			if (gameObject != null)
			{
				if (gameObject.activeInHierarchy)
				{
					Deactivate(gameObject);
				}
				gameObject.transform.Detach();
				DestroyHierarchy(gameObject);
				return;
			}
			MonoBehaviour behaviour = target as MonoBehaviour;
			if (behaviour != null)
			{
				if (behaviour.enabledCalled)
				{
					behaviour.enabledCalled = false;
					Call(behaviour, "OnDisable");
				}
				if (behaviour.awoken)
				{
					Call(behaviour, "OnDestroy");
				}
				behaviours.Remove(behaviour);
				behaviour.StopAllRoutines();
			}
			Component component = target as Component;
			if (component != null && !(component is Transform))
			{
				component.gameObject.components.Remove(component);
			}
			target.destroyed = true;
		}

		private static void DestroyHierarchy(GameObject gameObject)
		{
			foreach (Transform child in gameObject.transform.children.ToArray())
			{
				DestroyHierarchy(child.gameObject);
			}
			foreach (Component component in gameObject.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null)
				{
					if (behaviour.awoken)
					{
						Call(behaviour, "OnDestroy");
					}
					behaviours.Remove(behaviour);
					behaviour.StopAllRoutines();
				}
				component.destroyed = true;
			}
			gameObject.destroyed = true;
		}

		// The object has just become active in the hierarchy: Awake (once) and OnEnable, children too.
		internal static void Activate(GameObject gameObject)
		{
			foreach (Component component in gameObject.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && !behaviour.destroyed && gameObject.activeInHierarchy)
				{
					Enable(behaviour);
				}
			}
			foreach (Transform child in gameObject.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					Activate(child.gameObject);
				}
			}
		}

		internal static void Enable(MonoBehaviour behaviour)
		{
			if (!behaviour.awoken)
			{
				behaviour.awoken = true;
				Call(behaviour, "Awake");
			}
			if (!behaviour.enabledCalled && !behaviour.destroyed && behaviour.gameObject.activeInHierarchy)
			{
				behaviour.enabledCalled = true;
				Call(behaviour, "OnEnable");
			}
		}

		// The object is about to stop being active in the hierarchy: OnDisable, and its coroutines end.
		internal static void Deactivate(GameObject gameObject)
		{
			foreach (Transform child in gameObject.transform.children.ToArray())
			{
				if (child.gameObject.activeSelf)
				{
					Deactivate(child.gameObject);
				}
			}
			foreach (Component component in gameObject.components.ToArray())
			{
				MonoBehaviour behaviour = component as MonoBehaviour;
				if (behaviour != null && behaviour.enabledCalled)
				{
					behaviour.enabledCalled = false;
					behaviour.StopAllRoutines();
					Call(behaviour, "OnDisable");
				}
			}
		}

		// Calls a parameterless Unity message (Awake, Start, Update, ...) however it is declared; like Unity, logs what it throws.
		internal static void Call(MonoBehaviour behaviour, string message)
		{
			Invoke(behaviour, FindMethod(behaviour.GetType(), message, 0));
		}

		private static void Invoke(MonoBehaviour behaviour, MethodInfo method)
		{
			if (method == null)
			{
				return;
			}
			try
			{
				method.Invoke(behaviour, null);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException ?? e, behaviour);
			}
		}

		// Looked up once per type, name and parameter count; Update (called on every behaviour every frame) once per type.
		private static readonly Dictionary<(Type, string, int), MethodInfo> methods = new Dictionary<(Type, string, int), MethodInfo>();
		private static readonly Dictionary<Type, MethodInfo> updates = new Dictionary<Type, MethodInfo>();

		internal static MethodInfo FindMethod(Type type, string name, int parameters)
		{
			MethodInfo found;
			if (methods.TryGetValue((type, name, parameters), out found))
			{
				return found;
			}
			for (Type t = type; t != null && t != typeof(MonoBehaviour) && found == null; t = t.BaseType)
			{
				foreach (MethodInfo method in t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (found == null && method.Name == name && method.GetParameters().Length == parameters)
					{
						found = method;
					}
				}
			}
			return methods[(type, name, parameters)] = found;
		}
	}

	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float seconds;

		public WaitForSeconds(float seconds)
		{
			this.seconds = seconds;
		}
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public class AsyncOperation : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal readonly MonoBehaviour owner;
		internal readonly IEnumerator routine;
		private readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal bool done;
		internal bool waitsForEndOfFrame;
		private float resumeTime;
		private Coroutine waitsFor;
		private int lastStepFrame = -1;

		internal Coroutine(MonoBehaviour owner, IEnumerator routine)
		{
			this.owner = owner;
			this.routine = routine;
			stack.Push(routine);
		}

		internal bool ReadyToResume()
		{
			if (done || lastStepFrame == Engine.frameCount)
			{
				return false;
			}
			if (waitsFor != null && !waitsFor.done)
			{
				return false;
			}
			return Engine.time >= resumeTime;
		}

		// Runs the routine up to its next yield, entering nested routines.
		internal void Step()
		{
			lastStepFrame = Engine.frameCount;
			waitsFor = null;
			while (!done)
			{
				IEnumerator top = stack.Peek();
				bool more;
				try
				{
					more = top.MoveNext();
				}
				catch (Exception e)
				{
					Debug.LogException(e, owner);
					done = true;
					return;
				}
				if (!more)
				{
					stack.Pop();
					done = stack.Count == 0;
					continue;
				}
				object current = top.Current;
				WaitForSeconds wait = current as WaitForSeconds;
				if (wait != null)
				{
					resumeTime = Engine.time + wait.seconds;
				}
				else if (current is WaitForEndOfFrame)
				{
					waitsForEndOfFrame = true;
				}
				else if (current is Coroutine)
				{
					waitsFor = (Coroutine)current;
				}
				else if (current is IEnumerator)
				{
					stack.Push((IEnumerator)current);
					continue;
				}
				// Any other yielded value, null or an AsyncOperation included, lets the routine go
				// on at the next frame. Unity instead holds a routine that yields an
				// AsyncOperation until the operation is done.
				return;
			}
		}
	}

	#endregion

	#region Objects, components and the scene

	public class Object
	{
		private string objectName;
		internal bool destroyed;

		public virtual string name
		{
			get { return objectName; }
			set { objectName = value; }
		}

		public override string ToString()
		{
			// Unity's Object.ToString adds the type in parentheses after the name; here it gives
			// the name alone, or the type name when the name is null.
			return name ?? GetType().Name;
		}

		public static void Destroy(Object obj)
		{
			Engine.DestroyLater(obj);
		}

		public static void DestroyImmediate(Object obj)
		{
			Engine.DestroyNow(obj);
		}

		public static void DontDestroyOnLoad(Object target)
		{
			GameObject gameObject = target as GameObject ?? (target is Component ? ((Component)target).gameObject : null);
			if (gameObject != null)
			{
				gameObject.transform.root.gameObject.dontDestroyOnLoad = true;
			}
		}

		// Components of the type on active objects, in an array of that type (callers cast it, e.g. to Collider[]).
		public static Object[] FindObjectsOfType(Type type)
		{
			List<Object> found = new List<Object>();
			foreach (Transform root in Engine.roots.ToArray())
			{
				foreach (Component component in root.gameObject.ComponentsInChildren(type))
				{
					found.Add(component);
				}
			}
			Array result = Array.CreateInstance(type, found.Count);
			for (int i = 0; i < found.Count; i++)
			{
				result.SetValue(found[i], i);
			}
			return (Object[])result;
		}

		public static T Instantiate<T>(T original) where T : Object
		{
			return (T)Clone(original, typeof(T));
		}

		public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
		{
			T copy = (T)Clone(original, typeof(T));
			Transform transform = copy is GameObject ? ((GameObject)(Object)copy).transform : (copy is Component ? ((Component)(Object)copy).transform : null);
			if (transform != null)
			{
				transform.position = position;
				transform.rotation = rotation;
			}
			return copy;
		}

		// A missing prefab gives a blank object; a present one is copied with its children, components and their serialized fields.
		private static Object Clone(Object original, Type type)
		{
			// Unity throws an ArgumentException when the original is null; here that case is no
			// error.
			if (original == null)
			{
				if (type == typeof(GameObject))
				{
					return new GameObject("New Game Object");
				}
				if (typeof(Component).IsAssignableFrom(type))
				{
					return new GameObject("New Game Object").GetComponent(type);
				}
				return (Object)Activator.CreateInstance(type, true);
			}
			GameObject source = original as GameObject ?? (original is Component ? ((Component)original).gameObject : null);
			if (source == null)
			{
				// This shallow copy shares every reference-type field, lists and arrays included,
				// with the original, while Unity's copy of an asset such as a ScriptableObject
				// gets its own serialized data.
				Object copy = (Object)original.MemberwiseClone();
				copy.name = original.name + "(Clone)";
				return copy;
			}
			Dictionary<Object, Object> map = new Dictionary<Object, Object>();
			GameObject clone = CloneHierarchy(source, map);
			clone.name = source.name + "(Clone)";
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					((Component)pair.Value).Attached();
				}
			}
			foreach (KeyValuePair<Object, Object> pair in map)
			{
				if (pair.Key is Component && !(pair.Key is Transform))
				{
					CopySerializedFields(pair.Key, pair.Value, map);
				}
			}
			if (clone.activeInHierarchy)
			{
				Engine.Activate(clone);
			}
			return original is GameObject ? clone : map[original];
		}

		private static GameObject CloneHierarchy(GameObject source, Dictionary<Object, Object> map)
		{
			GameObject clone = new GameObject(source.name);
			clone.activeSelfValue = source.activeSelf;
			map[source] = clone;
			map[source.transform] = clone.transform;
			clone.transform.localPosition = source.transform.localPosition;
			clone.transform.localRotation = source.transform.localRotation;
			clone.transform.localScale = source.transform.localScale;
			foreach (Component component in source.components)
			{
				map[component] = clone.AddComponentQuietly(component.GetType(), false);
			}
			foreach (Transform child in source.transform.children)
			{
				Transform childClone = CloneHierarchy(child.gameObject, map).transform;
				childClone.Detach();
				childClone.Attach(clone.transform);
			}
			return clone;
		}

		private static void CopySerializedFields(Object source, Object target, Dictionary<Object, Object> map)
		{
			for (Type type = source.GetType(); type != typeof(Component); type = type.BaseType)
			{
				foreach (FieldInfo field in type.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					bool serialized = (field.IsPublic && !field.IsDefined(typeof(NonSerializedAttribute), false)) || field.IsDefined(typeof(SerializeField), false);
					if (!serialized || field.IsInitOnly || typeof(Delegate).IsAssignableFrom(field.FieldType))
					{
						continue;
					}
					object value = field.GetValue(source);
					Object reference = value as Object;
					Object mapped;
					if (reference != null && map.TryGetValue(reference, out mapped))
					{
						value = mapped;
					}
					// The value is assigned as it is, so a list, an array or an object of a
					// serializable class ends up shared by original and clone, where Unity gives
					// the clone its own copy. Fields of types Unity does not serialize, such as
					// dictionaries, are copied here as well, while Unity leaves the clone's own
					// values.
					field.SetValue(target, value);
				}
			}
		}

		public static bool operator ==(Object x, Object y)
		{
			bool xNull = ReferenceEquals(x, null) || x.destroyed;
			bool yNull = ReferenceEquals(y, null) || y.destroyed;
			if (xNull || yNull)
			{
				return xNull && yNull;
			}
			return ReferenceEquals(x, y);
		}

		public static bool operator !=(Object x, Object y)
		{
			return !(x == y);
		}

		public static implicit operator bool(Object exists)
		{
			return exists != null;
		}

		public override bool Equals(object other)
		{
			return ReferenceEquals(this, other) || (other == null && destroyed);
		}

		public override int GetHashCode()
		{
			return base.GetHashCode();
		}
	}

	public class GameObject : Object
	{
		internal readonly List<Component> components = new List<Component>();
		internal bool activeSelfValue = true;
		internal bool dontDestroyOnLoad;
		private readonly Transform transformValue;

		public GameObject(string name)
		{
			this.name = name;
			transformValue = new Transform();
			transformValue.owner = this;
			Engine.roots.Add(transformValue);
		}

		public int layer;

		public bool activeSelf
		{
			get { return activeSelfValue; }
		}

		internal bool activeInHierarchy
		{
			get
			{
				if (destroyed || !activeSelfValue)
				{
					return false;
				}
				Transform parent = transformValue.parentValue;
				return parent == null || parent.gameObject.activeInHierarchy;
			}
		}

		public GameObject gameObject
		{
			get { return this; }
		}

		public Transform transform
		{
			get { return transformValue; }
		}

		// Finds the object at the path (a root name, or a name anywhere), making blank ones where none exist.
		public static GameObject Find(string name)
		{
			string[] parts = name.TrimStart('/').Split('/');
			Transform found = null;
			foreach (Transform root in Engine.roots)
			{
				// Roots match whether active or not. Unity's GameObject.Find sees only active
				// objects and returns null when nothing matches.
				if (root.name == parts[0] && !root.gameObject.destroyed)
				{
					found = root;
					break;
				}
			}
			if (found == null && parts.Length == 1 && !name.StartsWith("/"))
			{
				foreach (Transform root in Engine.roots.ToArray())
				{
					found = root.FindDescendant(parts[0]);
					if (found != null)
					{
						break;
					}
				}
			}
			if (found == null)
			{
				found = new GameObject(parts[0]).transform;
			}
			return parts.Length == 1 ? found.gameObject : found.Find(string.Join("/", parts, 1, parts.Length - 1)).gameObject;
		}

		public T AddComponent<T>() where T : Component
		{
			return (T)AddComponent(typeof(T));
		}

		internal Component AddComponent(Type type)
		{
			Component component = AddComponentQuietly(type);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null && activeInHierarchy)
			{
				Engine.Enable(behaviour);
			}
			return component;
		}

		internal Component AddComponentQuietly(Type type)
		{
			return AddComponentQuietly(type, true);
		}

		// Adds the component (and those it requires) without calling Awake/OnEnable; a clone's components are attached once all are there.
		internal Component AddComponentQuietly(Type type, bool attach)
		{
			if (type == typeof(Transform))
			{
				return transformValue;
			}
			if (type.IsAbstract)
			{
				type = ConcreteType(type);
				if (type == null)
				{
					return null;
				}
			}
			foreach (RequireComponent required in type.GetCustomAttributes(typeof(RequireComponent), true))
			{
				if (attach && FindComponent(required.m_Type0) == null)
				{
					AddComponent(required.m_Type0);
				}
			}
			Component component = (Component)Activator.CreateInstance(type, true);
			component.owner = this;
			components.Add(component);
			MonoBehaviour behaviour = component as MonoBehaviour;
			if (behaviour != null)
			{
				Engine.behaviours.Add(behaviour);
			}
			if (attach)
			{
				component.Attached();
			}
			return component;
		}

		// The concrete type a blank component of an abstract type gets: its direct subclass with the plainest (shortest) name.
		private static Type ConcreteType(Type type)
		{
			Type best = null;
			foreach (Type candidate in type.Assembly.GetTypes())
			{
				if (candidate.BaseType == type && !candidate.IsAbstract && !candidate.IsGenericTypeDefinition
					&& (best == null || candidate.Name.Length < best.Name.Length
						|| (candidate.Name.Length == best.Name.Length && string.CompareOrdinal(candidate.Name, best.Name) < 0)))
				{
					best = candidate;
				}
			}
			return best;
		}

		internal Component FindComponent(Type type)
		{
			if (type.IsAssignableFrom(typeof(Transform)))
			{
				return transformValue;
			}
			foreach (Component component in components)
			{
				if (type.IsInstanceOfType(component) && !component.destroyed)
				{
					return component;
				}
			}
			return null;
		}

		internal Component GetComponent(Type type)
		{
			// Unity returns null when the object has no such component. Here one is added instead,
			// and if the object is active, its Awake and OnEnable run at once.
			return FindComponent(type) ?? AddComponent(type);
		}

		public T GetComponent<T>() where T : Component
		{
			return (T)GetComponent(typeof(T));
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			foreach (Component component in ComponentsInChildren(typeof(T)))
			{
				return (T)component;
			}
			// With no active match, this falls back to this object's own component, adding one if
			// it is missing, even when the object is inactive; Unity returns null.
			return (T)GetComponent(typeof(T));
		}

		public T GetComponentInParent<T>() where T : Component
		{
			for (Transform t = transformValue; t != null; t = t.parentValue)
			{
				Component component = t.gameObject.activeInHierarchy ? t.gameObject.FindComponent(typeof(T)) : null;
				if (component != null)
				{
					return (T)component;
				}
			}
			// As with GetComponentInChildren, a missing match adds the component to this object,
			// where Unity returns null.
			return (T)GetComponent(typeof(T));
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			List<T> found = new List<T>();
			foreach (Component component in ComponentsInChildren(typeof(T)))
			{
				found.Add((T)component);
			}
			return found.ToArray();
		}

		// The components of the type on this object and its descendants that are active, depth first.
		internal IEnumerable<Component> ComponentsInChildren(Type type)
		{
			if (!activeInHierarchy)
			{
				yield break;
			}
			if (type.IsAssignableFrom(typeof(Transform)))
			{
				yield return transformValue;
			}
			foreach (Component component in components.ToArray())
			{
				if (type.IsInstanceOfType(component) && !component.destroyed)
				{
					yield return component;
				}
			}
			foreach (Transform child in transformValue.children.ToArray())
			{
				foreach (Component component in child.gameObject.ComponentsInChildren(type))
				{
					yield return component;
				}
			}
		}

		// Calls the method on each behaviour of this object that has it (with the value, or without arguments).
		public void SendMessage(string methodName, object value, SendMessageOptions options)
		{
			bool received = false;
			if (activeInHierarchy)
			{
				foreach (Component component in components.ToArray())
				{
					MonoBehaviour behaviour = component as MonoBehaviour;
					if (behaviour == null || behaviour.destroyed)
					{
						continue;
					}
					MethodInfo method = Engine.FindMethod(behaviour.GetType(), methodName, 1);
					object[] arguments = new object[] { value };
					if (method == null || (value != null && !method.GetParameters()[0].ParameterType.IsInstanceOfType(value))
						|| (value == null && Engine.FindMethod(behaviour.GetType(), methodName, 0) != null))
					{
						method = Engine.FindMethod(behaviour.GetType(), methodName, 0);
						arguments = null;
					}
					if (method == null)
					{
						continue;
					}
					received = true;
					try
					{
						method.Invoke(behaviour, arguments);
					}
					catch (TargetInvocationException e)
					{
						Debug.LogException(e.InnerException ?? e, behaviour);
					}
				}
			}
			if (!received && options == SendMessageOptions.RequireReceiver)
			{
				Debug.LogError("SendMessage " + methodName + " has no receiver on " + transformValue.Path + "!");
			}
		}

		public void SetActive(bool value)
		{
			if (activeSelfValue == value || destroyed)
			{
				return;
			}
			bool wasActive = activeInHierarchy;
			if (wasActive)
			{
				Engine.Deactivate(this);
			}
			activeSelfValue = value;
			if (!wasActive && activeInHierarchy)
			{
				Engine.Activate(this);
			}
		}
	}

	public enum SendMessageOptions
	{
		RequireReceiver,
		DontRequireReceiver
	}

	public class Component : Object
	{
		internal GameObject owner;

		public override string name
		{
			get { return owner.name; }
			set { owner.name = value; }
		}

		public GameObject gameObject
		{
			get { return owner; }
		}

		public Transform transform
		{
			get { return owner.transform; }
		}

		// Called when the component has been added, before Awake: what the scene would have wired, a blank scene wires here.
		internal virtual void Attached()
		{
		}

		public T GetComponent<T>() where T : Component
		{
			return owner.GetComponent<T>();
		}

		public Component GetComponent(Type type)
		{
			return owner.GetComponent(type);
		}

		public T GetComponentInChildren<T>() where T : Component
		{
			return owner.GetComponentInChildren<T>();
		}

		public T[] GetComponentsInChildren<T>() where T : Component
		{
			return owner.GetComponentsInChildren<T>();
		}
	}

	public class Behaviour : Component
	{
	}

	public class MonoBehaviour : Behaviour
	{
		internal bool awoken;
		internal bool started;
		internal bool enabledCalled;
		private readonly List<Coroutine> routines = new List<Coroutine>();

		internal bool IsLive()
		{
			return !destroyed && owner.activeInHierarchy;
		}

		public Coroutine StartCoroutine(IEnumerator routine)
		{
			Coroutine coroutine = new Coroutine(this, routine);
			if (!IsLive())
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				coroutine.done = true;
				return coroutine;
			}
			routines.Add(coroutine);
			Engine.coroutines.Add(coroutine);
			coroutine.Step();
			return coroutine;
		}

		public void StopCoroutine(IEnumerator routine)
		{
			foreach (Coroutine coroutine in routines.ToArray())
			{
				if (coroutine.routine == routine)
				{
					coroutine.done = true;
					routines.Remove(coroutine);
				}
			}
		}

		internal void StopAllRoutines()
		{
			foreach (Coroutine coroutine in routines)
			{
				coroutine.done = true;
			}
			routines.Clear();
		}
	}

	public class Transform : Component, IEnumerable
	{
		internal Transform parentValue;
		internal readonly List<Transform> children = new List<Transform>();
		private Vector3 localPositionValue = Vector3.zero;
		private Quaternion localRotationValue = Quaternion.identity;
		private Vector3 localScaleValue = Vector3.one;
		private Vector3? localEulerHint;

		internal Transform()
		{
		}

		internal string Path
		{
			get { return parentValue == null ? name : parentValue.Path + "/" + name; }
		}

		internal Transform root
		{
			get { return parentValue == null ? this : parentValue.root; }
		}

		public int childCount
		{
			get { return children.Count; }
		}

		// Setting the parent keeps the world position, rotation and scale, as in Unity.
		public Transform parent
		{
			get { return parentValue; }
			set
			{
				if (value == parentValue)
				{
					return;
				}
				Vector3 worldPosition = position;
				Quaternion worldRotation = rotation;
				Vector3 worldScale = lossyScale;
				bool wasActive = gameObject.activeInHierarchy;
				Detach();
				Attach(value);
				position = worldPosition;
				rotation = worldRotation;
				Vector3 parentScale = value == null ? Vector3.one : value.lossyScale;
				localScale = new Vector3(Divide(worldScale.x, parentScale.x), Divide(worldScale.y, parentScale.y), Divide(worldScale.z, parentScale.z));
				bool isActive = gameObject.activeInHierarchy;
				if (wasActive && !isActive)
				{
					Engine.Deactivate(gameObject);
				}
				else if (!wasActive && isActive)
				{
					Engine.Activate(gameObject);
				}
			}
		}

		private static float Divide(float a, float b)
		{
			return b == 0f ? a : a / b;
		}

		internal void Detach()
		{
			if (parentValue != null)
			{
				parentValue.children.Remove(this);
			}
			else
			{
				Engine.roots.Remove(this);
			}
			parentValue = null;
		}

		internal void Attach(Transform newParent)
		{
			parentValue = newParent;
			if (newParent != null)
			{
				newParent.children.Add(this);
			}
			else
			{
				Engine.roots.Add(this);
			}
		}

		public Vector3 localPosition
		{
			get { return localPositionValue; }
			set { localPositionValue = value; }
		}

		public Quaternion localRotation
		{
			get { return localRotationValue; }
			set
			{
				localRotationValue = value;
				localEulerHint = null;
			}
		}

		public Vector3 localEulerAngles
		{
			get { return localEulerHint ?? localRotationValue.eulerAngles; }
			set
			{
				localRotationValue = Quaternion.Euler(value);
				localEulerHint = value;
			}
		}

		public Vector3 localScale
		{
			get { return localScaleValue; }
			set { localScaleValue = value; }
		}

		internal Vector3 lossyScale
		{
			get { return parentValue == null ? localScaleValue : Vector3.Scale(parentValue.lossyScale, localScaleValue); }
		}

		public Vector3 position
		{
			get { return parentValue == null ? localPositionValue : parentValue.localToWorldMatrix.MultiplyPoint(localPositionValue); }
			set { localPositionValue = parentValue == null ? value : parentValue.worldToLocalMatrix.MultiplyPoint(value); }
		}

		public Quaternion rotation
		{
			get { return parentValue == null ? localRotationValue : Quaternion.Multiply(parentValue.rotation, localRotationValue); }
			set { localRotation = parentValue == null ? value : Quaternion.Multiply(Quaternion.Inverse(parentValue.rotation), value); }
		}

		public Vector3 forward
		{
			get { return rotation * new Vector3(0f, 0f, 1f); }
		}

		public Vector3 right
		{
			get { return rotation * new Vector3(1f, 0f, 0f); }
		}

		public Vector3 up
		{
			get { return rotation * new Vector3(0f, 1f, 0f); }
		}

		public Matrix4x4 localToWorldMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.TRS(localPositionValue, localRotationValue, localScaleValue);
				return parentValue == null ? local : parentValue.localToWorldMatrix * local;
			}
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Matrix4x4 local = Matrix4x4.InverseTRS(localPositionValue, localRotationValue, localScaleValue);
				return parentValue == null ? local : local * parentValue.worldToLocalMatrix;
			}
		}

		public Vector3 InverseTransformPoint(Vector3 position)
		{
			return worldToLocalMatrix.MultiplyPoint(position);
		}

		// Finds the child at the path (names separated by '/'), making blank children where none exist.
		public Transform Find(string name)
		{
			Transform current = this;
			foreach (string part in name.Split('/'))
			{
				if (part.Length == 0)
				{
					continue;
				}
				Transform next = null;
				foreach (Transform child in current.children)
				{
					if (child.name == part)
					{
						next = child;
						break;
					}
				}
				// Unity's Transform.Find returns null when any step of the path is missing. Here
				// each missing step becomes a new active child, so later lookups of the same path
				// find it.
				if (next == null)
				{
					next = new GameObject(part).transform;
					next.Detach();
					next.Attach(current);
				}
				current = next;
			}
			return current;
		}

		internal Transform FindDescendant(string name)
		{
			foreach (Transform child in children)
			{
				if (child.name == name)
				{
					return child;
				}
			}
			foreach (Transform child in children)
			{
				Transform found = child.FindDescendant(name);
				if (found != null)
				{
					return found;
				}
			}
			return null;
		}

		public Transform GetChild(int index)
		{
			// An index out of range throws the list's ArgumentOutOfRangeException, while Unity
			// throws a UnityException.
			return children[index];
		}

		public IEnumerator GetEnumerator()
		{
			return children.ToArray().GetEnumerator();
		}
	}

	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public sealed class RequireComponent : Attribute
	{
		public Type m_Type0;

		public RequireComponent(Type requiredComponent)
		{
			m_Type0 = requiredComponent;
		}
	}

	[AttributeUsage(AttributeTargets.Class)]
	public sealed class ExecuteInEditMode : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeField : Attribute
	{
	}

	[AttributeUsage(AttributeTargets.Field)]
	public sealed class HideInInspector : Attribute
	{
	}

	public class ScriptableObject : Object
	{
	}

	#endregion

	#region Rendering, physics and audio placeholders

	public class Camera : Behaviour
	{
		/// <summary>
		/// Unity gives the first enabled camera tagged MainCamera, or null. Here it is the object
		/// named Main Camera, made if missing, with a Camera added when it has none.
		/// </summary>
		public static Camera main
		{
			get { return GameObject.Find("Main Camera").GetComponent<Camera>(); }
		}
	}

	public abstract class Collider : Component
	{
		public bool enabled = true;
	}

	public class BoxCollider : Collider
	{
		public Vector3 center;
		public Vector3 size;
	}

	public class Material : Object
	{
		private readonly Dictionary<string, Color> colors = new Dictionary<string, Color>();
		private readonly Dictionary<string, float> floats = new Dictionary<string, float>();

		public Color color
		{
			get { return GetColor("_Color"); }
			set { SetColor("_Color", value); }
		}

		public Color GetColor(string name)
		{
			Color value;
			return colors.TryGetValue(name, out value) ? value : Color.white;
		}

		public void SetColor(string name, Color value)
		{
			colors[name] = value;
		}

		public void SetFloat(string name, float value)
		{
			floats[name] = value;
		}
	}

	public abstract class Renderer : Component
	{
		private Material materialValue;

		public Material material
		{
			// On first read, Unity copies the renderer's shared material. Here a new blank
			// material named after the object is made, and its colours read white until set.
			get { return materialValue ?? (materialValue = new Material { name = name + " (Instance)" }); }
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	public class Sprite : Object
	{
	}

	public class SpriteRenderer : Renderer
	{
		public Color color = Color.white;
		public Sprite sprite;
	}

	public class Mesh : Object
	{
		public Bounds bounds;
	}

	public class MeshFilter : Component
	{
		private Mesh mesh;

		public Mesh sharedMesh
		{
			// Unity returns null while no mesh is assigned; here a blank mesh named after the
			// object is made, with zero bounds.
			get { return mesh ?? (mesh = new Mesh { name = name }); }
		}
	}

	// Silent: a clip has no sound and no length.
	public class AudioClip : Object
	{
	}

	// Silent: keeps what it is told to play and whether it plays.
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public bool loop;
		public float volume = 1f;
		private bool playing;

		public bool isPlaying
		{
			get { return playing; }
		}

		/// <summary>
		/// No clip ever ends here, so isPlaying stays true until Pause or Stop. Unity clears it
		/// when a non-looping clip reaches its end.
		/// </summary>
		public void Play()
		{
			playing = true;
		}

		public void Pause()
		{
			playing = false;
		}

		public void Stop()
		{
			playing = false;
		}

		/// <summary>
		/// Plays nothing, where Unity plays the clip once.
		/// </summary>
		public void PlayOneShot(AudioClip clip)
		{
		}
	}

	#endregion

	#region Engine services

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void Log(object message, Object context)
		{
			// The context is dropped, while Unity keeps it so the editor can point at that object.
			Console.WriteLine(message);
		}

		public static void LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void LogWarning(object message, Object context)
		{
			LogWarning(message);
		}

		public static void LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}

		public static void LogError(object message, Object context)
		{
			LogError(message);
		}

		public static void LogException(Exception exception)
		{
			Console.WriteLine("Exception: " + exception);
		}

		public static void LogException(Exception exception, Object context)
		{
			LogException(exception);
		}
	}

	public static class Random
	{
		private static int currentSeed;
		/// <summary>
		/// Driven by System.Random and seeded with 0 at start, so a given seed yields other numbers
		/// than Unity's generator gives for it.
		/// </summary>
		private static System.Random generator = new System.Random(0);

		public static int seed
		{
			get { return currentSeed; }
			set
			{
				currentSeed = value;
				generator = new System.Random(value);
			}
		}

		public static float value
		{
			get { return (float)generator.NextDouble(); }
		}

		// Like Unity: the maximum is exclusive for ints and inclusive for floats.
		public static int Range(int min, int max)
		{
			return max <= min ? min : generator.Next(min, max);
		}

		public static float Range(float min, float max)
		{
			return min + (float)generator.NextDouble() * (max - min);
		}
	}

	public static class Application
	{
		public static string persistentDataPath
		{
			get
			{
				string dir = Environment.GetEnvironmentVariable("BRASS_DATA_DIR");
				if (string.IsNullOrEmpty(dir))
				{
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".brass");
				}
				Directory.CreateDirectory(dir);
				return dir;
			}
		}

		// Loads at the end of the frame: the scene is cleared (but DontDestroyOnLoad objects) and Engine.SceneLoader builds the new one.
		public static void LoadLevel(string name)
		{
			Engine.LoadLevel(name);
		}

		public static void OpenURL(string url)
		{
			// Prints the address instead of opening it as Unity does.
			Console.WriteLine("OpenURL: " + url);
		}

		public static void Quit()
		{
			PlayerPrefs.Save();
			Engine.QuitRequested = true;
		}
	}

	// Kept in memory and written to PlayerPrefs.txt in the persistent data directory on Save.
	public static class PlayerPrefs
	{
		private static Dictionary<string, int> values;

		private static string FilePath
		{
			get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.txt"); }
		}

		private static Dictionary<string, int> Values
		{
			get
			{
				if (values == null)
				{
					values = new Dictionary<string, int>();
					if (File.Exists(FilePath))
					{
						foreach (string line in File.ReadAllLines(FilePath))
						{
							int separator = line.LastIndexOf('=');
							int value;
							if (separator > 0 && int.TryParse(line.Substring(separator + 1), out value))
							{
								values[line.Substring(0, separator)] = value;
							}
						}
					}
				}
				return values;
			}
		}

		public static int GetInt(string key)
		{
			return GetInt(key, 0);
		}

		public static int GetInt(string key, int defaultValue)
		{
			int value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value)
		{
			Values[key] = value;
		}

		public static void Save()
		{
			List<string> lines = new List<string>();
			foreach (KeyValuePair<string, int> pair in Values)
			{
				lines.Add(pair.Key + "=" + pair.Value);
			}
			File.WriteAllLines(FilePath, lines);
		}
	}

	public class TextAsset : Object
	{
		public string text { get; private set; }

		public TextAsset(string text)
		{
			this.text = text;
		}
	}

	public static class Resources
	{
		// The folder that src/Assets/Resources is copied to beside the built assembly.
		public static string Root = Path.Combine(AppContext.BaseDirectory, "Resources");

		public static T Load<T>(string path) where T : Object
		{
			return (T)Load(path, typeof(T));
		}

		// TextAssets are read from the Resources folder (null where there is no file); other assets are blank ones.
		public static Object Load(string path, Type systemTypeInstance)
		{
			if (systemTypeInstance == typeof(TextAsset))
			{
				foreach (string extension in new[] { ".xml", ".txt", ".json", ".bytes" })
				{
					string file = Path.Combine(Root, path + extension);
					if (File.Exists(file))
					{
						return new TextAsset(File.ReadAllText(file)) { name = Path.GetFileName(path) };
					}
				}
				return null;
			}
			// Unity returns null when no asset is at the path; here a fresh blank instance of the
			// type is made whatever the path.
			Object asset = (Object)Activator.CreateInstance(systemTypeInstance, true);
			asset.name = Path.GetFileName(path);
			return asset;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return new AsyncOperation();
		}
	}

	public static class Time
	{
		private static float scale = 1f;

		public static float deltaTime
		{
			get { return Engine.FrameTime * scale; }
		}

		public static float timeScale
		{
			get { return scale; }
			set { scale = value; }
		}
	}

	public enum DeviceOrientation
	{
		Unknown,
		Portrait,
		PortraitUpsideDown,
		LandscapeLeft,
		LandscapeRight
	}

	public enum ScreenOrientation
	{
		LandscapeLeft = 3,
		LandscapeRight = 4,
		AutoRotation = 5
	}

	// No device: no orientation and no axis movement.
	public static class Input
	{
		public static DeviceOrientation deviceOrientation
		{
			get { return DeviceOrientation.Unknown; }
		}

		public static float GetAxis(string axisName)
		{
			return 0f;
		}
	}

	public static class Screen
	{
		public static ScreenOrientation orientation = ScreenOrientation.LandscapeLeft;
	}

	public static class QualitySettings
	{
		public static int vSyncCount;
	}

	// Unity's built-in layers, then user layers numbered from 8 as they are first named.
	public struct LayerMask
	{
		private static readonly List<string> layers = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };

		public static int NameToLayer(string layerName)
		{
			if (!layers.Contains(layerName))
			{
				// Unity returns -1 for a name no layer has, while here the name is appended and
				// gets the next number. An empty name matches the first unnamed slot, so it gives
				// 3.
				layers.Add(layerName);
			}
			return layers.IndexOf(layerName);
		}
	}

	#endregion

	#region Maths

	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static Vector2 zero
		{
			get { return new Vector2(0f, 0f); }
		}

		public static Vector2 operator +(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x + b.x, a.y + b.y);
		}

		public static Vector2 operator -(Vector2 a, Vector2 b)
		{
			return new Vector2(a.x - b.x, a.y - b.y);
		}

		public static bool operator ==(Vector2 a, Vector2 b)
		{
			return a.x == b.x && a.y == b.y;
		}

		public static bool operator !=(Vector2 a, Vector2 b)
		{
			return !(a == b);
		}

		public static implicit operator Vector2(Vector3 v)
		{
			return new Vector2(v.x, v.y);
		}

		public static implicit operator Vector3(Vector2 v)
		{
			return new Vector3(v.x, v.y, 0f);
		}

		public override bool Equals(object other)
		{
			return other is Vector2 && this == (Vector2)other;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2);
		}

		public override string ToString()
		{
			return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ")";
		}
	}

	public struct Vector3
	{
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z)
		{
			this.x = x;
			this.y = y;
			this.z = z;
		}

		public Vector3(float x, float y)
		{
			this.x = x;
			this.y = y;
			z = 0f;
		}

		public static Vector3 zero
		{
			get { return new Vector3(0f, 0f, 0f); }
		}

		public static Vector3 one
		{
			get { return new Vector3(1f, 1f, 1f); }
		}

		public static Vector3 Lerp(Vector3 a, Vector3 b, float t)
		{
			t = Mathf.Clamp(t, 0f, 1f);
			return new Vector3(a.x + (b.x - a.x) * t, a.y + (b.y - a.y) * t, a.z + (b.z - a.z) * t);
		}

		public static Vector3 Max(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(Math.Max(lhs.x, rhs.x), Math.Max(lhs.y, rhs.y), Math.Max(lhs.z, rhs.z));
		}

		public static Vector3 Min(Vector3 lhs, Vector3 rhs)
		{
			return new Vector3(Math.Min(lhs.x, rhs.x), Math.Min(lhs.y, rhs.y), Math.Min(lhs.z, rhs.z));
		}

		public static Vector3 Scale(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z);
		}

		public static Vector3 operator +(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		}

		public static Vector3 operator -(Vector3 a, Vector3 b)
		{
			return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z);
		}

		public static Vector3 operator -(Vector3 a)
		{
			return new Vector3(-a.x, -a.y, -a.z);
		}

		public static Vector3 operator *(Vector3 a, float d)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator *(float d, Vector3 a)
		{
			return new Vector3(a.x * d, a.y * d, a.z * d);
		}

		public static Vector3 operator /(Vector3 a, float d)
		{
			return new Vector3(a.x / d, a.y / d, a.z / d);
		}

		public static bool operator ==(Vector3 a, Vector3 b)
		{
			return a.x == b.x && a.y == b.y && a.z == b.z;
		}

		public static bool operator !=(Vector3 a, Vector3 b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Vector3 && this == (Vector3)other;
		}

		public override int GetHashCode()
		{
			return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2);
		}

		public override string ToString()
		{
			return "(" + x.ToString("F1") + ", " + y.ToString("F1") + ", " + z.ToString("F1") + ")";
		}
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public Color(float r, float g, float b)
			: this(r, g, b, 1f)
		{
		}

		public static Color white
		{
			get { return new Color(1f, 1f, 1f, 1f); }
		}

		public static Color black
		{
			get { return new Color(0f, 0f, 0f, 1f); }
		}

		public override bool Equals(object other)
		{
			if (!(other is Color))
			{
				return false;
			}
			Color c = (Color)other;
			return r == c.r && g == c.g && b == c.b && a == c.a;
		}

		public override int GetHashCode()
		{
			return r.GetHashCode() ^ (g.GetHashCode() << 2) ^ (b.GetHashCode() >> 2) ^ (a.GetHashCode() >> 1);
		}
	}

	public struct Quaternion
	{
		public float x;
		public float y;
		public float z;
		public float w;

		internal Quaternion(float x, float y, float z, float w)
		{
			this.x = x;
			this.y = y;
			this.z = z;
			this.w = w;
		}

		public static Quaternion identity
		{
			get { return new Quaternion(0f, 0f, 0f, 1f); }
		}

		// Unity's order: Z, then X, then Y.
		public static Quaternion Euler(Vector3 euler)
		{
			Quaternion qx = AngleAxis(euler.x, new Vector3(1f, 0f, 0f));
			Quaternion qy = AngleAxis(euler.y, new Vector3(0f, 1f, 0f));
			Quaternion qz = AngleAxis(euler.z, new Vector3(0f, 0f, 1f));
			return Multiply(Multiply(qy, qx), qz);
		}

		public static Quaternion AngleAxis(float angle, Vector3 axis)
		{
			float length = (float)Math.Sqrt(axis.x * axis.x + axis.y * axis.y + axis.z * axis.z);
			if (length == 0f)
			{
				return identity;
			}
			float half = angle * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half) / length;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		public Vector3 eulerAngles
		{
			get
			{
				float sinX = Mathf.Clamp(2f * (w * x - y * z), -1f, 1f);
				float ex = (float)Math.Asin(sinX);
				float ey = (float)Math.Atan2(2f * (w * y + x * z), 1f - 2f * (x * x + y * y));
				float ez = (float)Math.Atan2(2f * (w * z + x * y), 1f - 2f * (x * x + z * z));
				return new Vector3(Normalize(ex * Mathf.Rad2Deg), Normalize(ey * Mathf.Rad2Deg), Normalize(ez * Mathf.Rad2Deg));
			}
		}

		private static float Normalize(float degrees)
		{
			degrees %= 360f;
			return degrees < 0f ? degrees + 360f : degrees;
		}

		internal static Quaternion Multiply(Quaternion a, Quaternion b)
		{
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		internal static Quaternion Inverse(Quaternion q)
		{
			float n = q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w;
			return n == 0f ? identity : new Quaternion(-q.x / n, -q.y / n, -q.z / n, q.w / n);
		}

		internal static Quaternion Slerp(Quaternion a, Quaternion b, float t)
		{
			float dot = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
			if (dot < 0f)
			{
				dot = -dot;
				b = new Quaternion(-b.x, -b.y, -b.z, -b.w);
			}
			float wa = 1f - t;
			float wb = t;
			if (dot < 0.9995f)
			{
				float theta = (float)Math.Acos(dot);
				float sin = (float)Math.Sin(theta);
				wa = (float)Math.Sin((1f - t) * theta) / sin;
				wb = (float)Math.Sin(t * theta) / sin;
			}
			Quaternion q = new Quaternion(a.x * wa + b.x * wb, a.y * wa + b.y * wb, a.z * wa + b.z * wb, a.w * wa + b.w * wb);
			float length = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / length, q.y / length, q.z / length, q.w / length);
		}

		public static Vector3 operator *(Quaternion q, Vector3 v)
		{
			float tx = 2f * (q.y * v.z - q.z * v.y);
			float ty = 2f * (q.z * v.x - q.x * v.z);
			float tz = 2f * (q.x * v.y - q.y * v.x);
			return new Vector3(
				v.x + q.w * tx + (q.y * tz - q.z * ty),
				v.y + q.w * ty + (q.z * tx - q.x * tz),
				v.z + q.w * tz + (q.x * ty - q.y * tx));
		}
	}

	public struct Matrix4x4
	{
		private float[] m;

		private float this[int row, int column]
		{
			// A default matrix, whose array is null, reads as identity here, while Unity's default
			// Matrix4x4 is all zeros. The first write fills in the identity before changing the
			// one entry.
			get { return m == null ? (row == column ? 1f : 0f) : m[row * 4 + column]; }
			set
			{
				if (m == null)
				{
					m = new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
				}
				m[row * 4 + column] = value;
			}
		}

		private static Matrix4x4 FromRotation(Quaternion q)
		{
			Matrix4x4 r = new Matrix4x4();
			Vector3 ax = q * new Vector3(1f, 0f, 0f);
			Vector3 ay = q * new Vector3(0f, 1f, 0f);
			Vector3 az = q * new Vector3(0f, 0f, 1f);
			r[0, 0] = ax.x; r[1, 0] = ax.y; r[2, 0] = ax.z;
			r[0, 1] = ay.x; r[1, 1] = ay.y; r[2, 1] = ay.z;
			r[0, 2] = az.x; r[1, 2] = az.y; r[2, 2] = az.z;
			return r;
		}

		private static Matrix4x4 Translation(Vector3 t)
		{
			Matrix4x4 r = new Matrix4x4();
			r[0, 3] = t.x;
			r[1, 3] = t.y;
			r[2, 3] = t.z;
			return r;
		}

		private static Matrix4x4 Scaling(Vector3 s)
		{
			Matrix4x4 r = new Matrix4x4();
			r[0, 0] = s.x;
			r[1, 1] = s.y;
			r[2, 2] = s.z;
			return r;
		}

		internal static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			return Translation(position) * FromRotation(rotation) * Scaling(scale);
		}

		internal static Matrix4x4 InverseTRS(Vector3 position, Quaternion rotation, Vector3 scale)
		{
			Vector3 inverseScale = new Vector3(scale.x == 0f ? 0f : 1f / scale.x, scale.y == 0f ? 0f : 1f / scale.y, scale.z == 0f ? 0f : 1f / scale.z);
			return Scaling(inverseScale) * FromRotation(Quaternion.Inverse(rotation)) * Translation(-position);
		}

		public Vector3 MultiplyPoint(Vector3 point)
		{
			float px = this[0, 0] * point.x + this[0, 1] * point.y + this[0, 2] * point.z + this[0, 3];
			float py = this[1, 0] * point.x + this[1, 1] * point.y + this[1, 2] * point.z + this[1, 3];
			float pz = this[2, 0] * point.x + this[2, 1] * point.y + this[2, 2] * point.z + this[2, 3];
			float pw = this[3, 0] * point.x + this[3, 1] * point.y + this[3, 2] * point.z + this[3, 3];
			// Unity always divides by w, so a w of 0 gives non-finite values there; here the
			// undivided x, y and z come back.
			return pw == 0f || pw == 1f ? new Vector3(px, py, pz) : new Vector3(px / pw, py / pw, pz / pw);
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = new Matrix4x4();
			for (int row = 0; row < 4; row++)
			{
				for (int column = 0; column < 4; column++)
				{
					float sum = 0f;
					for (int k = 0; k < 4; k++)
					{
						sum += a[row, k] * b[k, column];
					}
					r[row, column] = sum;
				}
			}
			return r;
		}
	}

	public struct Bounds
	{
		public Vector3 center;
		public Vector3 extents;

		public Bounds(Vector3 center, Vector3 size)
		{
			this.center = center;
			extents = size * 0.5f;
		}

		public Vector3 size
		{
			get { return extents * 2f; }
			set { extents = value * 0.5f; }
		}

		public bool Contains(Vector3 point)
		{
			return Math.Abs(point.x - center.x) <= extents.x && Math.Abs(point.y - center.y) <= extents.y && Math.Abs(point.z - center.z) <= extents.z;
		}

		public static bool operator ==(Bounds a, Bounds b)
		{
			return a.center == b.center && a.extents == b.extents;
		}

		public static bool operator !=(Bounds a, Bounds b)
		{
			return !(a == b);
		}

		public override bool Equals(object other)
		{
			return other is Bounds && this == (Bounds)other;
		}

		public override int GetHashCode()
		{
			return center.GetHashCode() ^ (extents.GetHashCode() << 2);
		}
	}

	public struct Rect
	{
		public float xMin;
		public float yMin;
		public float width;
		public float height;

		internal Rect(float x, float y, float width, float height)
		{
			xMin = x;
			yMin = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Mathf
	{
		public const float Infinity = float.PositiveInfinity;
		internal const float Deg2Rad = (float)(Math.PI / 180.0);
		internal const float Rad2Deg = (float)(180.0 / Math.PI);

		public static float Abs(float f)
		{
			return Math.Abs(f);
		}

		public static int Abs(int value)
		{
			return Math.Abs(value);
		}

		public static float Atan2(float y, float x)
		{
			return (float)Math.Atan2(y, x);
		}

		public static float Clamp(float value, float min, float max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static float Lerp(float a, float b, float t)
		{
			return a + (b - a) * Clamp(t, 0f, 1f);
		}

		public static float Max(float a, float b)
		{
			return a > b ? a : b;
		}

		public static int Max(int a, int b)
		{
			return a > b ? a : b;
		}

		public static int Min(int a, int b)
		{
			return a < b ? a : b;
		}

		public static float Pow(float f, float p)
		{
			return (float)Math.Pow(f, p);
		}

		public static int RoundToInt(float f)
		{
			return (int)Math.Round(f, MidpointRounding.ToEven);
		}

		// Unity's critically damped spring (Game Programming Gems 4, 1.10).
		public static float SmoothDamp(float current, float target, ref float currentVelocity, float smoothTime, float maxSpeed, float deltaTime)
		{
			smoothTime = Math.Max(0.0001f, smoothTime);
			float omega = 2f / smoothTime;
			float x = omega * deltaTime;
			float exp = 1f / (1f + x + 0.48f * x * x + 0.235f * x * x * x);
			float change = current - target;
			float originalTo = target;
			float maxChange = maxSpeed * smoothTime;
			change = Clamp(change, -maxChange, maxChange);
			target = current - change;
			float temp = (currentVelocity + omega * change) * deltaTime;
			currentVelocity = (currentVelocity - omega * temp) * exp;
			float output = target + (change + temp) * exp;
			if (originalTo - current > 0f == output > originalTo)
			{
				output = originalTo;
				currentVelocity = (output - originalTo) / deltaTime;
			}
			return output;
		}
	}

	#endregion
}
