/*
 * Helpers that locate the uploader's working folder and render saved viewpoints to image files.
 * saveSheetToFile makes the sheet the current view before it sizes and saves the image, so the
 * active view's aspect sets the output shape. letUserSelect360Views blocks on a modal list and
 * returns the views the user left checked.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.DocumentParts;
using Application = Autodesk.Navisworks.Api.Application;

namespace com.zenterio
{
    public static class DataModelHelper
    {
        /// <summary>
        /// Folder of the uploader app, where exports and settings are kept
        /// </summary>
        public static DirectoryInfo GetObdemexFolder()
        {
            // Create does nothing when the folder already exists, so callers can call this each
            // time and always get an existing folder.
            var folder = IO.getDllFolder().getChildDir("ObdemexUploader");
            folder.Create();
            return folder;
        }

        public static FileInfo GetSheetFileName(DirectoryInfo folder, long sheetSlideId)
        {
            // For example, id 42 gives floorplans/fp42.png under the given folder. The floorplans
            // folder is not created here.
            return folder.getChildDir("floorplans").getChild("fp" + sheetSlideId + ".png");
        }

        /// <summary>
        /// Renders the sheet with the aspect of the active view, the longer side being maxPixelSize
        /// </summary>
        public static string saveSheetToFile(SavedViewpoint sheet, FileInfo file, out int width, out int height, int maxPixelSize)
        {
            // The sheet is shown first so that the view's size below and the saved image belong to
            // that sheet.
            var currentViewpoint = sheet.showAsCurrentViewpoint();
            var view = Application.ActiveDocument.ActiveView;
            // For example, a 1600×900 view with maxPixelSize 4096 gives scale 2.56, so the width
            // is 4096 and the height is 2304.
            var scale = (double) maxPixelSize / Math.Max(view.Width, view.Height);
            width = (int) Math.Round(view.Width * scale);
            height = (int) Math.Round(view.Height * scale);
            return currentViewpoint.saveAsImage(file, width, height);
        }

        /// <summary>
        /// Probable 360 views are checked at the start
        /// </summary>
        public static List<SavedViewpoint> letUserSelect360Views(List<SavedViewpoint> views)
        {
            var form = new Form { Text = "360 Image Selection" };
            var panel = form.addVerticalPanel(4, 4);
            var list = new CheckedListBox { Width = 400, Height = 300, CheckOnClick = true };
            // Items are added in the same order as views, so each checked index maps straight back
            // to views[i].
            foreach (var view in views)
                list.Items.Add(view.DisplayName, view.isProbablyA360View());
            panel.Controls.Add(list);
            panel.addButton("OK", b => form.Close());
            form.showInNewWindow(true);
            // Runs only after the modal form closes. There is no cancel, so closing with the
            // window's X button also returns the current checks.
            return list.CheckedIndices.Cast<int>().Select(i => views[i]).ToList();
        }
    }
}
