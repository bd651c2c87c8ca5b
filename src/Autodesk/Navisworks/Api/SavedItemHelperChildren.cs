namespace Autodesk.Navisworks.Api {
  public static partial class SavedItemHelper {
    /// <summary>
    /// Direct child of type T with that display name, or null
    /// </summary>
    public static T getChildByDisplayName<T>(this GroupItem self, string displayName) where T : SavedItem {
      foreach (SavedItem child in self.Children) {
        if (child is T && child.DisplayName == displayName) {
          return (T) child;
        }
      }

      return null;
    }
  }
}
