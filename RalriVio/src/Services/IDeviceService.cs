/*
 * Platform hook giving a device id string and installing a package from a path passed as object.
 */
namespace RalriVio.Services
{
    public interface IDeviceService
    {
        string GetDeviceId();
        void InstallPackage(object filePath);
    }
}
