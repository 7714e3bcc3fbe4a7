/*
 * Platform hook that closes the running application.
 */
namespace RalriVio.Services
{
    public interface ICloseApplicationService
    {
        void CloseApplication();
    }
}
