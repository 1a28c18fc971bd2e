/*
 * Moved aside unchanged from RouteBuilder3.cs: FileLoader calls RouteBuilder3's
 * LoadPrimaryFile and LoadSecondaryFile, whose bodies (reading the imported route files) stand
 * nowhere. Nothing in the build calls FileLoader.
 */
using System;
using System.Collections.Generic;
using System.Threading;

internal sealed partial class RouteBuilder3
{
    private sealed class FileLoader
    {
        public ProgressTracker tracker;

        public ImportKind routeKind;

        public RouteBuilder3 builder;

        public List<string> fileNames;

        public CancellationToken cancellation;

        internal LaneRange LoadFileRange(int index, RouteClassData classData)
        {
            // The reporter for this index is built first. The file then goes to LoadPrimaryFile
            // when routeKind equals the enum's default value, and to LoadSecondaryFile for any
            // other value. Both loaders get the same class data and cancellation token, and index
            // must be valid for fileNames and for the tracker's list.
            Action<int> reporter = tracker.CreateReporter(index);
            return routeKind == default(ImportKind)
                ? builder.LoadPrimaryFile(fileNames[index], reporter, classData, cancellation)
                : builder.LoadSecondaryFile(fileNames[index], reporter, classData, cancellation);
        }
    }
}
