/*
 * Singleton that holds state shared by the add-in commands, with most parts created lazily on
 * first use. These are the Rollbar client, the plugin web server, user settings read from
 * settings.json, and a record of an in-progress upload kept in obdemexUploadInProgress.json. It
 * also keeps a map from saved viewpoints to slide ids and the sheet currently aligned, and
 * converts the camera-height setting from meters to the active document's units. The persisted
 * classes at the end are loaded through PersistentData.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using Autodesk.Navisworks.Api;
using rollbar;
using Application = Autodesk.Navisworks.Api.Application;
using System.IO;
using Autodesk.Navisworks.Api.ApplicationParts;
using com.zenterio.datamodel;

namespace com.zenterio
{
    public class HbNavisworksAppManager
    {
        /// <summary>
        /// Created only by getPluginWebserver; setOnAlignmentResponse uses it directly, so
        /// getPluginWebserver must be called before that method or the field is still null.
        /// </summary>
        private PluginWebServer _pluginServer;

        /// <summary>
        /// File used to keep track of an upload that is in progress.
        /// </summary>
        private const string OBDEMEX_UPLOAD_IN_PROGRESS = "obdemexUploadInProgress.json";

        // instance to a singleton object of this type
        static HbNavisworksAppManager _instance;

        // expose Rollbar errors reporting system
        private Rollbar rollbar;
        private DirectoryInfo _obdemexFolder;
        private HbExporterSettings userSettings;
        private HbPrevUploadInProgress prevUploadInProgress;
        /// <summary>
        /// Stays null until the first addOrReplaceSavedViewpointToDict call; lookups match on Guid,
        /// not on the dictionary key itself.
        /// </summary>
        private Dictionary<SavedViewpoint, long> dictSlideIdViewpoint = null;

        private SavedViewpoint _sheetAligned = null;
        private Matrix2 transformMatrix;
        // create a static, singleton objet if necessary and return it
        public static HbNavisworksAppManager instance()
        {
            // create the singleton if needed
            if (_instance == null)
            {
                _instance = new HbNavisworksAppManager();
            }
            // return the singleton
            return _instance;
        }

        // private constructor: only to be used by self instance() method (singleton pattern)
        private HbNavisworksAppManager()
        {
            // The folder is resolved once, when the singleton is built, and getObdemexFolder
            // returns that same value afterwards.
            _obdemexFolder = DataModelHelper.GetObdemexFolder();
        }

        public Rollbar GetRollbar()
        {
            // create instance when needed
            if (this.rollbar == null)
            {
                var accessToken = "YOUR_ROLLBAR_ACCESS_TOKEN";
                // The client is built once and tagged with a version string such as
                // "Navisworks-<product>-build.<build>-v.<major>.<minor>" from ToStringV2.
                this.rollbar = new Rollbar(accessToken, this.ToStringV2(Application.Version));
            }

            return this.rollbar;
        }

        /// <summary>
        /// Reads the file again on every call and caches nothing; returns null when the file does
        /// not exist.
        /// </summary>
        internal HbPrevUploadInProgress loadPrevSessionFromFile()
        {
            if(PersistentData.fileExists(OBDEMEX_UPLOAD_IN_PROGRESS))
                return PersistentData.loadDefaultSettings<HbPrevUploadInProgress>(OBDEMEX_UPLOAD_IN_PROGRESS);

            return null;
        }

        /// <summary>
        /// Caches the first successful load. While the file is missing it returns null, and the
        /// next call checks the file again.
        /// </summary>
        public HbPrevUploadInProgress getPrevUploadInProgress()
        {
            if (this.prevUploadInProgress != null)
                return this.prevUploadInProgress;

            if(PersistentData.fileExists(OBDEMEX_UPLOAD_IN_PROGRESS))
                this.prevUploadInProgress = PersistentData.loadDefaultSettings<HbPrevUploadInProgress>(OBDEMEX_UPLOAD_IN_PROGRESS);

            return this.prevUploadInProgress;
        }

        /// <summary>
        /// Loads the stored record, then empties its view list and sets the folder path. This
        /// method changes only the in-memory copy; it writes nothing to the file.
        /// </summary>
        public void setPrevUploadInProgress(String obdemexFolder)
        {
            prevUploadInProgress = PersistentData.loadDefaultSettings<HbPrevUploadInProgress>(OBDEMEX_UPLOAD_IN_PROGRESS);
            prevUploadInProgress.selectedViewsToRender = new List<SelectedViewsToRender>();
            prevUploadInProgress.pathToProjectInProgressFolder = obdemexFolder;
        }

        /// <summary>
        /// Settings are loaded from settings.json once; every later call returns the same object,
        /// so changes made to it are seen everywhere.
        /// </summary>
        public HbExporterSettings GetUserSettings()
        {
            if (this.userSettings == null)
            {
                this.userSettings = PersistentData.loadDefaultSettings<HbExporterSettings>("settings.json");
            }
            
            return this.userSettings;
        }

        private String ToStringV2(ApplicationVersion app)
        {
            return
                "Navisworks-" +
                app.RuntimeProductName +
                "-build." +
                app.Build +
                "-v." +
                app.ApiMajor +
                "." +
                app.ApiMinor;
        }

        public DirectoryInfo getObdemexFolder()
        {
            return _obdemexFolder;
        }

        public void setOnAlignmentResponse(Action onMessageReceivedAction)
        {
            _pluginServer.setOnAlignmentAction(onMessageReceivedAction);
        }

        public PluginWebServer getPluginWebserver()
        {
            if (_pluginServer == null)
                _pluginServer = new PluginWebServer(false);

            return _pluginServer;
        }

        /// <summary>
        /// Scales the meter-based setting by units per meter. For example, 1.8 m in a Feet document
        /// gives 1.8 × 3.28084 ≈ 5.9055, and in Millimeters gives 1800.
        /// </summary>
        public double getSlicedLevelInModelUnit()
        {
            var unit = Application.ActiveDocument.Units;
            if (unit == Units.Meters)
                return GetUserSettings().cameraHeightFromBoundingBoxBottom;
            
            return getUnitConversionToMeters(unit) * GetUserSettings().cameraHeightFromBoundingBoxBottom;
        }

        /// <summary>
        /// Differ from method in DataModelHelper, this method returns the conversion IN Meters
        /// </summary>
        /// <param name="units"></param>
        /// <returns></returns>
        private double getUnitConversionToMeters(Units units)
        {
            // Each factor is how many of that unit make one meter. Units not listed, including
            // Meters, fall to the default factor of 1.
            switch (units)
            {
                case Units.Centimeters:
                    return 100d; // One Meter is 100 cm
                case Units.Feet:
                    return 3.28084; // One meter is 3.28084 feet
                case Units.Inches:
                    return 39.3701; // One meter is 39.3701 inch
                case Units.Kilometers:
                    return 1 / 1000d;
                case Units.Microinches:
                    return 39370078.74;
                case Units.Micrometers:
                    return 1000000d;
                case Units.Miles:
                    return 0.000621371;
                case Units.Millimeters:
                    return 1000d;
                case Units.Mils:
                    return 39370.1;
                case Units.Yards:
                    return 1.09361;
                default:
                    return 1;
            }
        }

        public void addOrReplaceSavedViewpointToDict(SavedViewpoint vp, long slideId)
        {
            if(this.dictSlideIdViewpoint == null)
                this.dictSlideIdViewpoint = new Dictionary<SavedViewpoint, long>();

            this.dictSlideIdViewpoint.AddOrReplace(vp, slideId);
        }

        /// <summary>
        /// Scans every entry and compares Guids, so another SavedViewpoint object with the same
        /// Guid still matches. Returns -1 when nothing was added or when no Guid matches.
        /// </summary>
        public long getSlideIdFromViewpoint(SavedViewpoint vp)
        {
            if (this.dictSlideIdViewpoint == null)
                return -1;

            foreach (var entry in this.dictSlideIdViewpoint)
            {
                if (entry.Key.Guid == vp.Guid)
                    return entry.Value;
            }

            return -1;
        }

        /// <summary>
        /// Null until setSheetAligned is called; the stored viewpoint is returned as it was set.
        /// </summary>
        internal SavedViewpoint getSheetAligned()
        {
            return this._sheetAligned;
        }

        internal void setSheetAligned(SavedViewpoint sheet)
        {
            this._sheetAligned = sheet;
        }
    }

    /// <summary>
    /// Defaults for user settings. cameraHeightFromBoundingBoxBottom is in meters, as
    /// getSlicedLevelInModelUnit treats it.
    /// </summary>
    public class HbExporterSettings : PersistentData
    {
        public bool alwaysUseFullLights = true;

        /// <summary>
        /// The float literal is widened to double, so the stored default is about 1.7999999523
        /// rather than exactly 1.8.
        /// </summary>
        public double cameraHeightFromBoundingBoxBottom = 1.80F; 
        
    }

    public class HbPrevUploadInProgress : PersistentData
    {
        public List<SelectedViewsToRender> selectedViewsToRender;
        public String pathToProjectInProgressFolder;

        /// <summary>
        /// Initialising the list means a newly created record never has a null view list.
        /// </summary>
        public HbPrevUploadInProgress()
        {
            this.selectedViewsToRender = new List<SelectedViewsToRender>();
        }
    }

    /// <summary>
    /// One view chosen for rendering: its name, slide id and slide type.
    /// </summary>
    [Serializable]
    public class SelectedViewsToRender
    {
        public String viewName;
        public long sId;
        public SlideType slideType;
    }
}
