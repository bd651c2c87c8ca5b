/*
 * Names two slide kinds, sheet and 360, and is serializable.
 */
using com.zenterio;
using System;

namespace com.zenterio
{
    [Serializable]
    public enum SlideType
    {
        Sheet,
        Slide360
    }
}
