/*
 * Reports errors either as an exception object or as a plain message string.
 */
using System;

namespace CyleRia.Services
{
    public interface IErrorTracker
    {
        void TrackError(Exception exception);
        void TrackError(string error);
    }
}
