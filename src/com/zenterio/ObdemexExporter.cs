/*
 * Exports selected saved viewpoints as slides: plan-view "sheet" images and six-face cube-map 360
 * images. These are assembled into a slide tree, written to a JSON file and handed to the uploader
 * process through the plugin web server. A fresh export records every chosen view in the
 * in-progress session file before rendering, and fills in each slide id as it goes. If a later
 * start finds that file, the export can resume with ExportPreviousSessionAsync instead, which
 * reuses images already on disk. Both paths end in onSheetsAllFinished, which uses fullSlideList
 * so that each slide is attached to the tree at most once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.DocumentParts;
using com.zenterio;
using com.zenterio.datamodel;
using MibeNo;
using MibeNo.com.zenterio;
using MibeNo.com.zenterio.helper;
using Application = Autodesk.Navisworks.Api.Application;
using View = Autodesk.Navisworks.Api.View;

namespace com.zenterio
{
    /**
 * Main feature of the plugin, export all the slides
 */
    public class ObdemexExporter
    {
        /// <summary>
        /// Every slide already placed in a container or under a sheet;
        /// addChildSlideIfHasNoParentYet consults it so a slide reached from several sheets keeps
        /// only its first parent.
        /// </summary>
        private HashSet<Slide> fullSlideList = new HashSet<Slide>();

        private const string FOLDER_360_IMAGES = "360images";
        private const string FOLDER_SHEETS = "floorplans";
        
        /// <summary>
        /// Entry point: makes sure the uploader process is started, offers to resume a previous
        /// unfinished session, otherwise chains two selection dialogs (sheets first, then 360
        /// views) whose callback starts rendering.
        /// </summary>
        internal void startExport()
        {
            // The callback brings the current process back to the front, since the uploader is
            // launched minimized.
            HbExtensions.startUploaderAppIfNeeded(HbNavisworksAppManager.instance().getObdemexFolder(), () =>
            {
                HbExtensions.BringProcessToFront(System.Diagnostics.Process.GetCurrentProcess());
            }, "ObdemexUploader.exe", "-minimize");
            // A non-null result means an earlier export left its session file behind; answering No
            // in the dialog resumes that session and skips the new selection.
            var previousSession = HbNavisworksAppManager.instance().loadPrevSessionFromFile();
            if(previousSession!=null){
                var uploadPrevSession = new UploadPrevVersion();
                uploadPrevSession.ShowDialog(); 
                if(uploadPrevSession.DialogResult==DialogResult.No){
                    ExportPreviousSessionAsync().LogTaskErrors();
                    return;
                }
            }
            DirectoryInfo obdemexFolder = DataModelHelper.GetObdemexFolder();

            var allviews = SavedItemHelper.getAllViewPoints(SavedItemHelper.getRootFolder(), 40);
            // The second dialog is created only inside the first dialog's callback, so the 360
            // selection always follows the sheet selection and both lists reach the generator
            // together.
            TreeFormCheckBox form = new TreeFormCheckBox("Sheet Selection", "Select which views to export as sheets:", sheetViews =>
            {
                TreeFormCheckBox form2 = new TreeFormCheckBox("360 Image Selection", "Select which views to export as 360 images:", all360ViewPoints =>
                {
                    GenerateSlidesAndUploadAsync(sheetViews, all360ViewPoints, obdemexFolder).LogTaskErrors();
                });
                form2.Show();
            });
            form.Show();
        }

        /// <summary>
        /// Renders all selected 360 views, then each sheet, places 360 views as waypoints on the
        /// sheets they project onto, and finally builds and sends the slide container; nothing
        /// happens if both selections are empty.
        /// </summary>
        private async Task GenerateSlidesAndUploadAsync(List<SavedViewpoint> sheetViews, List<SavedViewpoint> all360ViewPoints, DirectoryInfo obdemexFolder)
        {
            if (sheetViews.isNullOrEmpty() && all360ViewPoints.isNullOrEmpty())
            {
                Log.e("Please select a sheet or a viewpoint to export.", "No sheet/viewpoint selected");
                return;
            }
            
            // The session file is written before any rendering, with every view at sId -1, so an
            // interrupted run can be resumed; updateInProgressFile replaces the -1 as each slide
            // gets its id.
            HbNavisworksAppManager.instance().setPrevUploadInProgress(obdemexFolder.fullPath());
            addViewsToBackupFile(sheetViews, SlideType.Sheet);
            addViewsToBackupFile(all360ViewPoints, SlideType.Slide360);

            try
            {
                var generatingObdemexForm = await InitializeGeneratingObdemexFormAsync();
                // The bar's maximum is the number of 360 views only; sheet rendering does not
                // advance it.
                await InitializeProgressBarAsync(generatingObdemexForm, all360ViewPoints.Count);

                var slides360 = new Dictionary<SavedViewpoint, Slide>();
                for (var i = 0; i < all360ViewPoints.Count; i++)
                {
                    // The value is one ahead of the label: for the first of 4 views the bar shows
                    // 1 while the text reads "Processed 0 of 4 images"; the awaited delay lets the
                    // form repaint.
                    await UpdateProgressBarAndLabelAsync(generatingObdemexForm, i+1, $"Processed {i} of {all360ViewPoints.Count} images", 10);
                    var viewPoint = all360ViewPoints[i];
                    // Closing the progress form cancels the export; slides rendered so far are not
                    // sent.
                    if (generatingObdemexForm.isFormClosed)
                    {
                        return;
                    }

                    var slide = generateSlideAndSlices(obdemexFolder, viewPoint);

                    // Keyed by viewpoint, so the same viewpoint selected twice would throw here
                    // and end the whole export in the outer catch.
                    slides360.Add(viewPoint, slide);
                }

                await UpdateProgressBarAndLabelAsync(generatingObdemexForm, all360ViewPoints.Count, $"Processed {all360ViewPoints.Count} of {all360ViewPoints.Count} images", 500);
                await UpdateProgressBarAndLabelAsync(generatingObdemexForm, all360ViewPoints.Count, "Finishing up", 10);

                var mapFrom360ViewToSheetsViews = new Dictionary<SavedViewpoint, List<SavedViewpoint>>();

                var sheetSlides = new Dictionary<SavedViewpoint, Slide>();
                for (int i = 0; i < sheetViews.Count(); i++)
                {
                    var sheetView = sheetViews[i];
                    try
                    {
                        var floorSlide = await GenerateSheetAndScreenshotAsync(sheetView, obdemexFolder);
                        sheetSlides.Add(sheetView, floorSlide);

                        // The active view as it stands after the sheet is rendered is the
                        // reference for projecting each 360 viewpoint onto this sheet.
                        var currentView = Application.ActiveDocument.ActiveView;
                        for (int j = 0; j < all360ViewPoints.Count; j++)
                        {
                            SavedViewpoint view360 = all360ViewPoints[j];
                            long id360 = HbNavisworksAppManager.instance().getSlideIdFromViewpoint(view360);

                            // A viewpoint that already carries a slide id only gets that id copied
                            // onto its slide and is not placed as a waypoint; otherwise it becomes
                            // a waypoint when its position relative to the sheet can be computed.
                            if (id360 != -1)
                            {
                                if (slides360[view360] != null)
                                    slides360[view360].sId = id360;
                            }
                            else
                            {
                                var posOfView360ToFloor = SavedItemHelper.getRelative2dPosOfV2(currentView, view360);
                                if (posOfView360ToFloor != null)
                                {
                                    var slide360 = slides360[view360];
                                    floorSlide.addFloorplanWaypoint(slide360.newWaypoint(posOfView360ToFloor.x, posOfView360ToFloor.y));
                                }
                            }

                            // Every 360 view is mapped to every sheet processed, whether or not a
                            // waypoint was added; onSheetsAllFinished uses this map to choose
                            // parents.
                            mapFrom360ViewToSheetsViews.AddV2(view360, sheetView);
                        }
                    }
                    catch (Exception e)
                    {
                        // A failing sheet is logged and skipped so the remaining sheets and the
                        // final upload still run.
                        Log.e(e.Message);
                    }
                }

                generatingObdemexForm.Dispose();
                onSheetsAllFinished(obdemexFolder, slides360, sheetSlides, mapFrom360ViewToSheetsViews);
            }
            catch (Exception e)
            {
                Log.e("exception=" + e.Message);
            }
        }

        /// <summary>
        /// Shows the progress form and yields briefly so it can paint before the first blocking
        /// render.
        /// </summary>
        private async Task<GeneratingObdemex> InitializeGeneratingObdemexFormAsync()
        {
            var generatingObdemexForm = new GeneratingObdemex();
            generatingObdemexForm.Show();
            await Task.Delay(10);
            return generatingObdemexForm;
        }

        /// <summary>
        /// The awaited delay returns control to the UI message loop so the new value and text
        /// become visible; callers pass 500 to hold the final message longer.
        /// </summary>
        private async Task UpdateProgressBarAndLabelAsync(GeneratingObdemex generatingObdemexForm, int progressBarValue, string labelText, int delay)
        {
            generatingObdemexForm.SetProgressBarValue(progressBarValue);
            generatingObdemexForm.SetRenderProgressLabelText(labelText);
            await Task.Delay(delay);
        }

        private async Task InitializeProgressBarAsync(GeneratingObdemex generatingObdemexForm, int maxValue, int initialValue = 0)
        {
            generatingObdemexForm.SetMaxProgressBarValue(maxValue);
            generatingObdemexForm.SetProgressBarValue(initialValue);
            await Task.Delay(10);
        }

        /// <summary>
        /// Reuses the slide id stored on the viewpoint when there is one (anything but -1),
        /// otherwise a newly generated id, so a re-exported sheet keeps its identity; the image
        /// file name is derived from that id.
        /// </summary>
        private async Task<Slide> GenerateSheetAndScreenshotAsync(SavedViewpoint sheetView, DirectoryInfo obdemexFolder)
        {
            long sheetSlideId = HbExtensions.generateGuid();
            long sheetSlideIdFromViewpoint = HbNavisworksAppManager.instance().getSlideIdFromViewpoint(sheetView);
            if (sheetSlideIdFromViewpoint != -1)
            {
                sheetSlideId = sheetSlideIdFromViewpoint;
            }
            FileInfo sheetFileName = DataModelHelper.GetSheetFileName(obdemexFolder, sheetSlideId);
            var sheetSlide = createSheetSlideForViewPoint(sheetView, sheetFileName);
            sheetSlide.sId = sheetSlideId;

            updateInProgressFile(sheetView.DisplayName, sheetSlide.sId, SlideType.Sheet);
            return sheetSlide;
        }

        /// <summary>
        /// Resumes an unfinished session: matches each recorded entry to a current viewpoint by
        /// display name, reuses 360 faces and sheet images already on disk for entries with a known
        /// id, renders the rest, then runs the same placement and upload steps as a fresh export.
        /// </summary>
        private async Task ExportPreviousSessionAsync()
        {
            var generatingObdemexForm = await InitializeGeneratingObdemexFormAsync();

            var session = HbNavisworksAppManager.instance().getPrevUploadInProgress();
            var pathToProject = new DirectoryInfo(session.pathToProjectInProgressFolder);

            var viewsNeedToSliced = new List<SavedViewpoint>();
            var sheetsNeedToRendered = new List<SavedViewpoint>();
            // Entries whose images are complete on disk, keyed by their recorded slide id;
            // viewsNeedToSliced and sheetsNeedToRendered hold views that must be rendered again.
            var allViewsSelected = new Dictionary<long, SavedViewpoint>(); //contains selectedViewsToRender.sId + viewpoint
            var allSheetsSelected = new Dictionary<long, SavedViewpoint>();

            DirectoryInfo views360Folder = pathToProject.getChildDir(FOLDER_360_IMAGES);
            DirectoryInfo sheetsFolder = pathToProject.getChildDir(FOLDER_SHEETS);
            var allViews = SavedItemHelper.getAllViewPoints(SavedItemHelper.getRootFolder(), 1000);

            var slides360 = new Dictionary<SavedViewpoint, Slide>();
            var sheetSlides = new Dictionary<SavedViewpoint, Slide>();

            for (int i = 0; i < session.selectedViewsToRender.Count; i++)
            {
                var viewSelected = session.selectedViewsToRender[i];
                var sameName = allViews.Where(x => x.DisplayName == viewSelected.viewName).ToList();
                // Several viewpoints can share a display name; this returns one not yet claimed by
                // an earlier entry, or null when no viewpoint has the name, in which case the
                // entry is dropped.
                SavedViewpoint viewToProcess = GetSelectedSaveViewPointFromTheList(allViewsSelected, allSheetsSelected, viewSelected, sameName,
                    viewsNeedToSliced, sheetsNeedToRendered);

                if (viewToProcess != null)
                {
                    // An sId of -1 means the entry never got as far as rendering, so it is always
                    // rendered again.
                    if (viewSelected.sId != -1)
                    {
                        if (viewSelected.slideType == SlideType.Slide360)
                        {
                            if (!allHighResSlicesExists(views360Folder, viewSelected))
                            {
                                viewsNeedToSliced.Add(viewToProcess);
                            }
                            else
                            {
                                allViewsSelected.Add(viewSelected.sId, viewToProcess);
                            }
                        }
                        else
                        {
                            var fileNameForSheet = getFilenameForSheet(viewSelected);
                            var sheetImage = sheetsFolder.getChild(fileNameForSheet);
                            if (sheetImage.Exists)
                            {
                                allSheetsSelected.Add(viewSelected.sId, viewToProcess);
                            }
                            else
                            {
                                sheetsNeedToRendered.Add(viewToProcess);
                            }
                        }
                    }
                    else
                    {
                        if (viewSelected.slideType == SlideType.Slide360)
                        {
                            viewsNeedToSliced.Add(viewToProcess);
                        }
                        else
                        {
                            sheetsNeedToRendered.Add(viewToProcess);
                        }
                    }
                }
            }

            int numberOfAll360ViewPoints = viewsNeedToSliced.Count + allViewsSelected.Count;
            // Reused views count as already done. With 3 reused and 2 to render, the maximum is 5
            // and the bar starts at 3; the first render shows 4 with the text "Processed 3 of 5
            // images".
            await InitializeProgressBarAsync(generatingObdemexForm, numberOfAll360ViewPoints, allViewsSelected.Count);

            var allView360 = new List<SavedViewpoint>();
            for (int i = 0; i < viewsNeedToSliced.Count; i++)
            {
                await UpdateProgressBarAndLabelAsync(generatingObdemexForm, allViewsSelected.Count + (i + 1), $"Processed {allViewsSelected.Count + i} of {numberOfAll360ViewPoints} images", 10);

                var viewSelected = viewsNeedToSliced[i];
                if (generatingObdemexForm.isFormClosed)
                {
                    return;
                }

                var slide = generateSlideAndSlices(pathToProject, viewSelected);
                slides360.Add(viewSelected, slide);
                allView360.Add(viewSelected);
            }

            await UpdateProgressBarAndLabelAsync(generatingObdemexForm, numberOfAll360ViewPoints, "Finishing up", 500);

            foreach (var viewSelectedToRenderWithViewpoint in allViewsSelected)
            {
                // Reused 360 slides point at the existing "s" + id folder and the six face files
                // already there instead of rendering again.
                var targetFolder = views360Folder.getChildDir("s" + viewSelectedToRenderWithViewpoint.Key);
                var slide = create360SlideForViewpointNoSlicing(viewSelectedToRenderWithViewpoint.Value, targetFolder);
                slide.sId = viewSelectedToRenderWithViewpoint.Key;
                slides360.Add(viewSelectedToRenderWithViewpoint.Value, slide);
                allView360.Add(viewSelectedToRenderWithViewpoint.Value);
            }


            var mapFrom360ViewToSheetsViews = new Dictionary<SavedViewpoint, List<SavedViewpoint>>();
            var sheetsToProcess = new List<SavedViewpoint>();

            for (int i = 0; i < sheetsNeedToRendered.Count(); i++)
            {
                var sheetView = sheetsNeedToRendered[i];
                var sheetSlide = generateSheetAndScreenshot(sheetView, pathToProject);
                sheetSlides.Add(sheetView, sheetSlide);

                sheetsToProcess.Add(sheetView);
            }

            foreach (var sheetWithID in allSheetsSelected)
            {
                FileInfo sheetFileName = DataModelHelper.GetSheetFileName(pathToProject, sheetWithID.Key);
                var sheetSlide = createSheetSlideForViewPoint(sheetWithID.Value, sheetFileName);
                sheetSlide.sId = sheetWithID.Key;
                updateInProgressFile(sheetWithID.Value.DisplayName, sheetSlide.sId, SlideType.Sheet);
                sheetSlides.Add(sheetWithID.Value, sheetSlide);

                sheetsToProcess.Add(sheetWithID.Value);
            }

            // Runs the per-sheet placement for each sheet in turn, then the second callback, which
            // disposes the form and builds and sends the container; a failure in that final step
            // is only logged.
            SavedItemHelper.ForEachViewpoint(sheetsToProcess, sheetView =>
            {
                // Every sheet in sheetsToProcess was added to sheetSlides above, so a slide is
                // expected for each one here.
                var floorSlide = sheetSlides.TryGetValue(sheetView);
                var currentView = Application.ActiveDocument.ActiveView;
                foreach (var v in allView360)
                {
                    long vId = HbNavisworksAppManager.instance().getSlideIdFromViewpoint(v);
                    if (vId != -1)
                    {
                        if (slides360[v] != null)
                            slides360[v].sId = vId;
                    }
                    else
                    {
                        var posOfView360ToFloor = SavedItemHelper.getRelative2dPosOfV2(currentView, v);
                        if (posOfView360ToFloor != null)
                        {
                            var slide360 = slides360[v];
                            floorSlide.addFloorplanWaypoint(slide360.newWaypoint(posOfView360ToFloor.x, posOfView360ToFloor.y));
                        }
                    }

                    mapFrom360ViewToSheetsViews.AddV2(v, sheetView);
                }
            }, () =>
            {
                try
                {
                    generatingObdemexForm.Dispose();
                    onSheetsAllFinished(pathToProject, slides360, sheetSlides, mapFrom360ViewToSheetsViews);
                }
                catch (Exception e)
                {
                    Log.e("exception=" + e);
                }
            }, 0);
        }
        
        /// <summary>
        /// Picks which viewpoint among those sharing an entry's display name the entry refers to.
        /// Example: two viewpoints named "Lobby" and two 360 entries named "Lobby". The first entry
        /// gets list[0]. For the second, list[0] is already queued, so the scan returns list[1]. If
        /// every candidate is already claimed, list[0] is returned again.
        /// </summary>
        private static SavedViewpoint GetSelectedSaveViewPointFromTheList(Dictionary<long, SavedViewpoint> slides360,
            Dictionary<long, SavedViewpoint> sheetSlides, SelectedViewsToRender viewSelected, List<SavedViewpoint> list,
            List<SavedViewpoint> viewsNeedToSliced, List<SavedViewpoint> sheetsNeedToRendered)
        {
            if (list.isNullOrEmpty())
            {
                return null;
            }

            var savedView = list[0];
            if (viewSelected.slideType == SlideType.Slide360)
            {
                // For 360 entries, a viewpoint also counts as claimed if it is queued as a sheet.
                // For sheet entries, only sheets, with a file or queued, are checked.
                if (slides360.ContainsValue(savedView) || viewsNeedToSliced.Contains(savedView) ||
                    sheetsNeedToRendered.Contains(savedView))
                {
                    for (int i = 0; i < list.Count(); i++)
                    {
                        var current = list[i];
                        if (!slides360.ContainsValue(current) && !viewsNeedToSliced.Contains(current) &&
                            !sheetsNeedToRendered.Contains(current))
                        {
                            return current;
                        }
                    }
                }
            }
            else
            {
                if (sheetSlides.ContainsValue(savedView) || sheetsNeedToRendered.Contains(savedView))
                {
                    for (int i = 0; i < list.Count(); i++)
                    {
                        var current = list[i];
                        if (!sheetSlides.ContainsValue(current) && !sheetsNeedToRendered.Contains(current))
                        {
                            return current;
                        }
                    }
                }
            }

            return savedView;
        }

        /// <summary>
        /// Treats a recorded 360 view as complete only when its "s" + id folder holds at least six
        /// files and each of the six high-resolution face images exists; any exception while
        /// reading the folder counts as incomplete, so the view is rendered again.
        /// </summary>
        private bool allHighResSlicesExists(DirectoryInfo views360Folder, SelectedViewsToRender viewSelected)
        {
            try
            {
                var imagesCount = views360Folder.getChildDir(getFolderForView(viewSelected)).GetFiles().Count();
                if (imagesCount < 6)
                {
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }


            var highResName = new List<string>();
            // These six names must match the files written with the "high-" prefix by
            // create360SlideForViewpoint and the paths built in
            // create360SlideForViewpointNoSlicing.
            highResName.Add("high-1-right-.png");
            highResName.Add("high-2-left-.png");
            highResName.Add("high-3-top-.png");
            highResName.Add("high-4-bottom-.png");
            highResName.Add("high-5-front-.png");
            highResName.Add("high-6-back-.png");

            foreach (var high in highResName)
            {
                var fileNameForSheet = views360Folder.getChildDir(getFolderForView(viewSelected)).getChild(high);
                if (!fileNameForSheet.Exists)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Same steps as GenerateSheetAndScreenshotAsync without the Task wrapper; used inside the
        /// resume path.
        /// </summary>
        private Slide generateSheetAndScreenshot(SavedViewpoint sheetView, DirectoryInfo obdemexFolder)
        {
            long sheetSlideId = HbExtensions.generateGuid();
            long sheetSlideIdFromViewpoint = HbNavisworksAppManager.instance().getSlideIdFromViewpoint(sheetView);
            if (sheetSlideIdFromViewpoint != -1)
            {
                sheetSlideId = sheetSlideIdFromViewpoint;
            }

            FileInfo sheetFileName = DataModelHelper.GetSheetFileName(obdemexFolder, sheetSlideId);
            var sheetSlide = createSheetSlideForViewPoint(sheetView, sheetFileName);
            sheetSlide.sId = sheetSlideId;

            updateInProgressFile(sheetView.DisplayName, sheetSlide.sId, SlideType.Sheet);
            return sheetSlide;
        }

        /// <summary>
        /// Renders the six cube faces into a folder named after a newly generated id; the slide
        /// takes the id stored on the viewpoint when there is one, else that new id.
        /// </summary>
        private Slide generateSlideAndSlices(DirectoryInfo obdemexFolder, SavedViewpoint view360)
        {
            long newSlideId = HbExtensions.generateGuid();
            var slideFolder = obdemexFolder.getChildDir(FOLDER_360_IMAGES).getChildDir("s" + newSlideId);
            var slide = create360SlideForViewpoint(view360, slideFolder);
            try
            {
                long slideId = HbNavisworksAppManager.instance().getSlideIdFromViewpoint(view360);
                // If the id lookup throws, the exception is swallowed and the sId set when the
                // slide was created is left unchanged.
                slide.sId = slideId == -1 ? newSlideId : slideId;
            }
            catch (Exception e)
            {
            }

            // The session entry records the id that names the image folder, which is the id the
            // resume path uses to find the faces on disk.
            updateInProgressFile(view360.DisplayName, newSlideId, SlideType.Slide360);
            return slide;
        }

        private static string getFolderForView(SelectedViewsToRender viewSelected)
        {
            return "s" + viewSelected.sId;
        }

        private static string getFilenameForSheet(SelectedViewsToRender viewSelected)
        {
            return "fp" + viewSelected.sId + ".png";
        }

        /// <summary>
        /// Appends one entry per view with sId -1 and rewrites the session file after each entry,
        /// so the file on disk reflects every view added so far.
        /// </summary>
        private void addViewsToBackupFile(List<SavedViewpoint> views, SlideType slideType)
        {
            for (int i = 0; i < views.Count; i++)
            {
                var view = views[i];
                SelectedViewsToRender s = new SelectedViewsToRender();
                s.viewName = view.DisplayName;
                s.sId = -1;
                s.slideType = slideType;
                HbNavisworksAppManager.instance().getPrevUploadInProgress().selectedViewsToRender.Add(s);
                HbNavisworksAppManager.instance().getPrevUploadInProgress().saveToFile();
            }
        }

        /// <summary>
        /// Matches by display name and updates only the first entry with that name, so entries for
        /// duplicate names after the first keep -1; the file is rewritten even when nothing
        /// matched.
        /// </summary>
        private void updateInProgressFile(string displayName, long sId, SlideType slideType)
        {
            for (int i = 0; i < HbNavisworksAppManager.instance().getPrevUploadInProgress().selectedViewsToRender.Count; i++)
            {
                var renderViewItem = HbNavisworksAppManager.instance().getPrevUploadInProgress().selectedViewsToRender[i];
                if (renderViewItem.viewName == displayName)
                {
                    renderViewItem.sId = sId;
                    break;
                }
            }

            HbNavisworksAppManager.instance().getPrevUploadInProgress().saveToFile();
        }

        /// <summary>
        /// Builds the slide tree: each 360 slide goes under the first sheet in its mapped list that
        /// has a slide, and that sheet goes to the top level. Example: views V1 and V2 both map to
        /// sheets A then B. V1 and V2 go under A, A is added to the container, and B gets nothing.
        /// Sheets and 360 slides not yet placed are then appended at the top level.
        /// </summary>
        private void onSheetsAllFinished(DirectoryInfo obdemexFolder, Dictionary<SavedViewpoint, Slide> slides360, Dictionary<SavedViewpoint, Slide> sheetSlides,
            Dictionary<SavedViewpoint, List<SavedViewpoint>> mapFrom360ViewToSheetsViews)
        {
            var list = mapFrom360ViewToSheetsViews.ToList();
            // Orders the map entries by ascending count of mapped sheets, so 360 views with fewer
            // sheets claim their parent first.
            list.Sort(sortForSheetWithMostChildren);
            SlideContainer container = new SlideContainer();
            container.slides = new List<Slide>();

            foreach (var pair in list)
            {
                var view360 = pair.Key;
                Slide slide360;
                if (slides360.TryGetValue(view360, out slide360))
                {
                    foreach (var view2D in pair.Value)
                    {
                        Slide slide2D;
                        if (sheetSlides.TryGetValue(view2D, out slide2D))
                        {
                            if (slide2D.slideNodes == null)
                            {
                                slide2D.slideNodes = new List<Slide>();
                            }

                            addChildSlideIfHasNoParentYet(slide2D.slideNodes, slide360);
                            addChildSlideIfHasNoParentYet(container.slides, slide2D);
                        }
                    }
                }
            }

            foreach (var pair in sheetSlides)
            {
                addChildSlideIfHasNoParentYet(container.slides, pair.Value);
            }

            foreach (var pair in slides360)
            {
                addChildSlideIfHasNoParentYet(container.slides, pair.Value);
            }

            // The timestamp in the name gives each export its own JSON file in the project folder.
            FileInfo jsonFile = obdemexFolder.getChild("slidecontainer-" + System.DateTime.Now.ToReadableString() + ".json");
            AutodeskToUnityMessage jsonToUploader = new AutodeskToUnityMessage();
            jsonToUploader.slideContainer = container;
            // Alignment data is attached only when the web server has received an alignment
            // message; the pixel sizes are truncated to int.
            if(HbNavisworksAppManager.instance().getPluginWebserver().alignmentMessage!=null){
                jsonToUploader.autodeskLocalToWorld = HbNavisworksAppManager.instance().getPluginWebserver().alignmentMessage.autodeskLocalToWorld ;
                jsonToUploader.zenterioWorldToLocal = HbNavisworksAppManager.instance().getPluginWebserver().alignmentMessage.zenterioWorldToLocal ;
                jsonToUploader.pluginSheetHeightInPixel = (int)HbNavisworksAppManager.instance().getPluginWebserver().alignmentMessage.pluginSheetHeightInPixel ;
                jsonToUploader.pluginSheetWidthInPixel = (int)HbNavisworksAppManager.instance().getPluginWebserver().alignmentMessage.pluginSheetWidthInPixel ;
            }
            IO.saveJson(jsonFile, jsonToUploader);
            sendJsonFileToUploaderServer(jsonFile);
        }

        /// <summary>
        /// Sends the uploader a request naming the container JSON and the session metadata file. If
        /// the uploader process is not running, the request is sent from the start callback,
        /// otherwise right away. Either way, a web server that exists but is not running aborts
        /// with a message box.
        /// </summary>
        private static void sendJsonFileToUploaderServer(FileInfo jsonFile)
        {
            PluginServerResponse toSend = new PluginServerResponse();
            toSend.mode = 2;
            toSend.pluginJsonPath = jsonFile.fullPath();
            toSend.labelOrLocationCommand = PluginCommand.COMMAND_UPLOAD_NORMAL;
            toSend.pathToMetadataFile = HbNavisworksAppManager.instance().getPrevUploadInProgress().filePath.fullPath();


            if (!HbExtensions.isProcessRunningByName("ObdemexUploader"))
            {
                HbExtensions.startUploaderAppIfNeeded(HbNavisworksAppManager.instance().getObdemexFolder(), () =>
                {
                    var webServer = HbNavisworksAppManager.instance().getPluginWebserver();
                    if (webServer != null && !webServer.isServerRunning())
                    {
                        MessageBox.Show("Can't start uploader, please try again later...", "Linking Failed");
                        return;
                    }

                    HbExtensions.handlePluginServerResponseAsync(webServer, toSend).LogTaskErrors();
                }, "ObdemexUploader.exe", "-minimize");
            }
            else
            {
                var webServer = HbNavisworksAppManager.instance().getPluginWebserver();
                if (webServer != null && !webServer.isServerRunning())
                {
                    MessageBox.Show("Can't start uploader, please try again later...", "Linking Failed");
                    return;
                }

                HbExtensions.handlePluginServerResponseAsync(webServer, toSend).LogTaskErrors();
            }
        }

        /// <summary>
        /// Comparison for List.Sort that orders pairs by ascending list length; for example,
        /// lengths 3 and 1 give 2, placing the one-item pair first.
        /// </summary>
        static int sortForSheetWithMostChildren<T, V>(KeyValuePair<T, List<V>> x, KeyValuePair<T, List<V>> y)
        {
            return x.Value.Count - y.Value.Count;
        }

        /// <summary>
        /// Adds the slide to the given list only if it has not been placed anywhere before during
        /// this exporter's lifetime; returns whether it was added.
        /// </summary>
        private bool addChildSlideIfHasNoParentYet(List<Slide> self, Slide childSlide)
        {
            if (!this.fullSlideList.Contains(childSlide))
            {
                this.fullSlideList.Add(childSlide);
                self.Add(childSlide);
                return true;
            }

            return false;
        }

        /// <summary>
        /// The width and height start at -1 and are filled in by the save call, which also returns
        /// the image reference stored in the floorplan slide.
        /// </summary>
        private static Slide createSheetSlideForViewPoint(SavedViewpoint self, FileInfo sheetFileName)
        {
            int sheetWidth = -1, sheetHeight = -1;
            string url = DataModelHelper.saveSheetToFile(self, sheetFileName, out sheetWidth, out sheetHeight, 4096);
            return Slide.newFloorplanSlide(self.DisplayName, url, sheetWidth, sheetHeight);
        }

        /// <summary>
        /// Makes the viewpoint current before rendering, since the cube-map images are taken from
        /// the current view; the returned face references become the slide's images.
        /// </summary>
        private static Slide create360SlideForViewpoint(SavedViewpoint self, DirectoryInfo targetFolder)
        {
            List<string> highURLs = ViewpointExtensions.createCubemapImages(self.showAsCurrentViewpoint(), targetFolder, "high-", 2048);
            var slide = Slide.new360Slide(self.DisplayName, highURLs);
            slide.metadata.navisworksGuid = self.Guid;
            slide.metadata.createdWith = "HB's Navisworks Plugin";
            return slide;
        }

        /// <summary>
        /// Builds the same slide as create360SlideForViewpoint from faces already on disk, listing
        /// the six files in right, left, top, bottom, front, back order without rendering anything.
        /// </summary>
        private static Slide create360SlideForViewpointNoSlicing(SavedViewpoint self, DirectoryInfo slideFolder)
        {
            List<string> list = new List<string>();
            list.Add(slideFolder.getChild("high-1-right-.png").fullPath());
            list.Add(slideFolder.getChild("high-2-left-.png").fullPath());
            list.Add(slideFolder.getChild("high-3-top-.png").fullPath());
            list.Add(slideFolder.getChild("high-4-bottom-.png").fullPath());
            list.Add(slideFolder.getChild("high-5-front-.png").fullPath());
            list.Add(slideFolder.getChild("high-6-back-.png").fullPath());

            var slide = Slide.new360Slide(self.DisplayName, list);
            slide.metadata.navisworksGuid = self.Guid;
            slide.metadata.createdWith = "HB's Navisworks Plugin";
            return slide;
        }
    }
}
