using Autodesk.Navisworks.Api;
using com.zenterio;

namespace Autodesk.Navisworks.Api {
  /// <summary>
  /// Missing methods
  /// </summary>
  public static class MathExtensions {
    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Rotation3D withNewA(this Rotation3D self, double newA) {
      return new Rotation3D(newA, self.B, self.C, self.D);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Rotation3D withNewB(this Rotation3D self, double newB) {
      return new Rotation3D(self.A, newB, self.C, self.D);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Rotation3D withNewC(this Rotation3D self, double newC) {
      return new Rotation3D(self.A, self.B, newC, self.D);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Rotation3D withNewD(this Rotation3D self, double newD) {
      return new Rotation3D(self.A, self.B, self.C, newD);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Vector3D withNewX(this Vector3D self, double newX) {
      return new Vector3D(newX, self.Y, self.Z);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Vector3D withNewY(this Vector3D self, double newY) {
      return new Vector3D(self.X, newY, self.Z);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static Vector3D withNewZ(this Vector3D self, double newZ) {
      return new Vector3D(self.X, self.Y, newZ);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static UnitVector3D withNewX(this UnitVector3D self, double newX) {
      return new UnitVector3D(newX, self.Y, self.Z);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static UnitVector3D withNewY(this UnitVector3D self, double newY) {
      return new UnitVector3D(self.X, newY, self.Z);
    }

    /// <summary>
    /// Missing method withNew* based on withNew* of UnitVector3D
    /// </summary>
    public static UnitVector3D withNewZ(this UnitVector3D self, double newZ) {
      return new UnitVector3D(self.X, self.Y, newZ);
    }
    
    /// <summary>
    /// ToEulerDegrees result is wrong by order of two
    /// </summary>
    public static Vector3D ToEulerDegreesV2(this Rotation3D self) {
      // Converts each radian angle to degrees; the axis order is passed through as ToEulerAngles
      // returns it.
      var rot = self.ToEulerAngles();
      return new Vector3D(Angles.RadToDegree(rot.X), Angles.RadToDegree(rot.Y), Angles.RadToDegree(rot.Z));
    }
    
    /// <summary>
    /// ToEulerAngles wants rad, but returns degrees
    /// </summary>
    public static Rotation3D eulerDegreesToRotation(this Vector3D self) {
      // Inverse of ToEulerDegreesV2: degrees in, radians handed to the API.
      return Rotation3D.CreateFromEulerAngles(Angles.DegToRad(self.X), Angles.DegToRad(self.Y), Angles.DegToRad(self.Z));
    }
    
    /// <summary>
    /// Round values
    /// </summary>
    public static Vector3D Rounded(this Vector3D v, int d = 2) {
      // Example with d = 2: (1.23456, -0.005, 7) becomes (1.23, -0.0, 7).
      return new Vector3D(System.Math.Round(v.X, d), System.Math.Round(v.Y, d), System.Math.Round(v.Z, d));
    }

    /// <summary>
    /// Does one line V.ToString does not
    /// </summary>
    public static string ToStringV2(this Vector3D v) {
      // Rounds to two decimals first so the text stays short, e.g. "(1.23, 4.5, 0)".
      var r = v.Rounded();
      return "(" + r.X +", " + r.Y + ", " + r.Z + ")";
    }

    public static Rotation3D Multiply(this Rotation3D self, Rotation3D b) {
      // Hamilton product self * b, with A, B, C as the vector part and D as the scalar part; the
      // order of the operands matters.
      var result = new Rotation3D(
        self.D * b.A + self.A * b.D + self.B * b.C - self.C * b.B,
        self.D * b.B + self.B * b.D + self.C * b.A - self.A * b.C,
        self.D * b.C + self.C * b.D + self.A * b.B - self.B * b.A,
        self.D * b.D - self.A * b.A - self.B * b.B - self.C * b.C);
      // Normalizing keeps rounding drift from building up over repeated multiplications.
      result.Normalize();
      return result;
    }

    public static Vector3D getViewDirection(this Rotation3D self) {
      // Rotates the -Z axis (pure quaternion 0, 0, -1, 0) by self, giving the camera's forward
      // direction in world space.
      var r1 = Multiply(new Rotation3D(0, 0, -1, 0), self.Invert());
      var r2 = Multiply(self, r1);
      var viewDir = new Vector3D(r2.A, r2.B, r2.C);
      viewDir.Normalize();
      return new Vector3D(viewDir.X, viewDir.Y, viewDir.Z);
    }


  }
}
