// Stand-in for the host's (Navisworks) API assembly Autodesk.Navisworks.Api: application, document,
// viewpoints and the saved viewpoint tree. Not the real host; it keeps the state a plug-in reads and
// changes, and reads a model file (JSON: units, bounding box, saved viewpoint tree).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Navisworks.Api.ApplicationParts;
using Autodesk.Navisworks.Api.DocumentParts;
using Autodesk.Navisworks.Api.Interop;
using Newtonsoft.Json.Linq;

namespace Autodesk.Navisworks.Api {
  public enum Units { Meters, Centimeters, Feet, Inches, Kilometers, Microinches, Micrometers, Miles, Millimeters, Mils, Yards }
  public enum ViewpointProjection { Perspective, Orthographic }
  public enum ViewpointLighting { Headlight, FullLights }
  public enum CameraMode { Examine, WalkMode }
  public enum ImageGenerationStyle { Scene }
  public enum ViewChange { View }

  public class ApplicationVersion {
    /// <summary>
    /// The product name and version numbers are fixed values in this stub, whereas the host reports
    /// its own product name and build.
    /// </summary>
    public string RuntimeProductName = "Roamer";
    public int Build = 1, ApiMajor = 1, ApiMinor = 0;
  }

  public class Progress {
    public bool Update(double fraction) => true;
    public void BeginSubOperation(double fraction, string text) { }
    public void EndSubOperation() { }
  }

  public static class Application {
    public static Document ActiveDocument { get; } = new Document();
    public static ApplicationPlugins Plugins { get; } = new ApplicationPlugins();
    public static ApplicationVersion Version { get; } = new ApplicationVersion();

    /// <summary>Raised when the WinForms message loop goes idle.</summary>
    public static event EventHandler Idle {
      add { System.Windows.Forms.Application.Idle += value; }
      remove { System.Windows.Forms.Application.Idle -= value; }
    }

    public static void EndProgress() { }
  }

  public class Viewpoint {
    public Point3D Position { get; set; } = new Point3D(0, 0, 0);
    public Rotation3D Rotation { get; set; } = new Rotation3D(0, 0, 0, 1);
    public ViewpointProjection Projection { get; set; }
    /// <summary>Perspective: vertical field of view in radians; orthographic: view height.</summary>
    public double HeightField { get; set; } = Math.PI / 3;
    public ViewpointLighting Lighting { get; set; }
    public CameraMode ViewerCameraMode { get; set; }
    public LcOaClipPlaneSet InternalClipPlanes { get; set; }

    public Viewpoint CreateCopy() {
      var copy = (Viewpoint) MemberwiseClone();
      copy.Rotation = new Rotation3D(Rotation.A, Rotation.B, Rotation.C, Rotation.D);
      return copy;
    }

    internal Vector3D Direction => Rotation.Rotate(new Vector3D(0, 0, -1));
    internal Vector3D Up => Rotation.Rotate(new Vector3D(0, 1, 0));
    internal Vector3D Right => Rotation.Rotate(new Vector3D(1, 0, 0));

    public void PointAt(Point3D target) => align(target.Minus(Position), Up);
    public void AlignDirection(Vector3D direction) => align(direction, Up);
    public void AlignUp(Vector3D up) => align(Direction, up);

    void align(Vector3D direction, Vector3D up) {
      var f = new Vector3D(direction.X, direction.Y, direction.Z);
      f.Normalize();
      var right = f.Cross(up);
      if (right.Length < 1e-9) right = f.Cross(new Vector3D(0, 1, 0));
      if (right.Length < 1e-9) right = f.Cross(new Vector3D(1, 0, 0));
      right.Normalize();
      Rotation = Rotation3D.FromAxes(right, right.Cross(f), f.Scale(-1));
    }
  }

  public abstract class SavedItem {
    public string DisplayName { get; set; }
    public Guid Guid { get; set; }
    public GroupItem Parent { get; internal set; }
    internal abstract SavedItem Copy();
  }

  public class GroupItem : SavedItem {
    public List<SavedItem> Children { get; } = new List<SavedItem>();

    internal override SavedItem Copy() {
      var copy = (GroupItem) Activator.CreateInstance(GetType());
      copy.DisplayName = DisplayName;
      copy.Guid = Guid;
      foreach (var child in Children) copy.add(child.Copy());
      return copy;
    }

    internal void add(SavedItem child, int index = int.MaxValue) {
      Children.Insert(Math.Min(index, Children.Count), child);
      child.Parent = this;
    }
  }

  public class FolderItem : GroupItem { }

  public class SavedViewpointAnimation : GroupItem { }

  public class SavedViewpoint : SavedItem {
    public SavedViewpoint(Viewpoint viewpoint) { Viewpoint = viewpoint.CreateCopy(); }
    public Viewpoint Viewpoint { get; }
    internal override SavedItem Copy() => new SavedViewpoint(Viewpoint) { DisplayName = DisplayName, Guid = Guid };
  }

  public class View {
    internal readonly Document document;
    internal View(Document document) { this.document = document; }
    /// <summary>
    /// The view size is fixed at 800 by 600 pixels in this stub, while the host reports the size of
    /// its actual view, which changes as its window is resized.
    /// </summary>
    public int Width => 800;
    public int Height => 600;

    public void CopyViewpointFrom(Viewpoint viewpoint, ViewChange change) => document.CurrentViewpoint.CopyFrom(viewpoint);

    /// <summary>View pixels of p seen from the current viewpoint (origin top left); null behind the camera.</summary>
    public ProjectionResult ProjectPoint(Point3D p, bool clip, bool cull) {
      var pixel = Renderer.project(document.CurrentViewpoint.ToViewpoint(), p, Width, Height);
      return pixel == null ? null : new ProjectionResult { X = pixel.Value.X, Y = pixel.Value.Y };
    }

    /// <summary>
    /// The style and the transparent background flag are ignored, and the image shows only a plain
    /// background with the bounding box edges, not a rendering of the model as the host produces.
    /// </summary>
    public System.Drawing.Bitmap GenerateImage(ImageGenerationStyle style, int width, int height, bool transparentBackground) =>
      Renderer.render(document, width, height);
  }

  public class Document {
    public Document() {
      CurrentViewpoint = new DocumentCurrentViewpoint();
      ActiveView = new View(this);
      SavedViewpoints = new DocumentSavedViewpoints(this);
    }

    public DocumentCurrentViewpoint CurrentViewpoint { get; }
    public View ActiveView { get; }
    public DocumentSavedViewpoints SavedViewpoints { get; }
    public Units Units { get; private set; }
    BoundingBox3D boundingBox = new BoundingBox3D { Min = new Point3D(0, 0, 0), Max = new Point3D(0, 0, 0) };

    /// <summary>
    /// The ignoreHidden flag is ignored, and the box is always the one read from the model file,
    /// whereas the host computes it from the model's items and can leave hidden ones out.
    /// </summary>
    public BoundingBox3D GetBoundingBox(bool ignoreHidden) => boundingBox;

    /// <summary>Reads a model file; the first saved viewpoint becomes the current one.</summary>
    public void OpenFile(string path) {
      // Only the JSON layout this stub defines is read (units, boundingBox, savedViewpoints), not
      // the host's model formats; a missing boundingBox throws a NullReferenceException, while
      // missing units default to meters.
      var model = JObject.Parse(File.ReadAllText(path));
      Units = (Units) Enum.Parse(typeof(Units), (string) model["units"] ?? "Meters");
      boundingBox = new BoundingBox3D { Min = point(model["boundingBox"]["min"]), Max = point(model["boundingBox"]["max"]) };
      SavedViewpoints.RootItem.Children.Clear();
      foreach (var item in model["savedViewpoints"] ?? new JArray()) SavedViewpoints.RootItem.add(read(item));
      var first = firstViewpoint(SavedViewpoints.RootItem);
      if (first != null) CurrentViewpoint.CopyFrom(first.Viewpoint);
    }

    static Point3D point(JToken t) => new Point3D((double) t[0], (double) t[1], (double) t[2]);

    static SavedItem read(JToken item) {
      if (item["children"] != null) {
        var folder = new FolderItem { DisplayName = (string) item["folder"] };
        foreach (var child in item["children"]) folder.add(read(child));
        return folder;
      }
      var vp = new Viewpoint {
        Position = point(item["position"]),
        Projection = (ViewpointProjection) Enum.Parse(typeof(ViewpointProjection), (string) item["projection"] ?? "Perspective"),
        HeightField = (double?) item["heightField"] ?? Math.PI / 2
      };
      var r = item["rotation"];
      if (r != null) vp.Rotation = new Rotation3D((double) r[0], (double) r[1], (double) r[2], (double) r[3]);
      else {
        vp.AlignDirection(point(item["look"]).Minus(new Point3D(0, 0, 0)));
        vp.AlignUp(new Vector3D(0, 0, 1));
      }
      return new SavedViewpoint(vp) { DisplayName = (string) item["name"], Guid = item["guid"] != null ? new Guid((string) item["guid"]) : Guid.NewGuid() };
    }

    static SavedViewpoint firstViewpoint(GroupItem group) =>
      group.Children.Select(c => c as SavedViewpoint ?? (c is GroupItem g ? firstViewpoint(g) : null)).FirstOrDefault(v => v != null);
  }
}

namespace Autodesk.Navisworks.Api.DocumentParts {
  public class DocumentCurrentViewpoint {
    Viewpoint current = new Viewpoint();
    public Viewpoint CreateCopy() => current.CreateCopy();
    public Viewpoint ToViewpoint() => current.CreateCopy();
    public void CopyFrom(Viewpoint viewpoint) { current = viewpoint.CreateCopy(); }
  }

  public class DocumentSavedViewpoints {
    readonly Document document;
    SavedItem currentSaved;
    internal DocumentSavedViewpoints(Document document) { this.document = document; }

    public FolderItem RootItem { get; } = new FolderItem { DisplayName = "Saved Viewpoints" };

    /// <summary>Adds a copy of item as the last child of the root.</summary>
    public void AddCopy(SavedItem item) => RootItem.add(item.Copy());

    public void Move(GroupItem oldParent, int oldIndex, GroupItem newParent, int newIndex) {
      var item = oldParent.Children[oldIndex];
      oldParent.Children.RemoveAt(oldIndex);
      newParent.add(item, newIndex);
    }

    /// <summary>Setting a saved viewpoint makes its viewpoint the current one.</summary>
    public SavedItem CurrentSavedViewpoint {
      get => currentSaved;
      set {
        currentSaved = value;
        if (value is SavedViewpoint saved) document.CurrentViewpoint.CopyFrom(saved.Viewpoint);
      }
    }
  }
}

namespace Autodesk.Navisworks.Api.Interop {
  public enum LcOaClipPlaneAlignment { taNone, taTopAligned }

  public class LcOaClipPlane {
    public LcOaClipPlaneAlignment Alignment;
    public LcOaClipPlaneAlignment GetAlignment() => Alignment;
  }

  public class LcOaClipPlaneSet {
    public LcOaClipPlane CurrentPlane;
    public LcOaClipPlane GetCurrentPlane() => CurrentPlane;
  }
}

// Namespaces the plug-in imports; it uses no type of them.
namespace Autodesk.Navisworks.Api.Automation { public class NavisworksAutomation { } }
namespace Autodesk.Navisworks.Api.Controls { public class ViewControl { } }
namespace Autodesk.Navisworks.Api.Presenter { public class PresenterMaterial { } }
namespace Autodesk.Navisworks.Api.Interop.ComApi { public class ComApiBridge { } }
