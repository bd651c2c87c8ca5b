// Host example standing in for Navisworks: `mono Roamer.exe <plug-in dll> <model .json>`. It opens the
// model, registers the plug-in's classes and shows one window: a button per add-in, the saved
// viewpoints tree (click: make it current) and the active view as an image, on which every render
// plug-in draws. It does the host's part for a plug-in and no more.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.Plugins;
using Application = Autodesk.Navisworks.Api.Application;

static class Roamer {
  [STAThread]
  static void Main(string[] args) {
    Application.ActiveDocument.OpenFile(args[1]);
    Application.Plugins.AddPluginAssembly(args[0]);
    System.Windows.Forms.Application.Run(new RoamerForm());
  }
}

class RoamerForm : Form {
  readonly TreeView tree = new TreeView { Dock = DockStyle.Left, Width = 260 };
  readonly PictureBox picture = new PictureBox { Dock = DockStyle.Fill, SizeMode = PictureBoxSizeMode.Zoom };
  readonly List<RenderPlugin> renderPlugins = new List<RenderPlugin>();
  string shownTree;

  public RoamerForm() {
    Text = "Roamer";
    var view = Application.ActiveDocument.ActiveView;
    ClientSize = new Size(view.Width + tree.Width, view.Height + 40);
    var buttons = new FlowLayoutPanel { Dock = DockStyle.Top, Height = 40 };
    foreach (var record in Application.Plugins.PluginRecords) {
      if (record.LoadPlugin() is RenderPlugin render) renderPlugins.Add(render);
      if (!(record.LoadedPlugin is AddInPlugin)) continue;
      var button = new Button { Text = record.DisplayName.Replace("\n", ""), AutoSize = true };
      button.Click += (s, e) => {
        try { Application.Plugins.ExecuteAddInPlugin(record.Id); } catch (Exception ex) { MessageBox.Show(ex.ToString(), record.DisplayName); }
      };
      buttons.Controls.Add(button);
    }
    tree.NodeMouseClick += (s, e) => {
      if (e.Node.Tag is SavedViewpoint saved) Application.ActiveDocument.SavedViewpoints.CurrentSavedViewpoint = saved;
    };
    Controls.Add(picture);
    Controls.Add(tree);
    Controls.Add(buttons);
    var timer = new Timer { Interval = 300 };
    timer.Tick += (s, e) => refresh();
    timer.Start();
    refresh();
  }

  /// <summary>Shows the active view and rebuilds the tree when plug-ins changed the saved viewpoints.</summary>
  void refresh() {
    var view = Application.ActiveDocument.ActiveView;
    var image = view.GenerateImage(ImageGenerationStyle.Scene, view.Width, view.Height, false);
    foreach (var plugin in renderPlugins) plugin.Render(view, new Autodesk.Navisworks.Api.Graphics(view, image));
    picture.Image?.Dispose();
    picture.Image = image;
    var root = Application.ActiveDocument.SavedViewpoints.RootItem;
    var treeText = describe(root);
    if (treeText == shownTree) return;
    shownTree = treeText;
    tree.Nodes.Clear();
    fill(root, tree.Nodes);
    tree.ExpandAll();
  }

  static string describe(GroupItem group) =>
    string.Join(",", group.Children.Select(c => c.DisplayName + (c is GroupItem g ? "[" + describe(g) + "]" : "")));

  static void fill(GroupItem group, TreeNodeCollection nodes) {
    foreach (var child in group.Children) {
      var node = nodes.Add(child.DisplayName);
      node.Tag = child;
      if (child is GroupItem g) fill(g, node.Nodes);
    }
  }
}
