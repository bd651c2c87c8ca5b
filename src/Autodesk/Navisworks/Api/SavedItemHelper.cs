using System;
using System.Collections.Generic;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.DocumentParts;
using com.zenterio;

namespace Autodesk.Navisworks.Api {
  public static partial class SavedItemHelper {
    
    /// <summary>
    /// returns root folder if already exists
    /// </summary>
    public static FolderItem getOrAddRootFolder(string folderName) {
      return getRootFolder().getOrAddChildFolder(folderName);
    }
   
    /// <summary>
    /// returns child if already exists
    /// </summary>
    public static FolderItem getOrAddChildFolder(this FolderItem self, string childFolderName) {
      // Looks only at direct children, so the same name may still exist elsewhere in the tree.
      var child = self.getChildByDisplayName<FolderItem>(childFolderName);
      if (child != null) {
        return child;
      }

      child = new FolderItem{DisplayName = childFolderName};
      // The registered copy is used, because a fresh FolderItem has no parent until it is stored.
      return self.addChild(child.addToSavedViewPointsIfNeeded());
    }

    /// <summary>
    /// Warning: view point state changes!
    /// </summary>
    public static T addChild<T>(this GroupItem self, T child) where T : SavedItem {
      child = child.addToSavedViewPointsIfNeeded();
      child.MoveTo(self);
      return child;
    }

    /// <summary>
    /// Warning: view point state changes!
    /// </summary>
   public static bool MoveTo<T>(this T self, GroupItem newParent) where T : SavedItem {
      try {
        var oldParent = self.ParentV2();
        // Moving to the current parent is a no-op and returns false.
        if (oldParent == newParent) {
          return false;  
        }
        
        var oldIndex = oldParent.Children.IndexOf(self);
        // Index equal to Count appends the item as the last child.
        var newIndex = newParent.Children.Count;
        Application.ActiveDocument.SavedViewpoints.Move(oldParent, oldIndex, newParent, newIndex);
        return true;
      } catch (Exception e) {
        e.printStacktraceToRollbar();
      }
      return false;  
    }
    
    /// <summary>
    /// Use this method over Application.ActiveDocument.SavedViewpoints.AddCopy(SavedItem) because:
    /// - complex types like View 360 can not be saved directly 
    /// - main advantage: it returns the stored copy of the item > the object with all properties > like a parent after saving
    /// </summary>
    static T addToSavedViewPointsIfNeeded<T>(this T self) where T : SavedItem {
      if (self.isAlreadyRegisteredInSavedViewpoints()) {
        return self;
      }
      
      // AddCopy stores a copy, so self stays unregistered; the stored copy is looked up below.
      Application.ActiveDocument.SavedViewpoints.AddCopy(self);

      try {
        // Finds the copy by display name among root children only; with duplicate names another
        // item may be returned, and when nothing is found the unregistered original is kept.
        var savedChild = getRootOfAllSavedViews().getChildByDisplayName<T>(self.DisplayName);
        if (savedChild != null) {
          self = savedChild;
        }
      } catch (Exception) {}

      return self;
    }

    static bool isAlreadyRegisteredInSavedViewpoints<T>(this T self) where T : SavedItem {
      if (self == getRootOfAllSavedViews()) {
        return true;
      }
      
      // A parentless item is checked against the root's children.
      return self.ParentV2().Children.IndexOf(self) >= 0;
    }

    /// <summary>
    /// If Parent is null, return root
    /// </summary>
    public static GroupItem ParentV2(this SavedItem self) {
      var parent = self.Parent;
      if (parent == null) {
        parent = getRootOfAllSavedViews();
      }

      return parent;
    }

    static FolderItem getRootOfAllSavedViews() {
      return Application.ActiveDocument.SavedViewpoints.RootItem;
    }
    
    /// <summary>
    /// Saves the current view in the default render style as a new viewpoint
    /// </summary>
    public static SavedViewpoint newViewpoint(string waypointName) {
      var currentViewPoint = Application.ActiveDocument.CurrentViewpoint;
      // Changes the live current view before the snapshot is taken.
      currentViewPoint.switchToDefaultViewpointRenderStyle();
      return currentViewPoint.ToViewpoint().saveToViewPoints(waypointName);
    }

    /// <summary>
    /// Each 360 photo should have a unique Guid. Otherwise no upload of photos
    /// </summary>
    public static SavedViewpoint saveToViewPoints(
      this Viewpoint vp,
      string waypointName,
      string newGuid = "",
      bool rotatedToTheRight = false) {
      var newSavedViewPoint = new SavedViewpoint(vp) {
        DisplayName = waypointName,
        Guid = isNewGuidNullOrEmpty(newGuid) ? Guid.NewGuid() : new Guid(newGuid)
      };

      if (rotatedToTheRight) {
        rotateViewPointToFaceRightSide(newSavedViewPoint);
      }

      return newSavedViewPoint.addToSavedViewPointsIfNeeded();
    }

    /// <summary>
    /// Modifies entry newSavedViewPoint.Viewpoint
    /// </summary>
    private static void rotateViewPointToFaceRightSide(SavedViewpoint newSavedViewPoint) {
      var lookPointDistance = 1d;
      
      var pos = newSavedViewPoint.Viewpoint.Position;
      // Fixed world direction -X, independent of the saved view's current direction.
      var viewDir = new Vector3D(-1, 0, 0);
      Point3D lookPointOffset = new Point3D(
        pos.X + viewDir.X * lookPointDistance,
        pos.Y + viewDir.Y * lookPointDistance,
        pos.Z + viewDir.Z * lookPointDistance);
      // Keeps the camera where it is and points it at 1 unit along -X, so the view looks toward -X.
      newSavedViewPoint.Viewpoint.PointAt(lookPointOffset);
      newSavedViewPoint.Viewpoint.AlignDirection(viewDir);
      newSavedViewPoint.Viewpoint.AlignUp(new Vector3D(0, 0, 1));
    }

    static Vector3D getViewDir(Viewpoint oVP) {
      var r0 = oVP.Rotation;
      var r1 = MultiplyRotation3D(new Rotation3D(0, 0, -1, 0), r0.Invert());
      var r2 = MultiplyRotation3D(r0, r1);
      var viewDir = new Vector3D(r2.A, r2.B, r2.C);
      viewDir.Normalize();
      return new Vector3D(viewDir.X, viewDir.Y, viewDir.Z);
    }

    static Rotation3D MultiplyRotation3D(Rotation3D r2, Rotation3D r1) {
      var result = new Rotation3D(
        r2.D * r1.A + r2.A * r1.D + r2.B * r1.C - r2.C * r1.B,
        r2.D * r1.B + r2.B * r1.D + r2.C * r1.A - r2.A * r1.C,
        r2.D * r1.C + r2.C * r1.D + r2.A * r1.B - r2.B * r1.A,
        r2.D * r1.D - r2.A * r1.A - r2.B * r1.B - r2.C * r1.C);
      result.Normalize(); 
      return result;
    }

    static bool isNewGuidNullOrEmpty(string newGuid) {
      // Throws FormatException for text that is not a valid Guid.
      return newGuid == null || newGuid == "" || new Guid(newGuid) == new Guid();
    }

    /// <summary>
    /// Will call onNextViewpoint when viewpoint has been changed.
    /// </summary>
    public static void ForEachViewpoint(
      this List<SavedViewpoint> self,
      Action<SavedViewpoint> onNextViewpoint,
      Action onAllViewpointsVisited,
      int i = 0) {
      if (i >= self.Count) {
        // Also runs immediately on an empty list.
        onAllViewpointsVisited.Invoke();
        return;
      }

      var vp = self[i];
      // The callback must wait for the UI to redraw, so iteration continues through
      // CallbackAfterNavisworksUiUpdate instead of a loop.
      vp.showAsCurrentViewpoint();

      new CallbackAfterNavisworksUiUpdate(() => {
        onNextViewpoint.Invoke(vp);
        self.ForEachViewpoint(onNextViewpoint, onAllViewpointsVisited, ++i);
      });
    }

    /// <summary>
    /// Switches the View0 into the state right after needed switchToDefaultViewpointRenderStyle
    /// </summary>
    public static DocumentCurrentViewpoint showAsCurrentViewpoint(
      this SavedViewpoint savedViewPointToSetActive) {
      Application.ActiveDocument.SavedViewpoints.CurrentSavedViewpoint =
        savedViewPointToSetActive;
      var currentViewpoint = Application.ActiveDocument.CurrentViewpoint;
      currentViewpoint.showInActiveView();
      return currentViewpoint;
    }

    /// <summary>
    /// Tried to get this from Navisworks api itself or find an event, but could not find it. 
    /// This hack works currently for upload sorting: relative position by t.i.m.e and probably sheet-360 view order in list on web 
    /// </summary>
    public static bool isProbablyASheet(this SavedViewpoint self) {
      // Name-based guess: "sheet" anywhere or "plan" at the start, compared case-insensitively.
      var title = self.DisplayName.ToLower();
      if (title.Contains("sheet")) {
        return true;
      }

      if (title.StartsWith("plan")) {
        return true;
      }

      return false;
    }

    public static bool isProbablyA360View(this SavedViewpoint self) {
      var title = self.DisplayName.ToLower();

      // Orthographic views are never counted as 360 views, even when the name contains "360".
      if (self.Viewpoint.Projection == ViewpointProjection.Orthographic) {
        return false;
      }

      if (title.Contains("360")) {
        return true;
      }

      return false;
    }

    public static FolderItem getRootFolder() {
      return Application.ActiveDocument.SavedViewpoints.RootItem;
    }

    /// <summary>
    /// finds immediate children and the viewpoints of child groups with at most maxGroupChildren children
    /// </summary>
    public static List<SavedViewpoint> getAllViewPoints(this GroupItem self, int maxGroupChildren = 40) {
      var result = new List<SavedViewpoint>();

      Action<SavedViewpoint> onViewPointFound = x => { result.Add(x); };

      Action<GroupItem> onGroupItemFound =
        f => { f.visitViewPoints(maxGroupChildren, onViewPointFound); };

      // -1 turns off the size limit for the top level; only nested groups are limited.
      self.ForEach(-1, onViewPointFound, onGroupItemFound);

      return result;
    }

    /// <summary>
    /// think hierarchy where each group counts as a list with sheet and/or views 
    /// </summary>
    public static void visitViewPoints(
      this GroupItem self,
      int maxGroupChildren,
      Action<SavedViewpoint> onViewPointFound,
      Action<GroupItem> onGroupItemFound = null) {
      self.ForEach(maxGroupChildren, onViewPointFound, f => {
        if (onGroupItemFound == null) {
          f.visitViewPoints(maxGroupChildren, onViewPointFound);
        } else {
          onGroupItemFound.Invoke(f);
        }
      });
    }

    public static bool isSavedViewItemExists(string viewGUID, int maxGroupChildren = 40) {
      var found = false;
      // Creates the root folder when it does not exist yet, so this check can change the document.
      getOrAddRootFolder("HB 360 Views").ForEach(maxGroupChildren, view => {
          found = found || hasTheSameGuid(viewGUID, view);
        },
        group => {
          group.visitViewPoints(maxGroupChildren, view => {
            found = found || hasTheSameGuid(viewGUID, view);
          });
        });
      return found;
    }

    static bool hasTheSameGuid(string viewGUID, SavedViewpoint view) {
      return view.Guid.ToString() == viewGUID;
    }

    /// <summary>
    /// Dont loop into child with more children than maxGroupChildren
    /// </summary>
    public static void ForEach(
      this GroupItem self,
      int maxGroupChildren,
      Action<SavedViewpoint> viewpointAction,
      Action<GroupItem> folderAction) {
      var children = self.Children;
      // Zero or a negative value means no limit; a group above the limit is skipped entirely, not
      // truncated.
      if (maxGroupChildren > 0 && children.Count > maxGroupChildren) {
        return;
      }

      foreach (SavedItem child in children) {
        var childFolderItem = child as GroupItem;
        if (childFolderItem != null) {
          folderAction.InvokeIfNotNull(childFolderItem);
          continue;
        }

        var childView = child as SavedViewpoint;
        if (childView != null) {
          viewpointAction.InvokeIfNotNull(childView);
        }
      }
    }

    public static bool isAnimationGroup(this GroupItem self) {
      return self is SavedViewpointAnimation;
    }

    public static Point2D getRelative2dPosOf(this View self, SavedViewpoint view360) {
      try {
        var p = view360.Viewpoint.Position;
        var projectionResult = self.ProjectPointV2(p);
        if (projectionResult == null) {
          return null;
        }

        // Example: pixel (512, 384) in a 1024x768 view gives (0.5, 0.5); values outside 0..1 lie
        // off screen and return null.
        var rx = ((double) projectionResult.X) / self.Width;
        var ry = ((double) projectionResult.Y) / self.Height;

        if (rx < 0 || rx > 1) {
          return null;
        }

        if (ry < 0 || ry > 1) {
          return null;
        }

        return new Point2D(rx, ry);
      } catch (Exception e) {
        e.printStacktraceToRollbar();
      }

      return null;
    }

    /// <summary>
    /// Same as getRelative2dPosOf, but returns a Vector2d instead of the api class
    /// </summary>
    public static Vector2d getRelative2dPosOfV2(this View self, SavedViewpoint view360) {
      try {
        var p = view360.Viewpoint.Position;
        var projectionResult = self.ProjectPointV2(p);
        if (projectionResult == null) {
          return null;
        }

        var rx = ((double) projectionResult.X) / self.Width;
        var ry = ((double) projectionResult.Y) / self.Height;


        if (rx < 0 || rx > 1) {
          return null;
        }

        if (ry < 0 || ry > 1) {
          return null;
        }

        return new Vector2d(rx, ry);
      } catch (Exception e) {
        e.printStacktraceToRollbar();
      }

      return null;
    }

    public static ProjectionResult ProjectPointV2(
      this View self,
      Point3D worldPosOfViewPoint,
      bool ignoreClipping = false) {
      var projectionResult = self.ProjectPoint(worldPosOfViewPoint, true, true);
      // Fallbacks loosen one flag at a time, then both; they run only when ignoreClipping is set.
      if (projectionResult == null && ignoreClipping) {
        projectionResult = self.ProjectPoint(worldPosOfViewPoint, false, true);
        if (projectionResult != null) {
          return projectionResult;
        }

        projectionResult = self.ProjectPoint(worldPosOfViewPoint, true, false);
        if (projectionResult != null) {
          return projectionResult;
        }

        projectionResult = self.ProjectPoint(worldPosOfViewPoint, false, false);
      }

      return projectionResult;
    }
  }
}
