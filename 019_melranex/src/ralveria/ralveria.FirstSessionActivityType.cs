/*
 * Numbers 29 activity kinds consecutively from 0 to 28, so default(FirstSessionActivityType) is
 * ProfileMenuClicked.
 */
namespace ralveria;

public enum FirstSessionActivityType
{
    /// <summary>
    /// Casting checks nothing, so an int of 29 or more casts without error but matches no named
    /// member.
    /// </summary>
    ProfileMenuClicked = 0,
    SharedMenuClicked = 1,
    SortingInitiated = 2,
    GlobalSearchUsed = 3,
    FileCreateStarted = 4,
    FileUpdateStarted = 5,
    FileMoveStarted = 6,
    FileRenameStarted = 7,
    FileRestoreStarted = 8,
    FileDeleteStarted = 9,
    DirCreateStarted = 10,
    DirMoveStarted = 11,
    DirRenameStarted = 12,
    DirRestoreStarted = 13,
    DirDeleteStarted = 14,
    FilePreviewed = 15,
    DownloadRequested = 16,
    CollaboratorAddInitiated = 17,
    CollaboratorPermissionChangeInitiated = 18,
    CollaboratorRemoveInitiated = 19,
    CollaboratorSelfRemoveInitiated = 20,
    ShareLinkInitiated = 21,
    ShareLinkUrlCopied = 22,
    ShareLinkCodeCopied = 23,
    ShareLinkChangeInitiated = 24,
    /// <summary>
    /// The drop-link group runs from 25 to 28, the same layout as the share-link group at 21 to 24.
    /// </summary>
    DropLinkInitiated = 25,
    DropLinkUrlCopied = 26,
    DropLinkCodeCopied = 27,
    DropLinkChangeInitiated = 28,
}
