// Stand-in for the host's (Navisworks) API assembly Autodesk.Navisworks.Api: the geometry types.
// Rotation3D is a quaternion (A, B, C = vector part, D = scalar); it turns a camera's local axes
// into world axes, the camera looking along its local -Z with local +Y up.
using System;

namespace Autodesk.Navisworks.Api {
  public class Vector3D {
    public double X, Y, Z;
    public Vector3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    public double Length => Math.Sqrt(X * X + Y * Y + Z * Z);
    public void Normalize() { var l = Length; if (l > 0) { X /= l; Y /= l; Z /= l; } }
    internal Vector3D Cross(Vector3D b) => new Vector3D(Y * b.Z - Z * b.Y, Z * b.X - X * b.Z, X * b.Y - Y * b.X);
    internal Vector3D Scale(double f) => new Vector3D(X * f, Y * f, Z * f);
    internal Vector3D Add(Vector3D b) => new Vector3D(X + b.X, Y + b.Y, Z + b.Z);
    public override string ToString() => $"({X}, {Y}, {Z})";
  }

  public class UnitVector3D : Vector3D {
    public UnitVector3D(double x, double y, double z) : base(x, y, z) { Normalize(); }
  }

  public class Point3D {
    public double X, Y, Z;
    public Point3D(double x, double y, double z) { X = x; Y = y; Z = z; }
    internal Vector3D Minus(Point3D b) => new Vector3D(X - b.X, Y - b.Y, Z - b.Z);
    internal Point3D Plus(Vector3D v) => new Point3D(X + v.X, Y + v.Y, Z + v.Z);
  }

  public class Point2D {
    public double X, Y;
    public Point2D(double x, double y) { X = x; Y = y; }
  }

  public class ProjectionResult {
    public double X, Y;
  }

  public class BoundingBox3D {
    public Point3D Min, Max;
  }

  public static class Angles {
    public static double DegToRad(double degrees) => degrees * Math.PI / 180;
    public static double RadToDegree(double radians) => radians * 180 / Math.PI;
  }

  public class Rotation3D {
    public double A, B, C, D;
    public Rotation3D(double a, double b, double c, double d) { A = a; B = b; C = c; D = d; }

    public void Normalize() {
      var l = Math.Sqrt(A * A + B * B + C * C + D * D);
      if (l > 0) { A /= l; B /= l; C /= l; D /= l; }
    }

    public Rotation3D Invert() {
      var n = A * A + B * B + C * C + D * D;
      return new Rotation3D(-A / n, -B / n, -C / n, D / n);
    }

    /// <summary>Rotation about X, then about the turned Y, then the turned Z, in radians.</summary>
    public static Rotation3D CreateFromEulerAngles(double x, double y, double z) {
      double cx = Math.Cos(x / 2), sx = Math.Sin(x / 2), cy = Math.Cos(y / 2), sy = Math.Sin(y / 2),
        cz = Math.Cos(z / 2), sz = Math.Sin(z / 2);
      return new Rotation3D(sx * cy * cz + cx * sy * sz, cx * sy * cz - sx * cy * sz,
        cx * cy * sz + sx * sy * cz, cx * cy * cz - sx * sy * sz);
    }

    /// <summary>Inverse of CreateFromEulerAngles: (X, Y, Z) in radians.</summary>
    public Vector3D ToEulerAngles() {
      return new Vector3D(
        Math.Atan2(2 * (A * D - B * C), 1 - 2 * (A * A + B * B)),
        Math.Asin(Math.Max(-1, Math.Min(1, 2 * (A * C + B * D)))),
        Math.Atan2(2 * (C * D - A * B), 1 - 2 * (B * B + C * C)));
    }

    internal Vector3D Rotate(Vector3D v) {
      var w = new Vector3D(A, B, C);
      var t = w.Cross(v).Scale(2);
      return v.Add(t.Scale(D)).Add(w.Cross(t));
    }

    /// <summary>The rotation whose local axes X, Y, Z are the given orthonormal world axes.</summary>
    internal static Rotation3D FromAxes(Vector3D x, Vector3D y, Vector3D z) {
      var trace = x.X + y.Y + z.Z;
      if (trace > 0) {
        var s = Math.Sqrt(trace + 1) * 2;
        return new Rotation3D((y.Z - z.Y) / s, (z.X - x.Z) / s, (x.Y - y.X) / s, s / 4);
      }
      if (x.X > y.Y && x.X > z.Z) {
        var s = Math.Sqrt(1 + x.X - y.Y - z.Z) * 2;
        return new Rotation3D(s / 4, (y.X + x.Y) / s, (z.X + x.Z) / s, (y.Z - z.Y) / s);
      }
      if (y.Y > z.Z) {
        var s = Math.Sqrt(1 + y.Y - x.X - z.Z) * 2;
        return new Rotation3D((y.X + x.Y) / s, s / 4, (z.Y + y.Z) / s, (z.X - x.Z) / s);
      }
      var s2 = Math.Sqrt(1 + z.Z - x.X - y.Y) * 2;
      return new Rotation3D((z.X + x.Z) / s2, (z.Y + y.Z) / s2, s2 / 4, (x.Y - y.X) / s2);
    }

    public override string ToString() => $"({A}, {B}, {C}, {D})";
  }
}
