using System;
using System.Collections.Generic;

namespace com.zenterio.datamodel
{
    [Serializable]
    public class SlideContainer
    {
        public List<Slide> slides;
    }

    /// <summary>
    /// The export handed to the uploader
    /// </summary>
    [Serializable]
    public class AutodeskToUnityMessage
    {
        public SlideContainer slideContainer;
        public Matrix2 autodeskLocalToWorld;
        public Matrix2 zenterioWorldToLocal;
        public int pluginSheetWidthInPixel;
        public int pluginSheetHeightInPixel;
    }

    /// <summary>
    /// The alignment answer: slideContainer holds the linked ZenteRio sheet, its waypoints in that
    /// sheet's local coordinates and its slideNodes the 360 slides they point to
    /// </summary>
    [Serializable]
    public class UnityToAutodeskMessage
    {
        public SlideContainer slideContainer;
        public Matrix2 autodeskLocalToWorld;
        public Matrix2 zenterioWorldToLocal;
        public float pluginSheetWidthInPixel;
        public float pluginSheetHeightInPixel;
    }
}
