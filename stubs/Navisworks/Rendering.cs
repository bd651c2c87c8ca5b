// Stand-in for the host's (Navisworks) API assembly Autodesk.Navisworks.Api: a plain renderer, not a
// real one. An image shows a plain background and the model's bounding box edges, projected with the
// current viewpoint; render plug-ins draw on it through Graphics.
using System;
using System.Drawing;
using System.Drawing.Drawing2D;

namespace Autodesk.Navisworks.Api {
  static class Renderer {
    const double near = 0.01;

    static Vector3D toCamera(Viewpoint vp, Point3D p) => vp.Rotation.Invert().Rotate(p.Minus(vp.Position));

    static PointF? toPixel(Viewpoint vp, Vector3D c, double width, double height) {
      var half = vp.HeightField / 2;
      if (vp.Projection == ViewpointProjection.Perspective) {
        if (c.Z > -near / 2) return null;
        half = Math.Tan(half) * -c.Z;
      }
      var aspect = width / height;
      return new PointF((float) ((c.X / (half * aspect) + 1) / 2 * width), (float) ((1 - c.Y / half) / 2 * height));
    }

    internal static PointF? project(Viewpoint vp, Point3D p, double width, double height) =>
      toPixel(vp, toCamera(vp, p), width, height);

    /// <summary>The segment a-b in pixels, cut at the near plane of a perspective camera.</summary>
    static PointF[] projectSegment(Viewpoint vp, Point3D a, Point3D b, double width, double height) {
      Vector3D ca = toCamera(vp, a), cb = toCamera(vp, b);
      if (vp.Projection == ViewpointProjection.Perspective) {
        if (ca.Z > -near && cb.Z > -near) return null;
        if (ca.Z > -near) ca = cb.Add(ca.Add(cb.Scale(-1)).Scale((-near - cb.Z) / (ca.Z - cb.Z)));
        if (cb.Z > -near) cb = ca.Add(cb.Add(ca.Scale(-1)).Scale((-near - ca.Z) / (cb.Z - ca.Z)));
      }
      return new[] { toPixel(vp, ca, width, height).Value, toPixel(vp, cb, width, height).Value };
    }

    internal static Bitmap render(Document document, int width, int height) {
      var vp = document.CurrentViewpoint.ToViewpoint();
      var box = document.GetBoundingBox(false);
      var corners = new Point3D[8];
      for (var i = 0; i < 8; i++)
        corners[i] = new Point3D((i & 1) == 0 ? box.Min.X : box.Max.X, (i & 2) == 0 ? box.Min.Y : box.Max.Y, (i & 4) == 0 ? box.Min.Z : box.Max.Z);
      var bitmap = new Bitmap(width, height);
      using (var g = System.Drawing.Graphics.FromImage(bitmap))
      using (var pen = new Pen(System.Drawing.Color.DarkSlateBlue, Math.Max(1, width / 400f))) {
        g.Clear(vp.Lighting == ViewpointLighting.FullLights ? System.Drawing.Color.White : System.Drawing.Color.LightGray);
        for (var i = 0; i < 8; i++)
        for (var bit = 1; bit < 8; bit <<= 1) {
          if ((i & bit) != 0) continue;
          var line = projectSegment(vp, corners[i], corners[i | bit], width, height);
          if (line != null) g.DrawLine(pen, line[0], line[1]);
        }
      }
      return bitmap;
    }
  }

  public class Color {
    internal System.Drawing.Color value;
    public static Color FromByteRGB(byte r, byte g, byte b) => new Color { value = System.Drawing.Color.FromArgb(r, g, b) };
  }

  /// <summary>Draws shapes given in model coordinates onto the image of one view.</summary>
  public class Graphics {
    readonly View view;
    readonly Image image;
    System.Drawing.Color color = System.Drawing.Color.Black;

    public Graphics(View view, Image image) { this.view = view; this.image = image; }

    public void Color(Color color, double alpha) {
      this.color = System.Drawing.Color.FromArgb((int) (255 * alpha), color.value);
    }

    /// <summary>
    /// A cylinder becomes one flat line with round caps whose width is the radius projected at a,
    /// painted over the image with no depth test, not a shaded 3D shape as the host draws it;
    /// nothing is drawn when either end is behind a perspective camera.
    /// </summary>
    public void Cylinder(Point3D a, Point3D b, double radius) {
      PointF? pa = pixel(a), pb = pixel(b);
      var width = pixelRadius(a, radius) * 2;
      if (pa == null || pb == null || width == null) return;
      draw(g => {
        using (var pen = new Pen(color, (float) width.Value) { StartCap = LineCap.Round, EndCap = LineCap.Round })
          g.DrawLine(pen, pa.Value, pb.Value);
      });
    }

    /// <summary>
    /// A sphere becomes a flat filled circle of the radius projected at its centre, at least 1
    /// pixel, painted over everything, whereas the host draws a shaded sphere within the scene.
    /// </summary>
    public void Sphere(Point3D centre, double radius) {
      var c = pixel(centre);
      var r = pixelRadius(centre, radius);
      if (c == null || r == null) return;
      draw(g => {
        using (var brush = new SolidBrush(color))
          g.FillEllipse(brush, (float) (c.Value.X - r), (float) (c.Value.Y - r), (float) (2 * r), (float) (2 * r));
      });
    }

    Viewpoint viewpoint => view.document.CurrentViewpoint.ToViewpoint();

    PointF? pixel(Point3D p) => Renderer.project(viewpoint, p, image.Width, image.Height);

    double? pixelRadius(Point3D p, double radius) {
      PointF? c = pixel(p), side = pixel(p.Plus(viewpoint.Right.Scale(radius)));
      if (c == null || side == null) return null;
      return Math.Max(1, Math.Abs(side.Value.X - c.Value.X));
    }

    void draw(Action<System.Drawing.Graphics> paint) {
      using (var g = System.Drawing.Graphics.FromImage(image)) {
        g.SmoothingMode = SmoothingMode.AntiAlias;
        paint(g);
      }
    }
  }
}
