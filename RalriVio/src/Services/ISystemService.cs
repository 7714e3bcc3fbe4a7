/*
 * Opens Bluetooth settings and asynchronously requests Bluetooth permission, returning a bool.
 */
using System.Threading.Tasks;

namespace RalriVio.Services
{
    public interface ISystemService
    {
        void OpenBluetoothSetting();
        Task<bool> RequestBluetoothPermission();
    }
}
