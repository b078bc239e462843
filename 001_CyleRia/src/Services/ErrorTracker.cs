/*
 * Reports handled errors to App Center Crashes, attaching the same properties dictionary, created
 * empty, to every report; a plain message is first wrapped in a new Exception.
 */
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;

namespace CyleRia.Services 
{
    public class ErrorTracker : IErrorTracker
    {
        private Dictionary<string,string> snapshotParams;
        public ErrorTracker()
        {
        
            snapshotParams = new Dictionary<string, string>();
        }

        public void TrackError(Exception exception)
        {
            Crashes.TrackError(exception, snapshotParams);
        }

        public void TrackError(string error)
        {
            Crashes.TrackError(new Exception(error), snapshotParams);
        }
    }
}
