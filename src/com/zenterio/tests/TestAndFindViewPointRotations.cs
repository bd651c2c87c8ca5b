/*
 * Builds a test window that shows the current camera rotation as three Euler angle fields in
 * degrees. Each edit converts the angles back into a rotation kept in a local variable. A button
 * then applies that rotation to the current viewpoint and saves an image from it. The camera
 * changes only when the button is pressed, not while the fields are edited.
 */
using System;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.DocumentParts;
using Autodesk.Navisworks.Api.Interop.ComApi;

namespace com.zenterio.tests
{
    public static class TestAndFindViewPointRotations
    {
        /// <summary>
        /// Public entry point. It creates the form and a vertical panel with a heading, lets the
        /// overload below fill the panel, and then shows the form.
        /// </summary>
        public static void testCamRotation()
        {
            var form = new Form();
            var ui = form.addVerticalPanel(4, 4);
            ui.addLabel("Find the correct rotation test ui", fontSizeMultiplier: 1.2f);
            testCamRotation(ui);
            form.showInNewWindow(false);
        }

        /// <summary>
        /// Each field replaces one component of rot, keeping the other fields' edits, and passes
        /// the result to onUpdate.
        /// </summary>
        private static void newQuaternionInputUi(FlowLayoutPanel self, string name, Rotation3D rot, Action<Rotation3D> onUpdate)
        {
            // The label keeps the value rot had when the UI was built, even though later edits
            // reassign rot.
            self.addLabel($"{name}-Rotation3D (initial value was: {rot})", fontSizeMultiplier:1.0f);
            var hor = self.addHorizontalPanel(xPadding: 4, yPadding: 4);
            int width = 300;
            hor.addNumberInput(rot.A, (newVal) => { 
                onUpdate(rot = rot.withNewA(newVal));
                return true; }).Width = width;
            hor.addNumberInput(rot.B, (newVal) => { 
                onUpdate(rot = rot.withNewB(newVal));
                return true; }).Width = width;
            hor.addNumberInput(rot.C, (newVal) => { 
                onUpdate(rot = rot.withNewC(newVal));
                return true; }).Width = width;
            hor.addNumberInput(rot.D, (newVal) => { 
                onUpdate(rot = rot.withNewD(newVal));
                return true; }).Width = width;
        }
        
        /// <summary>
        /// Works like the rotation input but for three components. Each field replaces X, Y or Z of
        /// vector, keeping the other fields' edits.
        /// </summary>
        private static void newVectorInputUi(FlowLayoutPanel self, string name, Vector3D vector, Action<Vector3D> onUpdate)
        {
            // The label shows the starting vector, which later edits to vector do not change.
            self.addLabel($"{name}-Vector (initial value was: {vector.ToStringV2()})", fontSizeMultiplier:1.0f);
            var hor = self.addHorizontalPanel(xPadding: 4, yPadding: 4);
            int width = 300;
            hor.addNumberInput(vector.X, (newVal) => { 
                onUpdate(vector = vector.withNewX(newVal));
                return true; }).Width = width;
            hor.addNumberInput(vector.Y, (newVal) => { 
                onUpdate(vector = vector.withNewY(newVal));
                return true;}).Width = width;
            hor.addNumberInput(vector.Z, (newVal) => { 
                onUpdate(vector = vector.withNewZ(newVal));
                return true;}).Width = width;
        }
        
        private static void testCamRotation(FlowLayoutPanel self)
        {
            // v stays referenced so the button can rotate the same current viewpoint later.
            // rotQuat starts from the rotation that viewpoint has when the UI is built.
            var doc = Autodesk.Navisworks.Api.Application.ActiveDocument;
            var v = doc.CurrentViewpoint;
            var currentViewpoint = v.ToViewpoint();
            var rotQuat = currentViewpoint.Rotation;

            // Edits only replace rotQuat, the local that the button reads.
            newVectorInputUi(self, "rot euler angles", rotQuat.ToEulerDegreesV2(), (eulerDegrees) => {
                rotQuat = eulerDegrees.eulerDegreesToRotation();
            });

            // Each press applies the latest rotQuat and saves an image named TestImage1 at size
            // 1024 into the folder of the DLL.
            self.addButton("Rotate camera", (b) => {
                v.setRotation(rotQuat);
                var dir = IO.getDllFolder();
                v.saveAsImage(dir.getChild("TestImage1"), 1024);

            });
        }
    }
}
