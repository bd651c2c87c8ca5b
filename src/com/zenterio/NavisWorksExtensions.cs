/*
 * Extension helpers shared by the add-in commands. Two of them send exceptions and error messages
 * to the Rollbar client of the HbNavisworksAppManager singleton. Others advance a Navisworks
 * progress bar by a step fraction with an optional sub-operation label, or fill it and end it. One
 * checks whether a viewpoint's current clip plane is top-aligned.
 */
using System;
using Autodesk.Navisworks.Api;
using Autodesk.Navisworks.Api.ApplicationParts;
using Autodesk.Navisworks.Api.Controls;
using Autodesk.Navisworks.Api.Interop;
using Autodesk.Navisworks.Api.Presenter;
using Autodesk.Navisworks.Api.DocumentParts;
using System.Security.Cryptography.X509Certificates;
using com.zenterio;
using Document = Autodesk.Navisworks.Api.Document;

namespace com.zenterio
{
    public static class NavisWorksExtensions
    {
        public static void printStacktraceToRollbar(this Exception e)
        {
            HbNavisworksAppManager.instance().GetRollbar().TrackException(e, false);
        }

        public static void printErrorToRollbar(string err)
        {
            HbNavisworksAppManager.instance().GetRollbar().TrackError(err, true);
        }

        /// <summary>
        /// The cast to double avoids integer division: step 3 of 12 gives 0.25, not 0. A
        /// totalStepCount of 0 yields Infinity or NaN rather than an exception. A non-empty
        /// infoText ends the current sub-operation and starts a new one at that fraction. Any
        /// exception is printed locally, not sent to Rollbar, and false is returned.
        /// </summary>
        public static bool UpdateV2(this Progress self, int currentStep, int totalStepCount, string infoText = null)
        {
            try
            {
                var percentage = (double) currentStep / totalStepCount;
                if (!infoText.isNullOrEmpty())
                {
                    self.EndSubOperation();
                    self.BeginSubOperation(percentage, infoText);
                }

                return self.Update(percentage);
            }
            catch (Exception e)
            {
                new Exception("progress.Update("+currentStep +","+totalStepCount+") failed", e).printStacktrace();
            }
            return false;
        }

        public static bool hasCurrentCutPlaneTopAlignment(this Viewpoint vp)
        {
            // The null-conditional covers a null viewpoint as well as missing clip planes; each
            // missing level returns false.
            if (vp?.InternalClipPlanes != null)
            {
                if(vp.InternalClipPlanes.GetCurrentPlane() != null)
                    if (vp.InternalClipPlanes.GetCurrentPlane().GetAlignment() == LcOaClipPlaneAlignment.taTopAligned)
                        return true;
            }            

            return false;
        }

        public static void EndProgressV2(this Progress progress)
        {
            //this does not end the progress but just update to 100%, see Navisworks API for .Dispose()
            progress.Update(1);

            // The bar is first set to 100%, then the application-level progress is ended.
            Application.EndProgress();
        }
    }
}
