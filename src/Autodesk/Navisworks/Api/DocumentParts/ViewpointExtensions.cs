/*
 * Renders the active document's current viewpoint to PNG files, mainly as six square cube faces
 * taken from one camera position. Every change to the current viewpoint goes through editViaCopy,
 * which edits a detached copy and writes it back with CopyFrom. createCubemapImages applies the
 * render style once and then, for each face, sets a rotation and saves. saveAsImage first copies
 * the current viewpoint into the active view, then renders a bitmap from that view and writes it
 * as PNG, creating the target folder as needed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using Autodesk.Navisworks.Api;
using com.zenterio;

namespace Autodesk.Navisworks.Api.DocumentParts {
  public static class ViewpointExtensions {
    
    /// <summary>
    /// Generate images in same look as for 360 view
    /// </summary>
    public static List<string> createCubemapImages(this DocumentCurrentViewpoint self,
      DirectoryInfo expFolder, string imgPrefix = null, int pixelSize = 2048) {
      // Applied once before any rotation: later setRotation calls replace only the rotation on a
      // fresh copy, so projection, lighting, camera mode and field height carry over to all six
      // faces.
      self.switchToDefaultViewpointRenderStyle();


      var result = new List<string>();
      // The vector holds degrees; eulerDegreesToRotation converts each component to radians before
      // building the rotation.
      self.setRotation(new Vector3D(0, 90, 90).eulerDegreesToRotation());
      // A null imgPrefix concatenates as an empty string, so the name becomes "1-right-", and
      // SaveToPng stores it as "1-right-.png".
      result.Add(self.saveAsImage(expFolder.getChild(imgPrefix + "1-right-"), pixelSize));

      self.setRotation(new Vector3D(0, -90, -90).eulerDegreesToRotation());
      result.Add(self.saveAsImage(expFolder.getChild(imgPrefix + "2-left-"), pixelSize));

      self.setRotation(new Vector3D(-180, 0, -180).eulerDegreesToRotation());
      result.Add(self.saveAsImage(expFolder.getChild(imgPrefix + "3-top-"), pixelSize));

      self.setRotation(new Vector3D(0, 0, -180).eulerDegreesToRotation());
      result.Add(self.saveAsImage(expFolder.getChild(imgPrefix + "4-bottom-"), pixelSize));

      self.setRotation(new Vector3D(-90, 0, -180).eulerDegreesToRotation());
      result.Add(self.saveAsImage(expFolder.getChild(imgPrefix + "5-front-"), pixelSize));

      self.setRotation(new Vector3D(90, 0, 0).eulerDegreesToRotation());
      result.Add(self.saveAsImage(expFolder.getChild(imgPrefix + "6-back-"), pixelSize));

      // Paths come back in capture order: right, left, top, bottom, front, back.
      return result;
    }

    /// <summary>
    /// Hides Sectioning, hides clipping planes, renders as perspective view
    /// </summary>
    public static void switchToDefaultViewpointRenderStyle(this DocumentCurrentViewpoint self) {
      self.editViaCopy(viewPoint => {
        viewPoint.Projection = ViewpointProjection.Perspective;
        // When the setting is off, the copy keeps whatever lighting the viewpoint already had.
        if (HbNavisworksAppManager.instance().GetUserSettings().alwaysUseFullLights) {
          viewPoint.Lighting = ViewpointLighting.FullLights;
        }
        // Use ground on for normal perspective views to keep it similar to the 360 views
        viewPoint.ViewerCameraMode = CameraMode.WalkMode;
        // 90 degrees is converted to radians before it is stored.
        viewPoint.HeightField = Angles.DegToRad(90);
      });
    }

    /// <summary>
    /// Self-CopyFrom does not work, as it does a Navisworks auto-refresh after CopyFrom 
    /// </summary>
    public static void editViaCopy(this DocumentCurrentViewpoint self, Action<Viewpoint> editCallback) {
      // The callback edits only this copy; nothing reaches the document until CopyFrom, so if the
      // callback throws, the current viewpoint stays unchanged.
      var copyOfViewPointToEdit = self.CreateCopy();
      editCallback.Invoke(copyOfViewPointToEdit);
      self.CopyFrom(copyOfViewPointToEdit);
    }

    public static void setRotation(this DocumentCurrentViewpoint self, Rotation3D newRotation) {
      self.editViaCopy(viewPoint => { viewPoint.Rotation = newRotation; });
    }

    public static void setProjectionMode(this DocumentCurrentViewpoint self, ViewpointProjection projectionMode) {
      self.editViaCopy(viewPoint => { viewPoint.Projection = projectionMode; });
    }

    /// <summary>
    /// Generate Image based on current Navisworks view
    /// </summary>
    public static string saveAsImage(this DocumentCurrentViewpoint viewPoint, FileInfo filePath, int pixelSize) {
      // Uses pixelSize for both width and height, so the image is always square.
      return viewPoint.saveAsImage(filePath, pixelSize, pixelSize);
    }

    /// <summary>
    /// Generate Image based on current Navisworks view
    /// </summary>
    public static string saveAsImage(
      this DocumentCurrentViewpoint viewPoint,
      FileInfo filePath,
      int pixelWidth,
      int pixelHeight) {
      // showInActiveView must run first so the render reflects the current viewpoint; the using
      // block disposes the bitmap once it has been saved.
      using (var image = viewPoint
        .showInActiveView()
        .GenerateImage(ImageGenerationStyle.Scene, pixelWidth, pixelHeight, true)) {
        return image.SaveToPng(filePath);
      }
    }

    /// <summary>
    /// Visits rendered 360 view
    /// </summary>
    public static View showInActiveView(this DocumentCurrentViewpoint self) {
      return self.ToViewpoint().showInActiveView();
    }

    /// <summary>
    /// Visits viewPoint without saving viewPoint change of active view
    /// </summary>
    public static View showInActiveView(this Viewpoint self) {
      var activeView = Application.ActiveDocument.ActiveView;
      // Returns the same active view it updated, so a caller can chain the image generation.
      activeView.CopyViewpointFrom(self, ViewChange.View);
      return activeView;
    }

    static string SaveToPng(this Bitmap self, FileInfo filePath) {
      // Creates the target folder first so the save cannot fail on a missing directory.
      filePath.parent().Create();
      var fullImgPath = filePath.fullPath();
      // The check ignores case: "a.PNG" is kept, "a" becomes "a.png", and "a.jpg" becomes
      // "a.jpg.png".
      if (!fullImgPath.ToLower().EndsWith(".png")) {
        fullImgPath += ".png";
      }

      self.Save(fullImgPath, System.Drawing.Imaging.ImageFormat.Png);
      return fullImgPath;
    }
  }
}
