/*
 * Data shapes the uploader reads for sheets and 360 views. A sheet slide carries an image with its
 * pixel size and a list of waypoints. A 360 slide carries cubemap image paths. A waypoint links a
 * position on a sheet to a slide through that slide's sId.
 */
using System;
using System.Collections.Generic;

namespace com.zenterio.datamodel
{
    /// <summary>
    /// A sheet (floorplan) or a 360 view as the uploader reads it
    /// </summary>
    [Serializable]
    public class Slide
    {
        public string name;
        public long sId;
        public SlideType slideType;
        public string imagePath;
        public List<string> cubemapImagePaths;
        public int width;
        public int height;
        public List<Waypoint> waypoints = new List<Waypoint>();
        /// <summary>
        /// Never set here, so it stays null unless it is filled in or deserialized.
        /// </summary>
        public List<Slide> slideNodes;
        public SlideMetadata metadata = new SlideMetadata();

        public Slide(string name)
        {
            this.name = name;
        }

        public static Slide newFloorplanSlide(string name, string url, int width, int height)
        {
            // Only sheet slides get width and height. 360 slides leave them at 0.
            return new Slide(name) { slideType = SlideType.Sheet, imagePath = url, width = width, height = height };
        }

        public static Slide new360Slide(string name, List<string> urls)
        {
            return new Slide(name) { slideType = SlideType.Slide360, cubemapImagePaths = urls };
        }

        /// <summary>
        /// A waypoint to this slide at x, y relative (0..1) on a sheet
        /// </summary>
        public Waypoint newWaypoint(double x, double y)
        {
            // The waypoint stores this slide's current sId, so sId must be set before calling. The
            // waypoint is meant for the sheet's list through addFloorplanWaypoint, not for this
            // slide's own list.
            return new Waypoint { x = x, y = y, targetSId = sId };
        }

        public void addFloorplanWaypoint(Waypoint waypoint)
        {
            waypoints.Add(waypoint);
        }
    }

    [Serializable]
    public class SlideMetadata
    {
        /// <summary>
        /// import uses this value's string form as the key for the saved viewpoint, which is how
        /// already imported views are detected.
        /// </summary>
        public Guid navisworksGuid;
        public string createdWith;
    }

    [Serializable]
    public class Waypoint
    {
        public double x;
        public double y;
        public long targetSId;
    }
}
