/*
 * A row of the start screen's recent files list (an anonymous row in the window's code): the file
 * name, its folder, its full path, its last change as text and its flag. The list's item template
 * shows Name and passes Path to the click handler.
 */
namespace Views
{
    internal sealed class FileInfoRecord<TName, TFolder, TPath, TModified, TFlag>
    {
        public FileInfoRecord(TName name, TFolder folder, TPath path, TModified modified, TFlag flag)
        {
            Name = name;
            Folder = folder;
            Path = path;
            Modified = modified;
            Flag = flag;
        }

        public TName Name { get; }

        public TFolder Folder { get; }

        public TPath Path { get; }

        public TModified Modified { get; }

        public TFlag Flag { get; }

        public override string ToString()
        {
            return Name?.ToString() ?? string.Empty;
        }
    }
}
