namespace LicenseModel.Helpers
{
    /// <summary>
    /// Helpers shared by the licence models (imported with using static).
    /// </summary>
    public static class Utils
    {
    }
}
