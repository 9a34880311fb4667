// A stand-in for the engine's API (namespace UnityEngine) that the mod calls; not the engine's code.
// Maths types compute for real; textures, materials, meshes and shaders are blank placeholders named
// by their path or colour, and drawing only adds a line to the host's draw log.
using System;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x;
		public float y;

		public Vector2(float x, float y)
		{
			this.x = x;
			this.y = y;
		}

		public static readonly Vector2 zero = new Vector2(0f, 0f);

		public override string ToString() => $"({x:0.##}, {y:0.##})";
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

		public static readonly Vector3 zero = new Vector3(0f, 0f, 0f);
		public static readonly Vector3 one = new Vector3(1f, 1f, 1f);
		public static readonly Vector3 up = new Vector3(0f, 1f, 0f);
		public static readonly Vector3 right = new Vector3(1f, 0f, 0f);
		public static readonly Vector3 left = new Vector3(-1f, 0f, 0f);
		public static readonly Vector3 forward = new Vector3(0f, 0f, 1f);
		public static readonly Vector3 back = new Vector3(0f, 0f, -1f);

		public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator *(Vector3 a, float d) => new Vector3(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;

		public override string ToString() => $"({x:0.##}, {y:0.##}, {z:0.##})";
	}

	public struct Quaternion
	{
		/// <summary>Rotation about the vertical axis, in degrees: the only rotation the mod draws with.</summary>
		public float angle;

		public static readonly Quaternion identity = new Quaternion();

		/// <summary>
		/// The axis is ignored and only the angle is kept, unlike Unity, which builds a rotation
		/// about any given axis.
		/// </summary>
		public static Quaternion AngleAxis(float angle, Vector3 axis) => new Quaternion { angle = angle };

		public override string ToString() => $"{angle:0.##}°";
	}

	public struct Matrix4x4
	{
		public Vector3 position;
		public Quaternion rotation;
		public Vector3 scale;

		/// <summary>
		/// Stores the three parts as given; Unity's SetTRS fills the sixteen matrix entries from
		/// them.
		/// </summary>
		public void SetTRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			position = pos;
			rotation = q;
			scale = s;
		}

		public override string ToString() => $"{position} rot {rotation} scale {scale}";
	}

	public struct Color
	{
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a = 1f)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}

		public static readonly Color white = new Color(1f, 1f, 1f);
		public static readonly Color red = new Color(1f, 0f, 0f);
		public static readonly Color green = new Color(0f, 1f, 0f);
		public static readonly Color blue = new Color(0f, 0f, 1f);
		public static readonly Color yellow = new Color(1f, 0.92f, 0.016f);
		public static readonly Color cyan = new Color(0f, 1f, 1f);
		public static readonly Color magenta = new Color(1f, 0f, 1f);
		public static readonly Color clear = new Color(0f, 0f, 0f, 0f);

		public static Color Lerp(Color a, Color b, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(a.r + (b.r - a.r) * t, a.g + (b.g - a.g) * t, a.b + (b.b - a.b) * t, a.a + (b.a - a.a) * t);
		}

		public override string ToString() => $"RGBA({r:0.##}, {g:0.##}, {b:0.##}, {a:0.##})";
	}

	public static class Mathf
	{
		public static float Pow(float f, float p) => (float)Math.Pow(f, p);
		public static float Max(float a, float b) => a > b ? a : b;
		public static float Min(float a, float b) => a < b ? a : b;
		public static float Floor(float f) => (float)Math.Floor(f);
		public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;
		public static float Clamp01(float value) => Clamp(value, 0f, 1f);
	}

	public struct Rect
	{
		public float x;
		public float y;
		public float width;
		public float height;

		public Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public float xMax => x + width;
		public float yMax => y + height;

		public bool Contains(Vector2 point) => point.x >= x && point.x < xMax && point.y >= y && point.y < yMax;

		public override string ToString() => $"({x:0.#}, {y:0.#}, {width:0.#}x{height:0.#})";
	}

	/// <summary>A blank placeholder, known by the name it was asked for.</summary>
	public class Object
	{
		public string name;

		public override string ToString() => name;
	}

	public class Texture : Object
	{
	}

	public class Texture2D : Texture
	{
	}

	public class Shader : Object
	{
	}

	public class Mesh : Object
	{
	}

	public class Material : Object
	{
		public Shader shader;
		public Color color = Color.white;
	}

	public static class Graphics
	{
		public static void DrawMesh(Mesh mesh, Vector3 position, Quaternion rotation, Material material, int layer)
		{
			Verse.Host.DrawLog.Add($"mesh {mesh} at {position} rot {rotation} material {material} layer {layer}");
		}

		public static void DrawMesh(Mesh mesh, Matrix4x4 matrix, Material material, int layer)
		{
			Verse.Host.DrawLog.Add($"mesh {mesh} at {matrix} material {material} layer {layer}");
		}
	}

	/// <summary>Immediate-mode GUI state: the colour and the group offsets of the screen being drawn.</summary>
	public static class GUI
	{
		public static Color color = Color.white;

		public static void BeginGroup(Rect position)
		{
			Verse.Host.PushOffset(position.x, position.y);
		}

		public static void EndGroup()
		{
			Verse.Host.PopOffset();
		}

		public static void DrawTexture(Rect position, Texture image)
		{
			Verse.Host.Control("texture", position, image?.name ?? "none");
		}
	}
}
