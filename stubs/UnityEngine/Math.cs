// Stand-in for the Unity engine's maths types (not rebuilt): Vector2, Vector3, Quaternion, Color, Mathf, Rect and
// the Transform, on System.Numerics and System.Math.
using System;
using System.Collections.Generic;
using System.Globalization;
using N = System.Numerics;

namespace UnityEngine
{
	public struct Vector2
	{
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
		public static Vector2 zero { get { return new Vector2(0, 0); } }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3
	{
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		internal Vector3(N.Vector3 v) : this(v.X, v.Y, v.Z) { }
		internal N.Vector3 V { get { return new N.Vector3(x, y, z); } }
		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public float magnitude { get { return V.Length(); } }
		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.V + b.V); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.V - b.V); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.V); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.V * d); }
		public static Vector3 operator *(float d, Vector3 a) { return new Vector3(a.V * d); }
		public static bool operator ==(Vector3 a, Vector3 b) { return (a - b).magnitude < 1e-5f; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }
		public override bool Equals(object o) { return o is Vector3 v && this == v; }
		public override int GetHashCode() { return V.GetHashCode(); }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) { return new Vector3(N.Vector3.Lerp(a.V, b.V, Mathf.Clamp01(t))); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}

	public struct Quaternion
	{
		internal N.Quaternion q;
		internal Quaternion(N.Quaternion q) { this.q = q; }
		public float x { get { return q.X; } }
		public float y { get { return q.Y; } }
		public float z { get { return q.Z; } }
		public float w { get { return q.W; } }
		public static Quaternion identity { get { return new Quaternion(N.Quaternion.Identity); } }

		/// Unity's order: around z, then x, then y.
		public static Quaternion Euler(float x, float y, float z)
		{
			return new Quaternion(Axis(0, 1, 0, y) * Axis(1, 0, 0, x) * Axis(0, 0, 1, z));
		}

		public static Quaternion Euler(Vector3 e) { return Euler(e.x, e.y, e.z); }

		static N.Quaternion Axis(float ax, float ay, float az, float degrees)
		{
			return N.Quaternion.CreateFromAxisAngle(new N.Vector3(ax, ay, az), degrees * Mathf.Deg2Rad);
		}

		public Vector3 eulerAngles
		{
			get
			{
				N.Matrix4x4 m = N.Matrix4x4.CreateFromQuaternion(q); // row vectors: m.Mij is R[j][i]
				float ex = (float)Math.Asin(Math.Clamp(-m.M32, -1, 1));
				float ey = (float)Math.Atan2(m.M31, m.M33);
				float ez = (float)Math.Atan2(m.M12, m.M22);
				return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
			}
		}

		static float Wrap(float radians)
		{
			float d = radians * Mathf.Rad2Deg % 360f;
			return d < -1e-4f ? d + 360f : Math.Abs(d) < 1e-4f ? 0 : d;
		}

		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { return new Quaternion(N.Quaternion.Lerp(a.q, b.q, Mathf.Clamp01(t))); }

		/// <summary>
		/// A zero forward vector gives NaN components here, because Normalize divides by its zero
		/// length; Unity's LookRotation instead logs that the viewing vector is zero and returns
		/// the identity rotation.
		/// </summary>
		public static Quaternion LookRotation(Vector3 forward, Vector3 up)
		{
			N.Vector3 f = N.Vector3.Normalize(forward.V);
			N.Vector3 r = N.Vector3.Normalize(N.Vector3.Cross(up.V, f));
			N.Vector3 u = N.Vector3.Cross(f, r);
			var m = new N.Matrix4x4(r.X, r.Y, r.Z, 0, u.X, u.Y, u.Z, 0, f.X, f.Y, f.Z, 0, 0, 0, 0, 1);
			return new Quaternion(N.Quaternion.CreateFromRotationMatrix(m));
		}

		public static Quaternion operator *(Quaternion a, Quaternion b) { return new Quaternion(a.q * b.q); }
		public static Vector3 operator *(Quaternion a, Vector3 v) { return new Vector3(N.Vector3.Transform(v.V, a.q)); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "({0:F5}, {1:F5}, {2:F5}, {3:F5})", x, y, z, w); }
	}

	public struct Color
	{
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1) { }
		public static Color black { get { return new Color(0, 0, 0, 1); } }
		public static Color white { get { return new Color(1, 1, 1, 1); } }
		public static Color clear { get { return new Color(0, 0, 0, 0); } }
		public static Color Lerp(Color x, Color y, float t)
		{
			t = Mathf.Clamp01(t);
			return new Color(x.r + (y.r - x.r) * t, x.g + (y.g - x.g) * t, x.b + (y.b - x.b) * t, x.a + (y.a - x.a) * t);
		}
		/// <summary>
		/// Compares each channel exactly, unlike Unity, whose Color equality goes through Vector4
		/// and treats nearly equal colours as equal.
		/// </summary>
		public static bool operator ==(Color x, Color y) { return x.r == y.r && x.g == y.g && x.b == y.b && x.a == y.a; }
		public static bool operator !=(Color x, Color y) { return !(x == y); }
		public override bool Equals(object o) { return o is Color c && this == c; }
		public override int GetHashCode() { return (r, g, b, a).GetHashCode(); }
		public override string ToString() { return string.Format(CultureInfo.InvariantCulture, "RGBA({0:F3}, {1:F3}, {2:F3}, {3:F3})", r, g, b, a); }
	}

	public static class Mathf
	{
		public const float Deg2Rad = (float)(Math.PI / 180);
		public const float Rad2Deg = (float)(180 / Math.PI);
		public static float Tan(float f) { return (float)Math.Tan(f); }
		public static float Clamp01(float f) { return Math.Clamp(f, 0f, 1f); }
	}

	public struct Rect
	{
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		public Vector2 center { get { return new Vector2(x + width / 2, y + height / 2); } }
	}

	public struct Matrix4x4
	{
		internal N.Matrix4x4 m;
		public static Matrix4x4 identity { get { return new Matrix4x4 { m = N.Matrix4x4.Identity }; } }
	}

	public class Transform : Component
	{
		internal Transform m_parent;
		internal readonly List<Transform> m_children = new List<Transform>();
		public Vector3 localPosition { get; set; }
		public Quaternion localRotation { get; set; } = Quaternion.identity;
		public Vector3 localScale { get; set; } = Vector3.one;

		public Transform parent
		{
			get { return m_parent; }
			set
			{
				Vector3 p = position; Quaternion r = rotation;
				m_parent?.m_children.Remove(this);
				m_parent = value;
				m_parent?.m_children.Add(this);
				position = p; rotation = r;
			}
		}

		public int childCount { get { return m_children.Count; } }
		public Transform GetChild(int i) { return m_children[i]; }

		public Vector3 position
		{
			get { return m_parent == null ? localPosition : m_parent.TransformPoint(localPosition); }
			set { localPosition = m_parent == null ? value : m_parent.InverseTransformPoint(value); }
		}

		public Quaternion rotation
		{
			get { return m_parent == null ? localRotation : m_parent.rotation * localRotation; }
			set { localRotation = m_parent == null ? value : new Quaternion(N.Quaternion.Inverse(m_parent.rotation.q) * value.q); }
		}

		public Vector3 forward { get { return rotation * Vector3.forward; } }

		/// <summary>
		/// Scales only by this transform's own localScale; Unity's TransformPoint also applies the
		/// scales of every parent.
		/// </summary>
		public Vector3 TransformPoint(Vector3 p)
		{
			Vector3 s = localScale;
			return position + rotation * new Vector3(p.x * s.x, p.y * s.y, p.z * s.z);
		}

		public Vector3 InverseTransformPoint(Vector3 p)
		{
			Vector3 v = new Vector3(N.Vector3.Transform((p - position).V, N.Quaternion.Inverse(rotation.q)));
			Vector3 s = localScale;
			return new Vector3(v.x / s.x, v.y / s.y, v.z / s.z);
		}

		public void Rotate(Vector3 eulers, Space relativeTo = Space.Self)
		{
			if (relativeTo == Space.Self) localRotation = localRotation * Quaternion.Euler(eulers);
			else rotation = Quaternion.Euler(eulers) * rotation;
		}

		public void Rotate(float x, float y, float z, Space relativeTo = Space.Self) { Rotate(new Vector3(x, y, z), relativeTo); }

		public void Translate(Vector3 translation, Space relativeTo = Space.Self)
		{
			position = position + (relativeTo == Space.Self ? rotation * translation : translation);
		}

		public void LookAt(Transform target)
		{
			Vector3 dir = target.position - position;
			if (dir.magnitude > 1e-6f) rotation = Quaternion.LookRotation(dir, Vector3.up);
		}
	}
}
