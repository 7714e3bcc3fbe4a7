namespace RalriVio.Models
{
    /// <summary>
    /// Explicit values from 0 to 4 are kept stable for code that maps them to stored or numeric
    /// permissions.
    /// </summary>
    public enum PermissionStatus
    {

        Read = 0,
        Add = 1,
        Edit = 2,
        Delete = 3,
        Unlock = 4,

        // other spellings the pages use for the same permissions
        READ = Read,
        Access = Read,
        CREATE = Add,
        Create = Add,
        New = Add,
        @new = Add,
        Write = Add,
        edit = Edit,
        Modify = Edit,
        Update = Edit,
        UnLock = Unlock
    }
}
