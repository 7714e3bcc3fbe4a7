/*
 * Shows a message to the user as a long toast alert.
 */
namespace RalriVio.Services
{
    public interface IToast
    {
        void LongAlert(string message);
    }
}
