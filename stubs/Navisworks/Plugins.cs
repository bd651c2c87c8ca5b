// Stand-in for the host's (Navisworks) API assembly Autodesk.Navisworks.Api: the plug-in registry.
// A plug-in assembly's classes marked [Plugin] become records with the id "Name.DeveloperId".
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Autodesk.Navisworks.Api.Plugins;

namespace Autodesk.Navisworks.Api.Plugins {
  public enum AddInLocation { AddIn }

  [AttributeUsage(AttributeTargets.Class)]
  public class PluginAttribute : Attribute {
    public PluginAttribute(string name, string developerId) { Name = name; DeveloperId = developerId; }
    public string Name { get; }
    public string DeveloperId { get; }
    public string DisplayName { get; set; }
    public string ToolTip { get; set; }
  }

  [AttributeUsage(AttributeTargets.Class)]
  public class AddInPluginAttribute : Attribute {
    public AddInPluginAttribute(AddInLocation location) { Location = location; }
    public AddInLocation Location { get; }
    public string Icon { get; set; }
    public string LargeIcon { get; set; }
    public string Shortcut { get; set; }
    public string ShortcutWindowTypes { get; set; }
  }

  public abstract class Plugin {
    public string Id { get; internal set; }
  }

  public abstract class AddInPlugin : Plugin {
    public abstract int Execute(params string[] parameters);
  }

  public abstract class RenderPlugin : Plugin {
    public virtual void Render(View view, Graphics graphics) { }
  }

  public class PluginRecord {
    readonly Type type;

    internal PluginRecord(Type type, PluginAttribute attribute) {
      this.type = type;
      Name = attribute.Name;
      Id = attribute.Name + "." + attribute.DeveloperId;
      DisplayName = attribute.DisplayName ?? attribute.Name;
    }

    public string Id { get; }
    public string Name { get; }
    public string DisplayName { get; }
    public Plugin LoadedPlugin { get; private set; }
    public bool IsLoaded => LoadedPlugin != null;

    public Plugin LoadPlugin() {
      if (LoadedPlugin == null) {
        LoadedPlugin = (Plugin) Activator.CreateInstance(type);
        LoadedPlugin.Id = Id;
      }
      return LoadedPlugin;
    }
  }
}

namespace Autodesk.Navisworks.Api.ApplicationParts {
  public class ApplicationPlugins {
    readonly List<PluginRecord> records = new List<PluginRecord>();

    public IEnumerable<PluginRecord> PluginRecords => records.ToList();

    public PluginRecord FindPlugin(string id) => records.FirstOrDefault(r => r.Id == id);

    /// <summary>Adds a record for each [Plugin] class of the assembly that is not known yet.</summary>
    public void AddPluginAssembly(string path) {
      foreach (var type in Assembly.LoadFrom(path).GetTypes()) {
        var attribute = type.GetCustomAttribute<PluginAttribute>();
        if (attribute == null || type.IsAbstract || !typeof(Plugin).IsAssignableFrom(type)) continue;
        var record = new PluginRecord(type, attribute);
        if (FindPlugin(record.Id) == null) records.Add(record);
      }
    }

    public int ExecuteAddInPlugin(string id, params string[] parameters) =>
      ((AddInPlugin) FindPlugin(id).LoadPlugin()).Execute(parameters);
  }
}
