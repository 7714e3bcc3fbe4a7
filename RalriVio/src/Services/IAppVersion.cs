/*
 * Platform hook that returns the app's version and build as strings.
 */
namespace RalriVio.Services
{
    public interface IAppVersion
    {
        string GetAppVersion();
        string GetAppBuild();
    }
}
