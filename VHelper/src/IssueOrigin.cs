/*
 * Where a network issue came from. Import marks the issues an import's checks found, so that the
 * next import (or a volume calculation) can replace them; None is every other issue.
 */

public enum IssueOrigin
{
    None,
    Import
}
