// Stand-in for the Unity engine (UnityEngine): Unity is the host that loads this code and is not rebuilt here.
// Only the members the project calls, doing their work plainly: Debug writes to standard output,
// Application.persistentDataPath is a setting (BRASS_DATA_DIR), Resources reads src/Assets/Resources as copied to the output.
using System;
using System.IO;

namespace UnityEngine
{
	public class Object
	{
		public string name;

		public override string ToString()
		{
			return name ?? GetType().Name;
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void Log(object message, Object context)
		{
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
			return null;
		}
	}
}
