using System;
using System.IO;
using Xunit;

namespace VHelper.Tests;

public class EvaluationViewTests
{
    [WindowsFact]
    public void TheEvaluationPagesImportFilesFollowAMovedProject()
    {
        string root = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
        string oldProject = Path.Combine(root, "old", "net.inpx");
        string newProject = Path.Combine(root, "new", "deeper", "net.inpx");
        string lanes = Path.Combine(root, "old", "results", "lanes.att");
        string queues = Path.Combine(root, "shared", "queues.att");
        var file = new VHelperFile
        {
            LaneSampleFile = VHelperFile.ToProjectRelativePath(oldProject, lanes),
            QueueDetailFile = VHelperFile.ToProjectRelativePath(oldProject, queues)
        };

        file.RebaseProjectPaths(oldProject, newProject);

        Assert.False(Path.IsPathRooted(file.LaneSampleFile));
        Assert.Equal(Path.GetFullPath(lanes), VHelperFile.ResolveProjectPath(newProject, file.LaneSampleFile));
        Assert.Equal(Path.GetFullPath(queues), VHelperFile.ResolveProjectPath(newProject, file.QueueDetailFile));
        Assert.Equal(string.Empty, file.VolumeFile);
    }
}
