/*
 * The project file the main window has open, by its path.
 */
public sealed class ProjectFile
{
    private readonly string path;

    public ProjectFile(string path)
    {
        this.path = path;
    }
}
