/*
 * Runs the export to the uploader end to end. export() starts the export plug-in, ticks sheets and
 * 360 views in the two selection dialogs, takes the command the plug-in server hands out and reads
 * the JSON message it points to. The tests check image sizes, cubemap faces, waypoint positions
 * and the saved upload session. They also resume an export after some of its files are deleted,
 * keep a slide id that is already assigned, and cover the case with nothing selected. Ui.run
 * clears any unfinished export first, and exportRules clears it again between its own exports.
 */
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Autodesk.Navisworks.Api;
using com.zenterio;
using com.zenterio.datamodel;
using Newtonsoft.Json;
using Xunit;

public class ExportTests
{
    /// <summary>
    /// The sheet dialog opens before the 360 dialog, so the two selects are awaited in that order.
    /// The command must be mode 2 with the normal upload command and an existing metadata file
    /// before the message it names is read.
    /// </summary>
    static async Task<AutodeskToUnityMessage> export(string[] sheets, params string[] views)
    {
        Ui.execute("ExportToZenteRioButton.OBDEMEX");
        await Ui.select("Sheet Selection", sheets);
        await Ui.select("360 Image Selection", views);
        var command = await Ui.command();
        Assert.Equal(2, command.mode);
        Assert.Equal(PluginCommand.COMMAND_UPLOAD_NORMAL, command.labelOrLocationCommand);
        Assert.True(File.Exists(command.pathToMetadataFile));
        return JsonConvert.DeserializeObject<AutodeskToUnityMessage>(File.ReadAllText(command.pluginJsonPath));
    }

    [Fact]
    public void exportWritesSheetsWith360ViewsAndHandsThemToTheUploader()
    {
        Ui.run(async () =>
        {
            var message = await export(new[] { "Plan Level 1", "Plan East Wing" }, "360 Lobby", "360 Office", "360 Hall");

            var sheets = message.slideContainer.slides;
            Assert.Equal(new[] { "Plan Level 1", "Plan East Wing" }, sheets.Select(s => s.name));
            Assert.Equal(new Size(4096, 3072), Image.FromFile(sheets[0].imagePath).Size);
            // slideNodes may be null for a sheet with no nested views, so it is replaced by an
            // empty list. The flattened list follows sheet order, then view order within each
            // sheet.
            var views = sheets.SelectMany(s => s.slideNodes ?? new List<Slide>()).ToList();
            Assert.Equal(new[] { "360 Lobby", "360 Office", "360 Hall" }, views.Select(s => s.name));
            foreach (var view in views)
            {
                Assert.Equal(6, view.cubemapImagePaths.Count);
                Assert.Equal(new Size(2048, 2048), Image.FromFile(view.cubemapImagePaths[0]).Size);
            }

            // All three views lie on the first sheet, so it gets three waypoints.
            Assert.Equal(3, sheets[0].waypoints.Count);
            // The lobby lies outside the east wing's sheet.
            Assert.Equal(new[] { views[1].sId, views[2].sId }, sheets[1].waypoints.Select(w => w.targetSId));
            Assert.All(sheets.SelectMany(s => s.waypoints), w => Assert.InRange(w.x, 0, 1));
            var lobby = sheets[0].waypoints.Single(w => w.targetSId == views[0].sId);
            // These are the same fractions that getRelative2dPosOf gives in the debug tests,
            // checked here to three decimals.
            Assert.Equal(0.21875, lobby.x, 3);
            Assert.Equal(0.65625, lobby.y, 3);

            var session = PersistentData.loadDefaultSettings<HbPrevUploadInProgress>("obdemexUploadInProgress.json");
            // Two sheets plus three 360 views make five entries to render, and each has been given
            // a real slide id.
            Assert.Equal(5, session.selectedViewsToRender.Count);
            Assert.DoesNotContain(session.selectedViewsToRender, v => v.sId == -1);
        });
    
    }

    [Fact]
    public void resumeReusesCompleteViewsAndRendersMissingOnes()
    {
        Ui.run(async () =>
        {
            // Two views, and two sheets, with one name: the resume has to tell them apart.
            Ui.view("360 Office").DisplayName = "360 Lobby";
            Ui.view("Plan East Wing").DisplayName = "Plan Level 1";
            // select ticks every node whose text matches, so this export ticks both sheets named
            // Plan Level 1 and both views named 360 Lobby. That is why the last lobby is taken
            // below and the resume yields two sheets.
            var first = await export(new[] { "Plan Level 1" }, "360 Lobby", "360 Hall");
            var hall = first.slideContainer.slides[0].slideNodes.Single(s => s.name == "360 Hall");
            var lobby = first.slideContainer.slides[0].slideNodes.Last(s => s.name == "360 Lobby");
            // One missing hall face and missing sheet images leave those parts unfinished, while
            // every lobby face stays in place.
            File.Delete(hall.cubemapImagePaths[3]);
            first.slideContainer.slides.ForEach(s => File.Delete(s.imagePath));
            // The lobby face's write time is recorded so the test can later show that the resume
            // reused it instead of rendering it again.
            var lobbyWritten = File.GetLastWriteTimeUtc(lobby.cubemapImagePaths[0]);

            // After No on the unfinished-export prompt, no selection dialog is answered, and the
            // next command comes from the resumed export.
            Ui.whenShown("Unfinished export", form => Ui.click(form, "No"));
            Ui.execute("ExportToZenteRioButton.OBDEMEX");
            var resumed = (await Ui.command()).pluginJsonPath;
            var sheets = JsonConvert.DeserializeObject<AutodeskToUnityMessage>(File.ReadAllText(resumed)).slideContainer.slides;
            Assert.Equal(2, sheets.Count);
            Assert.All(sheets, s => Assert.True(File.Exists(s.imagePath)));
            var slides = sheets[0].slideNodes;

            Assert.Contains(slides, s => s.sId == lobby.sId);
            Assert.Equal(lobbyWritten, File.GetLastWriteTimeUtc(lobby.cubemapImagePaths[0]));
            var newHall = slides.Single(s => s.name == "360 Hall");
            // The hall, which had to be rendered again, gets a new slide id, while the lobby keeps
            // its old one.
            Assert.NotEqual(hall.sId, newHall.sId);
            Assert.All(newHall.cubemapImagePaths, f => Assert.True(File.Exists(f)));
            // Both lobbies survive the resume as separate entries with different guids.
            Assert.Equal(2, slides.Where(s => s.name == "360 Lobby").Select(s => s.metadata.navisworksGuid).Distinct().Count());
        });
    }

    [Fact]
    public void exportRules()
    {
        Ui.run(async () =>
        {
            // A 360 view that already has a slide id keeps it and gets no waypoint.
            var hall = Ui.view("360 Hall");
            // The finally block resets the id to -1 so that 4242 does not carry into later
            // exports.
            HbNavisworksAppManager.instance().addOrReplaceSavedViewpointToDict(hall, 4242);
            try
            {
                var sheet = (await export(new[] { "Plan Level 1" }, "360 Lobby", "360 Hall")).slideContainer.slides[0];
                Assert.Equal(4242, sheet.slideNodes.Single(s => s.name == "360 Hall").sId);
                // Only the lobby, first in slideNodes, gets a waypoint.
                Assert.Equal(new[] { sheet.slideNodes[0].sId }, sheet.waypoints.Select(w => w.targetSId));
            }
            finally
            {
                HbNavisworksAppManager.instance().addOrReplaceSavedViewpointToDict(hall, -1);
            }

            // A view outside the sheet gets no waypoint but stays nested under it.
            Ui.forgetUnfinishedExport();
            var eastWing = (await export(new[] { "Plan East Wing" }, "360 Lobby")).slideContainer.slides.Single();
            Assert.Empty(eastWing.waypoints);
            Assert.Equal("360 Lobby", eastWing.slideNodes.Single().name);

            // Nothing selected: the user is told and nothing is written.
            var containers = DataModelHelper.GetObdemexFolder().GetFiles("slidecontainer-*").Length;
            Ui.forgetUnfinishedExport();
            // The handler is registered before execute, as whenShown needs for windows that may be
            // modal.
            var told = Ui.closeWhenShown("No sheet/viewpoint selected");
            Ui.execute("ExportToZenteRioButton.OBDEMEX");
            await Ui.select("Sheet Selection");
            await Ui.select("360 Image Selection");
            Assert.True(told());
            Assert.False(PersistentData.fileExists("obdemexUploadInProgress.json"));
            Assert.Equal(containers, DataModelHelper.GetObdemexFolder().GetFiles("slidecontainer-*").Length);
        });
    }
}
