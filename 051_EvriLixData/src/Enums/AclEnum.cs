namespace EvriLix.Data.Enums
{
    /// <summary>
    /// A user's role on a shared item or in an organization. The API has named the same roles in
    /// several spellings over time; each spelling stands for the role it names.
    /// </summary>
    public enum AclEnum
    {
        NotSet,
        None,
        Owner,
        Admin,
        Root,
        Use,
        Read,
        R,
        Editor,
        Viewer,
        Delete,
        Reader,
        ReSharer,
        Creator,
        Default,

        notSet = NotSet,
        NONE = None,
        OWNER = Owner,
        owner = Owner,
        EDITOR = Editor,
        editor = Editor,
        VIEWER = Viewer,
        viewer = Viewer,
        DELETE = Delete
    }
}
