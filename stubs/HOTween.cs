// Stand-in for HOTween v1 (Holoville.HOTween, .Core; the .Plugins namespaces are only imported): tweens move the named
// property or field of their target by reflection over their duration in game time (Time.deltaTime), then call back;
// sequences run their parts in order. A HOTween object in the scene drives them from its Update, as in HOTween.
// Only the members the project calls; callbacks have only the parameterless TweenCallback overloads (see thirdparty.md §4).
using System;
using System.Collections.Generic;
using System.Reflection;
using Holoville.HOTween.Core;
using UnityEngine;

namespace Holoville.HOTween
{
	public interface IHOTweenComponent
	{
		float timeScale { get; set; }
	}

	public enum EaseType
	{
		Linear,
		EaseInSine,
		EaseOutSine,
		EaseInOutSine,
		EaseInQuad,
		EaseOutQuad,
		EaseInOutQuad,
		EaseInCubic,
		EaseOutCubic,
		EaseInQuart
	}

	public enum LoopType
	{
		Restart,
		Yoyo
	}

	public class HOTween : MonoBehaviour
	{
		public static float defTimeScale = 1f;

		private static readonly List<ABSTweenComponent> tweens = new List<ABSTweenComponent>();
		private static HOTween driver;
		private static bool permanentInstance;

		/// <summary>
		/// The last two flags are ignored here, while HOTween uses them to rename its object after
		/// the tween count and to turn on its overwrite manager.
		/// </summary>
		public static void Init(bool p_permanentInstance, bool p_renameInstanceToCountTweens, bool p_allowOverwriteManager)
		{
			permanentInstance = p_permanentInstance;
			EnsureDriver();
		}

		private static void EnsureDriver()
		{
			if (driver == null)
			{
				GameObject holder = new GameObject("HOTween");
				if (permanentInstance)
				{
					DontDestroyOnLoad(holder);
				}
				driver = holder.AddComponent<HOTween>();
			}
		}

		internal static void Add(ABSTweenComponent tween)
		{
			EnsureDriver();
			tweens.Add(tween);
		}

		internal static void Remove(ABSTweenComponent tween)
		{
			tweens.Remove(tween);
		}

		public static Tweener To(object p_target, float p_duration, TweenParms p_parms)
		{
			Tweener tweener = new Tweener(p_target, p_duration, p_parms);
			Add(tweener);
			return tweener;
		}

		public static Tweener To(object p_target, float p_duration, string p_propName, object p_endVal)
		{
			return To(p_target, p_duration, new TweenParms().Prop(p_propName, p_endVal));
		}

		public static List<IHOTweenComponent> GetAllTweens()
		{
			return new List<IHOTweenComponent>(tweens.ToArray());
		}

		public static List<Tweener> GetTweenersByTarget(object p_target, bool p_includeNestedTweens)
		{
			List<Tweener> found = new List<Tweener>();
			foreach (Tweener tweener in Tweeners(p_includeNestedTweens))
			{
				if (tweener.target == p_target)
				{
					found.Add(tweener);
				}
			}
			return found;
		}

		// True while a tweener of the target runs (alone or in a running sequence).
		public static bool IsTweening(object p_target)
		{
			foreach (ABSTweenComponent tween in tweens)
			{
				if (!tween.IsRunning)
				{
					continue;
				}
				Tweener tweener = tween as Tweener;
				if (tweener != null && tweener.target == p_target)
				{
					return true;
				}
				Sequence sequence = tween as Sequence;
				if (sequence != null)
				{
					foreach (Tweener nested in sequence.Tweeners)
					{
						if (nested.target == p_target && !nested.isComplete)
						{
							return true;
						}
					}
				}
			}
			return false;
		}

		public static int Kill()
		{
			int count = tweens.Count;
			foreach (ABSTweenComponent tween in tweens.ToArray())
			{
				tween.Kill();
			}
			return count;
		}

		public static int Kill(object p_target)
		{
			int count = 0;
			foreach (Tweener tweener in Tweeners(true))
			{
				if (tweener.target == p_target)
				{
					tweener.Kill();
					count++;
				}
			}
			return count;
		}

		private static List<Tweener> Tweeners(bool includeNested)
		{
			List<Tweener> found = new List<Tweener>();
			foreach (ABSTweenComponent tween in tweens)
			{
				if (tween is Tweener)
				{
					found.Add((Tweener)tween);
				}
				else if (includeNested && tween is Sequence)
				{
					found.AddRange(((Sequence)tween).Tweeners);
				}
			}
			return found;
		}

		private void Update()
		{
			if (this != driver)
			{
				return;
			}
			foreach (ABSTweenComponent tween in tweens.ToArray())
			{
				if (tween.killed || !tween.TargetsAlive())
				{
					tween.Kill();
					continue;
				}
				if (!tween.paused && !tween.complete)
				{
					tween.GoTo(tween.position + Time.deltaTime * tween.timeScale);
				}
				if (tween.complete)
				{
					tweens.Remove(tween);
				}
			}
		}

		private void OnDestroy()
		{
			if (this == driver)
			{
				tweens.Clear();
			}
		}
	}

	public class TweenParms : ABSTweenComponentParms
	{
		internal readonly List<PropertyTween> properties = new List<PropertyTween>();
		internal float delay;
		internal EaseType ease = EaseType.EaseOutQuad;
		internal int loops = 1;
		internal LoopType loopType = LoopType.Restart;
		internal TweenDelegate.TweenCallback onStart;

		public TweenParms Prop(string p_propName, object p_endVal)
		{
			return Prop(p_propName, p_endVal, false);
		}

		public TweenParms Prop(string p_propName, object p_endVal, bool p_isRelative)
		{
			properties.Add(new PropertyTween(p_propName, p_endVal, p_isRelative));
			return this;
		}

		public TweenParms Delay(float p_delay)
		{
			delay = p_delay;
			return this;
		}

		public TweenParms Ease(EaseType p_easeType)
		{
			ease = p_easeType;
			return this;
		}

		public TweenParms Loops(int p_loops, LoopType p_loopType)
		{
			loops = p_loops;
			loopType = p_loopType;
			return this;
		}

		public TweenParms OnStart(TweenDelegate.TweenCallback p_function)
		{
			onStart = p_function;
			return this;
		}

		public TweenParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}

		public TweenParms OnStepComplete(TweenDelegate.TweenCallback p_function)
		{
			onStepComplete = p_function;
			return this;
		}
	}

	public class SequenceParms : ABSTweenComponentParms
	{
		public SequenceParms OnComplete(TweenDelegate.TweenCallback p_function)
		{
			onComplete = p_function;
			return this;
		}
	}

	public class Tweener : ABSTweenComponent
	{
		internal readonly object target;
		private readonly float duration;
		private readonly float delay;
		private readonly EaseType ease;
		private readonly List<PropertyTween> properties;
		private readonly TweenDelegate.TweenCallback onStart;

		internal Tweener(object target, float duration, TweenParms parms)
			: base(parms)
		{
			this.target = target;
			this.duration = duration;
			delay = parms.delay;
			ease = parms.ease;
			loops = parms.loops;
			loopType = parms.loopType;
			onStart = parms.onStart;
			properties = new List<PropertyTween>();
			foreach (PropertyTween property in parms.properties)
			{
				properties.Add(property.Copy());
			}
		}

		internal override float Delay
		{
			get { return delay; }
		}

		internal override float LoopDuration
		{
			get { return duration; }
		}

		internal override bool TargetsAlive()
		{
			UnityEngine.Object unityObject = target as UnityEngine.Object;
			return !(target is UnityEngine.Object) || unityObject != null;
		}

		internal override void Startup()
		{
			foreach (PropertyTween property in properties)
			{
				property.Startup(target);
			}
			if (onStart != null)
			{
				onStart();
			}
		}

		internal override void Apply(float time)
		{
			if (!TargetsAlive())
			{
				return;
			}
			float fraction = Eased(duration <= 0f ? 1f : Math.Min(1f, Math.Max(0f, time / duration)));
			foreach (PropertyTween property in properties)
			{
				property.Apply(target, fraction);
			}
		}

		private float Eased(float t)
		{
			switch (ease)
			{
				case EaseType.Linear:
					return t;
				case EaseType.EaseInSine:
					return 1f - (float)Math.Cos(t * Math.PI / 2);
				case EaseType.EaseOutSine:
					return (float)Math.Sin(t * Math.PI / 2);
				case EaseType.EaseInOutSine:
					return -((float)Math.Cos(Math.PI * t) - 1f) / 2f;
				case EaseType.EaseInQuad:
					return t * t;
				case EaseType.EaseOutQuad:
					return t * (2f - t);
				case EaseType.EaseInOutQuad:
					return t < 0.5f ? 2f * t * t : -1f + (4f - 2f * t) * t;
				case EaseType.EaseInCubic:
					return t * t * t;
				case EaseType.EaseOutCubic:
					return (t - 1f) * (t - 1f) * (t - 1f) + 1f;
				case EaseType.EaseInQuart:
					return t * t * t * t;
				default:
					return t;
			}
		}
	}

	public class Sequence : ABSTweenComponent
	{
		private class Part
		{
			public float start;
			public Tweener tweener;
			public TweenDelegate.TweenCallback callback;
			public bool called;
		}

		private readonly List<Part> parts = new List<Part>();
		private float length;

		public Sequence()
			: this(new SequenceParms())
		{
		}

		// A sequence waits for Play.
		public Sequence(SequenceParms p_parms)
			: base(p_parms)
		{
			paused = true;
			HOTween.Add(this);
		}

		internal IEnumerable<Tweener> Tweeners
		{
			get
			{
				foreach (Part part in parts)
				{
					if (part.tweener != null && !part.tweener.killed)
					{
						yield return part.tweener;
					}
				}
			}
		}

		internal override float LoopDuration
		{
			get { return length; }
		}

		public float Append(IHOTweenComponent p_twMember)
		{
			// A Sequence passed here fails the cast and throws, while HOTween also accepts a
			// Sequence and nests it.
			Tweener tweener = (Tweener)p_twMember;
			HOTween.Remove(tweener);
			parts.Add(new Part { start = length, tweener = tweener });
			length += tweener.FullDuration;
			return length;
		}

		public float AppendCallback(TweenDelegate.TweenCallback p_callback)
		{
			parts.Add(new Part { start = length, callback = p_callback });
			return length;
		}

		public float AppendInterval(float p_duration)
		{
			length += p_duration;
			return length;
		}

		internal override bool TargetsAlive()
		{
			return true;
		}

		internal override void Startup()
		{
		}

		// Parts are reached in order; callbacks are called once a loop, when reached going forward.
		internal override void Apply(float time)
		{
			bool forward = time >= lastTime;
			lastTime = time;
			foreach (Part part in parts.ToArray())
			{
				if (killed)
				{
					return;
				}
				if (part.callback != null)
				{
					if (forward && !part.called && time >= part.start)
					{
						part.called = true;
						part.callback();
					}
				}
				else if (!part.tweener.killed && (time >= part.start || part.tweener.startedUp))
				{
					part.tweener.GoTo(Math.Max(0f, time - part.start));
				}
			}
		}

		private float lastTime;

		internal override void BeginLoop(bool rewind)
		{
			lastTime = rewind ? 0f : length;
			foreach (Part part in parts)
			{
				part.called = false;
			}
			if (rewind)
			{
				for (int i = parts.Count - 1; i >= 0; i--)
				{
					if (parts[i].tweener != null && parts[i].tweener.startedUp)
					{
						parts[i].tweener.GoTo(0f);
					}
				}
			}
		}

		internal override void Killed()
		{
			foreach (Part part in parts)
			{
				if (part.tweener != null)
				{
					part.tweener.Kill();
				}
			}
		}
	}
}

namespace Holoville.HOTween.Core
{
	public class TweenDelegate
	{
		public delegate void TweenCallback();
	}

	public abstract class ABSTweenComponentParms
	{
		internal TweenDelegate.TweenCallback onComplete;
		internal TweenDelegate.TweenCallback onStepComplete;
	}

	// Time runs through the delay, then the loops; a Yoyo loop of odd index runs backwards.
	public abstract class ABSTweenComponent : IHOTweenComponent
	{
		private float scale = Holoville.HOTween.HOTween.defTimeScale;
		private int loopCount = 1;
		private LoopType loopKind = LoopType.Restart;
		private readonly TweenDelegate.TweenCallback onComplete;
		private readonly TweenDelegate.TweenCallback onStepComplete;
		internal float position;
		internal bool paused;
		internal bool killed;
		internal bool complete;
		internal bool startedUp;
		private int loopsDone;

		internal ABSTweenComponent(ABSTweenComponentParms parms)
		{
			onComplete = parms.onComplete;
			onStepComplete = parms.onStepComplete;
		}

		public bool isComplete
		{
			get { return complete; }
		}

		public int loops
		{
			get { return loopCount; }
			set { loopCount = value; }
		}

		public LoopType loopType
		{
			get { return loopKind; }
			set { loopKind = value; }
		}

		public float timeScale
		{
			get { return scale; }
			set { scale = value; }
		}

		internal bool IsRunning
		{
			get { return !paused && !complete && !killed; }
		}

		public void Kill()
		{
			if (killed)
			{
				return;
			}
			killed = true;
			Holoville.HOTween.HOTween.Remove(this);
			Killed();
		}

		public void Pause()
		{
			paused = true;
		}

		public void Play()
		{
			if (!killed)
			{
				paused = false;
			}
		}

		internal virtual float Delay
		{
			get { return 0f; }
		}

		internal abstract float LoopDuration { get; }

		internal float FullDuration
		{
			get { return loopCount < 0 ? float.PositiveInfinity : Delay + LoopDuration * Math.Max(1, loopCount); }
		}

		internal abstract bool TargetsAlive();

		internal abstract void Startup();

		internal abstract void Apply(float time);

		internal virtual void BeginLoop(bool rewind)
		{
		}

		internal virtual void Killed()
		{
		}

		// Puts the tween at the time, calling back for each loop ended and at the end.
		internal void GoTo(float time)
		{
			if (killed)
			{
				return;
			}
			position = time;
			if (time < Delay)
			{
				if (startedUp)
				{
					Apply(0f);
				}
				return;
			}
			if (!startedUp)
			{
				startedUp = true;
				Startup();
			}
			float duration = LoopDuration;
			int totalLoops = loopCount < 0 ? int.MaxValue : Math.Max(1, loopCount);
			float local = time - Delay;
			int loopIndex = duration <= 0f ? (loopCount < 0 ? 0 : totalLoops) : (int)Math.Min(Math.Floor(local / duration), int.MaxValue - 1);
			bool finished = loopIndex >= totalLoops;
			if (loopsDone > loopIndex)
			{
				loopsDone = loopIndex;
				complete = false;
			}
			while (loopsDone < Math.Min(loopIndex, totalLoops) && !killed)
			{
				bool reversedLoop = loopKind == LoopType.Yoyo && loopsDone % 2 == 1;
				Apply(reversedLoop ? 0f : duration);
				loopsDone++;
				if (onStepComplete != null)
				{
					onStepComplete();
				}
				if (loopsDone < totalLoops)
				{
					BeginLoop(loopKind == LoopType.Restart);
				}
			}
			if (killed)
			{
				return;
			}
			if (finished)
			{
				if (!complete)
				{
					complete = true;
					if (onComplete != null)
					{
						onComplete();
					}
				}
				return;
			}
			float inLoop = local - loopIndex * duration;
			bool reversed = loopKind == LoopType.Yoyo && loopIndex % 2 == 1;
			Apply(reversed ? duration - inLoop : inLoop);
		}
	}

	// One named property or field of the target, from its value at startup to the end value.
	internal class PropertyTween
	{
		private readonly string name;
		private readonly object endValue;
		private readonly bool isRelative;
		private PropertyInfo property;
		private FieldInfo field;
		private Func<float, object> valueAt;

		internal PropertyTween(string name, object endValue, bool isRelative)
		{
			this.name = name;
			this.endValue = endValue;
			this.isRelative = isRelative;
		}

		internal PropertyTween Copy()
		{
			return new PropertyTween(name, endValue, isRelative);
		}

		internal void Startup(object target)
		{
			const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.FlattenHierarchy;
			for (Type type = target.GetType(); type != null && property == null && field == null; type = type.BaseType)
			{
				property = type.GetProperty(name, flags | BindingFlags.DeclaredOnly);
				field = property == null ? type.GetField(name, flags | BindingFlags.DeclaredOnly) : null;
			}
			if ((property == null || !property.CanWrite) && field == null)
			{
				Debug.LogWarning("HOTween: property or field \"" + name + "\" of " + target.GetType().Name + " cannot be tweened");
				property = null;
				return;
			}
			object start = property != null ? property.GetValue(target) : field.GetValue(target);
			valueAt = Interpolation(start, endValue, isRelative);
			if (valueAt == null)
			{
				Debug.LogWarning("HOTween: cannot tween \"" + name + "\" of " + target.GetType().Name + " to a " + (endValue == null ? "null" : endValue.GetType().Name));
			}
		}

		private static Func<float, object> Interpolation(object start, object end, bool relative)
		{
			if (start is Quaternion && end is Quaternion)
			{
				Quaternion from = (Quaternion)start;
				Quaternion to = relative ? Quaternion.Multiply(from, (Quaternion)end) : (Quaternion)end;
				return t => t >= 1f ? to : Quaternion.Slerp(from, to, t);
			}
			if (start is Quaternion && end is Vector3)
			{
				Vector3 from = ((Quaternion)start).eulerAngles;
				Vector3 to = relative ? from + (Vector3)end : (Vector3)end;
				return t => Quaternion.Euler(from + (to - from) * t);
			}
			if ((start is Vector3 || start is Vector2) && (end is Vector3 || end is Vector2))
			{
				Vector3 from = start is Vector3 ? (Vector3)start : (Vector3)(Vector2)start;
				Vector3 endVector = end is Vector3 ? (Vector3)end : (Vector3)(Vector2)end;
				Vector3 change = relative ? endVector : endVector - from;
				if (start is Vector2)
				{
					return t => (Vector2)(from + change * t);
				}
				return t => from + change * t;
			}
			if (start is Color && end is Color)
			{
				Color from = (Color)start;
				Color to = (Color)end;
				if (relative)
				{
					to = new Color(from.r + to.r, from.g + to.g, from.b + to.b, from.a + to.a);
				}
				return t => new Color(from.r + (to.r - from.r) * t, from.g + (to.g - from.g) * t, from.b + (to.b - from.b) * t, from.a + (to.a - from.a) * t);
			}
			if ((start is float || start is int) && (end is float || end is int || end is double))
			{
				float from = Convert.ToSingle(start);
				float change = relative ? Convert.ToSingle(end) : Convert.ToSingle(end) - from;
				if (start is int)
				{
					return t => (int)Math.Round(from + change * t);
				}
				return t => from + change * t;
			}
			// Values of other types, strings and Rect among them, stay unchanged here after the
			// warning in Startup, while HOTween tweens them through its plugins.
			return null;
		}

		private bool setterFailed;

		internal void Apply(object target, float fraction)
		{
			if (valueAt == null)
			{
				return;
			}
			object value = valueAt(fraction);
			if (property != null)
			{
				// A setter that fails (a blank scene leaves the behaviour's scene references unset) is told once; the tween
				// still runs its time and calls back, as it does in the game where the setter works.
				try
				{
					property.SetValue(target, value);
				}
				catch (System.Reflection.TargetInvocationException e)
				{
					if (!setterFailed)
					{
						setterFailed = true;
						UnityEngine.Debug.LogWarning("HOTween: setting " + property.Name + " on " + target + " failed: " + e.InnerException.Message);
					}
				}
			}
			else
			{
				field.SetValue(target, value);
			}
		}
	}
}

namespace Holoville.HOTween.Plugins
{
}

namespace Holoville.HOTween.Plugins.Core
{
}
