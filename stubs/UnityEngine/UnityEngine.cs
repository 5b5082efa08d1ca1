// A stand-in for Unity's engine, not the engine: only the members that the game's script and the
// example host call. There is no renderer: GUI records each draw of an OnGUI pass for the host to print.
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;

namespace UnityEngine
{
	public class MonoBehaviour
	{
		// The engine calls a script's own Start, Update and OnGUI by name, private or not.
		public void SendMessage(string methodName)
		{
			GetType().GetMethod(methodName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).Invoke(this, null);
		}
	}

	public class Texture
	{
		public string name;
	}

	// A blank placeholder: it keeps a name and no pixels.
	public class Texture2D : Texture
	{
		public Texture2D(int width, int height)
		{
		}
	}

	public class GUIStyle
	{
	}

	public struct Rect
	{
		public float x, y, width, height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "({0:0.##}, {1:0.##}, {2:0.##}, {3:0.##})", x, y, width, height);
		}
	}

	public struct Color
	{
		public float r, g, b, a;

		public Color(float r, float g, float b)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			a = 1.0f;
		}

		public static Color black { get { return new Color(0.0f, 0.0f, 0.0f); } }
		public static Color gray { get { return new Color(0.5f, 0.5f, 0.5f); } }
		public static Color white { get { return new Color(1.0f, 1.0f, 1.0f); } }

		public override string ToString()
		{
			return string.Format(CultureInfo.InvariantCulture, "RGB({0:0.##}, {1:0.##}, {2:0.##})", r, g, b);
		}
	}

	public static class Debug
	{
		public static void Log(object message)
		{
			System.Console.Error.WriteLine(message);
		}
	}

	public static class Time
	{
		// The length of the current frame, set by the host.
		public static float deltaTime { get; set; }
	}

	public static class Mathf
	{
		public static int CeilToInt(float f)
		{
			return (int)System.Math.Ceiling(f);
		}
	}

	public static class Random
	{
		static readonly System.Random source = new System.Random();

		// min included, max excluded
		public static int Range(int min, int max)
		{
			return source.Next(min, max);
		}

		// min and max both included
		public static float Range(float min, float max)
		{
			return min + (max - min) * (source.Next(0, (1 << 24) + 1) / (float)(1 << 24));
		}
	}

	public static class GUI
	{
		// One draw of an OnGUI pass, as the host prints it.
		public class Draw
		{
			public string kind;
			public Rect rect;
			public string content;
			public Color color;

			public override string ToString()
			{
				return kind + " " + content + " at " + rect + (color.Equals(Color.white) ? "" : " in " + color);
			}
		}

		public static Color color = Color.white;
		// Set by the host: the list that the pass draws into, and the point of a click not yet used.
		public static List<Draw> drawn = new List<Draw>();
		public static (float x, float y)? click;

		public static void DrawTexture(Rect position, Texture image)
		{
			Record("texture", position, image.name);
		}

		public static bool Button(Rect position, string text)
		{
			return Record("button", position, Quote(text));
		}

		public static bool Button(Rect position, string text, GUIStyle style)
		{
			return Record("button", position, Quote(text));
		}

		public static bool Button(Rect position, Texture image, GUIStyle style)
		{
			return Record("button", position, image.name);
		}

		public static void Label(Rect position, string text)
		{
			Record("label", position, Quote(text));
		}

		public static void Label(Rect position, string text, GUIStyle style)
		{
			Record("label", position, Quote(text));
		}

		static string Quote(string text)
		{
			return "\"" + text.Replace("\n", "\\n") + "\"";
		}

		// A button takes the click when the point lies in it; the first one that does uses it up.
		static bool Record(string kind, Rect position, string content)
		{
			drawn.Add(new Draw { kind = kind, rect = position, content = content, color = color });
			if (kind != "button" || click == null)
				return false;
			(float x, float y) = click.Value;
			if (x < position.x || x >= position.x + position.width || y < position.y || y >= position.y + position.height)
				return false;
			click = null;
			return true;
		}
	}
}
