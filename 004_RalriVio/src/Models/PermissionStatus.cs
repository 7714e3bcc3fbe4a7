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
        Unlock = 4
    }
}
