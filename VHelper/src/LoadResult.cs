/*
 * What ProjectSaver.SaveVHelperProject gives back: saved, refused because the target is the
 * project's unreadable file, or refused because this version may not save the project. The main
 * window reads the refusals under their older names.
 */
internal enum LoadResult
{
    Success,
    SameFile,
    UnsupportedVersion,
    Unreadable = SameFile,
    InvalidVersion = UnsupportedVersion
}
