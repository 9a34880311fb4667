// A stand-in for the game's drawing and content API (namespace Verse): graphics, materials, meshes and
// textures are blank placeholders named by their path or colour, and every draw call adds one line to
// Host.DrawLog. Not the game's code.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;

namespace Verse
{
	public enum LinkDrawerType
	{
		None,
		Basic,
		Transmitter
	}

	/// <summary>One bit a cardinal neighbour, in GenAdj.CardinalDirections order.</summary>
	[Flags]
	public enum LinkDirections
	{
		None = 0,
		Up = 1,
		Right = 2,
		Down = 4,
		Left = 8
	}

	public class Graphic
	{
		public string path;
		public Color color = Color.white;

		public virtual Material MatSingleFor(Thing thing) => new Material { name = path, color = color };

		public Graphic_Linked WrapLinked(LinkDrawerType linkDrawerType) => new Graphic_Linked(this, linkDrawerType);

		/// <summary>
		/// The shader and second colour are dropped and the result is always a plain
		/// Graphic_Single, whereas the game gives back a graphic of the same kind carrying the new
		/// shader and both colours.
		/// </summary>
		public Graphic GetColoredVersion(Shader newShader, Color newColor, Color newColorTwo) =>
			new Graphic_Single { path = path, color = newColor };

		/// <summary>
		/// Only adds a line to Host.DrawLog, where the game's Graphic.Draw renders a mesh; rot,
		/// thing and extraRotation are not used here.
		/// </summary>
		public virtual void Draw(Vector3 loc, Rot4 rot, Thing thing, float extraRotation = 0f)
		{
			Host.DrawLog.Add($"graphic {path} at {loc} colour {color}");
		}

		public override string ToString() => path;
	}

	public class Graphic_Single : Graphic
	{
	}

	public class Graphic_Linked : Graphic
	{
		private readonly LinkDrawerType linkType;

		public Graphic_Linked(Graphic inner, LinkDrawerType linkType)
		{
			path = inner.path;
			color = inner.color;
			this.linkType = linkType;
		}

		/// <summary>A transmitter links with a neighbour cell that holds a building carrying power now.</summary>
		public bool ShouldLinkWith(IntVec3 c, Thing parent)
		{
			if (parent == null || !parent.Spawned || !c.InBounds(parent.Map))
				return false;
			var other = c.GetTransmitter(parent.Map);
			return other != null && (linkType != LinkDrawerType.Transmitter || other.TransmitsPowerNow);
		}
	}

	public static class GraphicDatabase
	{
		public static Graphic Get<T>(string path) where T : Graphic, new() => new T { path = path };
	}

	public static class PowerOverlayMats
	{
		public static readonly Graphic LinkedOverlayGraphic = GraphicDatabase.Get<Graphic_Single>("PowerOverlay");
	}

	public static class ContentFinder<T> where T : class
	{
		/// <summary>The project has no art: every texture is a blank placeholder named by its path.</summary>
		public static T Get(string itemPath, bool reportFailure = true) => new Texture2D { name = itemPath } as T;
	}

	public static class MaterialPool
	{
		/// <summary>
		/// Makes a new Material on every call, where the game's MaterialPool caches one per texture
		/// and shader, so two calls here never return the same object.
		/// </summary>
		public static Material MatFrom(string texPath) => new Material { name = texPath };

		public static Material MatFrom(string texPath, Shader shader) => new Material { name = texPath, shader = shader };
	}

	public static class MaterialAtlasPool
	{
		public static Material SubMaterialFromAtlas(Material mat, LinkDirections linkSet) =>
			new Material { name = $"{mat.name}[{linkSet}]", color = mat.color, shader = mat.shader };
	}

	public static class SolidColorMaterials
	{
		public static Material SimpleSolidColorMaterial(Color col) => new Material { name = "solid " + col, color = col };
	}

	public static class ShaderDatabase
	{
		public static readonly Shader MetaOverlay = new Shader { name = "MetaOverlay" };
	}

	public static class MeshPool
	{
		public static readonly Mesh plane10 = new Mesh { name = "plane10" };
	}

	public static class Altitudes
	{
		public static readonly Vector3 AltIncVect = new Vector3(0f, 0.04f, 0f);

		public static float AltitudeFor(this AltitudeLayer layer) => (float)layer;
	}

	public enum SimpleColor
	{
		White,
		Red,
		Green,
		Blue,
		Magenta,
		Yellow,
		Cyan
	}

	public static class ColorLibrary
	{
		public static readonly Color Red = Color.red;
		public static readonly Color Green = Color.green;
		public static readonly Color Blue = Color.blue;
	}

	public enum ToStringStyle
	{
		Integer
	}

	/// <summary>Small conversions the mod calls on numbers, colours and vectors.</summary>
	public static class GenConversions
	{
		public static Color ToUnityColor(this SimpleColor color)
		{
			switch (color)
			{
				case SimpleColor.Red: return Color.red;
				case SimpleColor.Green: return Color.green;
				case SimpleColor.Blue: return Color.blue;
				case SimpleColor.Magenta: return Color.magenta;
				case SimpleColor.Yellow: return Color.yellow;
				case SimpleColor.Cyan: return Color.cyan;
				default: return Color.white;
			}
		}

		public static Quaternion ToQuat(this float angle) => Quaternion.AngleAxis(angle, Vector3.up);

		/// <summary>Turns the vector clockwise by the angle in degrees, as a map seen from above turns.</summary>
		public static Vector2 RotatedBy(this Vector2 v, float angle)
		{
			var rad = -angle * Math.PI / 180.0;
			float cos = (float)Math.Cos(rad), sin = (float)Math.Sin(rad);
			return new Vector2(v.x * cos - v.y * sin, v.x * sin + v.y * cos);
		}

		public static Rect ContractedBy(this Rect rect, float margin) =>
			new Rect(rect.x + margin, rect.y + margin, rect.width - 2f * margin, rect.height - 2f * margin);

		public static string ToStringPercent(this float f) => (f * 100f).ToString("F0", CultureInfo.InvariantCulture) + "%";

		public static string ToStringDecimalIfSmall(this float f) =>
			f.ToString(Math.Abs(f) < 10f ? "0.##" : "F0", CultureInfo.InvariantCulture);

		public static string ToStringByStyle(this float f, ToStringStyle style) => f.ToString("F0", CultureInfo.InvariantCulture);
	}

	public static class Gen
	{
		/// <summary>
		/// Rotation is ignored here, while the game's Gen.TrueCenter swaps width and depth for a
		/// thing turned east or west.
		/// </summary>
		public static Vector3 TrueCenter(IntVec3 loc, Rot4 rotation, IntVec2 thingSize, float altitude) =>
			new Vector3(loc.x + thingSize.x / 2f, altitude, loc.z + thingSize.z / 2f);
	}

	public static class GenDraw
	{
		public struct FillableBarRequest
		{
			public Vector3 center;
			public Vector2 size;
			public float fillPercent;
			public Material filledMat;
			public Material unfilledMat;
			public float margin;
			public Rot4 rotation;
			public Vector2 preRotationOffset;
		}

		public static void DrawFillableBar(FillableBarRequest r)
		{
			Host.DrawLog.Add($"bar at {r.center} facing {r.rotation} fill {r.fillPercent:0.###} filled {r.filledMat} unfilled {r.unfilledMat}");
		}

		public static void DrawFieldEdges(List<IntVec3> cells) => DrawFieldEdges(cells, Color.white);

		/// <summary>Logs the field's cells and how many of their sides face a cell outside the field.</summary>
		public static void DrawFieldEdges(List<IntVec3> cells, Color color)
		{
			var set = new HashSet<IntVec3>(cells);
			var edges = cells.Sum(c => GenAdj.CardinalDirections.Count(d => !set.Contains(c + d)));
			Host.DrawLog.Add($"field edges colour {color} cells {cells.Count} edges {edges}" +
				(cells.Count == 0 ? "" : $" x {cells.Min(c => c.x)}..{cells.Max(c => c.x)} z {cells.Min(c => c.z)}..{cells.Max(c => c.z)}"));
		}

		public static void DrawRadiusRing(IntVec3 center, float radius)
		{
			Host.DrawLog.Add($"radius ring at {center} radius {radius:0.##}");
		}

		public static void DrawLineBetween(Vector3 A, Vector3 B, SimpleColor color = SimpleColor.White)
		{
			Host.DrawLog.Add($"line from {A} to {B} colour {color}");
		}
	}
}
