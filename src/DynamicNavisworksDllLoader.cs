/*
 * Runs a Navisworks add-in plugin from a DLL path, but only in debug builds. It finds the plugin
 * by id or registers the DLL, loads the plugin if needed, and executes it with the caller's
 * parameters plus a marker string. The marker stops the plugin from loading itself again: a call
 * whose parameters already contain the marker returns false at once. The method returns true only
 * after an execution, with returnCode set to that execution's result.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using com.zenterio;
using Autodesk.Navisworks.Api.ApplicationParts;
using Autodesk.Navisworks.Api.Plugins;

/// <summary>
/// Loads a DLL fast instead of FindPlugin(id).LoadedPlugin
/// 
/// Also allows loading V1 DLL via V2 DLL
/// </summary>
public static class DynamicNavisworksDllLoader {
  
  /// <summary>
  /// Can throw no exceptions
  /// </summary>
  public static bool loadDynamicDllIfNeeded(this Plugin self, string pluginId, string pluginDllFilePath, string[] parameters, out int returnCode) {
    // -2 is left in place on every path that returns false.
    returnCode = -2;
    if (!DebugBuild.isDebugBuild) {
      return false;
    }

    try {
      string loadedViaLoaderMarker = "dynamicallyLoadedViaDllLoaderPlugin";
      if (parameters.Contains(loadedViaLoaderMarker)) {
        return false;
      }

      // Builds a new array with the marker appended, so the caller's array is not modified.
      parameters = new List<string>(parameters) { loadedViaLoaderMarker }.ToArray();

      // A null record makes LoadPluginV2 throw; the catch logs it and the method returns false.
      var pluginRecord = Autodesk.Navisworks.Api.Application.Plugins.FindPluginV2(pluginId, pluginDllFilePath);
      var plugin = pluginRecord.LoadPluginV2(pluginId);
      returnCode = plugin.ExecuteAddInPluginV2(parameters);
      return true;
    } catch (Exception e) {
      Log.printStacktrace(e, null);
    }

    return false;
  }

  public static int ExecuteAddInPluginV2(this Plugin self, string[] parameters) {
    return Autodesk.Navisworks.Api.Application.Plugins.ExecuteAddInPlugin(self.Id, parameters);
  }

  [Obsolete("Use Autodesk.Navisworks.Api.Application.Plugins.ExecuteAddInPlugin instead")]
  static void ExecuteAddInPluginManually(string pluginName, string[] parameters) {
    var plugin = Autodesk.Navisworks.Api.Application.Plugins.FindPlugin(pluginName).LoadedPlugin;
    plugin.GetType().InvokeMember("Execute",
      BindingFlags.InvokeMethod,
      null, plugin, parameters);
  }

  public static Plugin LoadPluginV2(this PluginRecord self, string pluginId) {
    if (self == null) {
      throw new Exception($"Could not load plugin {pluginId}");
    }

    // Loads only when not yet loaded, so repeated calls reuse the loaded instance.
    if (!self.IsLoaded) {
      return self.LoadPlugin();
    }

    return self.LoadedPlugin;
  }

  public static PluginRecord FindPluginV2(this ApplicationPlugins self, string pluginId, string pluginDllFilePath) {
    var findPlugin = self.FindPlugin(pluginId);
    if (findPlugin != null) {
      return findPlugin;
    }

    var addPluginAssembly = self.AddPluginAssemblyV2(pluginDllFilePath);
    // When exactly one record is new, it is returned whatever its id or name.
    if (addPluginAssembly.Count() == 1) {
      return addPluginAssembly.First().Value;
    }

    foreach (var keyValuePair in addPluginAssembly) {
      // Otherwise a new record matches if its Id or its Name equals pluginId.
      if (keyValuePair.Value.Id == pluginId) {
        return keyValuePair.Value;
      }

      if (keyValuePair.Value.Name == pluginId) {
        return keyValuePair.Value;
      }
    }

    // Can return null when nothing matched.
    return self.FindPlugin(pluginId);
  }

  public static IEnumerable<KeyValuePair<string, PluginRecord>> AddPluginAssemblyV2(
    this ApplicationPlugins self,
    string pluginDllFilePath) {
    // Snapshot of ids taken before registration; only records whose id is not in it count as added
    // by this DLL.
    var oldPluginList = self.PluginRecords.ToDictionary(x => x.Id);
    self.AddPluginAssembly(pluginDllFilePath);
    return self.PluginRecords.ToDictionary(x => x.Id)
      .Filter(x => !oldPluginList.ContainsKey(x.Key));
  }
}
