/*
 * Render plugin that draws a fixed scene on every render call: a blue cylinder of radius 10 from
 * the origin up to z = 10, and a grey sphere of radius 10 centred at (20, 20, 0).
 */
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;

namespace com.zenterio.tests
{
    [Plugin("ExampleRenderPlugin", "OBDEMEX")]
    public class ExampleRenderPlugin : RenderPlugin
    {
        public override void Render(View view, Graphics graphics)
        {
            var bluePenColor = Color.FromByteRGB(0, 0, 255);

            // The colour is set before each shape so that it applies to the shape drawn next. The
            // second argument, 1, is the alpha.
            graphics.Color(bluePenColor, 1);
            var basePoint = new Point3D(0, 0, 0);
            var endPoint = new Point3D(0, 0, 10);
            graphics.Cylinder(basePoint, endPoint, 10);

            var greyColor = Color.FromByteRGB(128, 128, 128);
            graphics.Color(greyColor, 1);
            var spherePos = new Point3D(20, 20, 0);
            graphics.Sphere(spherePos, 10);

        }
    }
}
