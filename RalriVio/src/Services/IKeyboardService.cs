/*
 * Platform hook that hides the on-screen keyboard.
 */
namespace RalriVio.Services
{
    public interface IKeyboardService
    {
        void HideKeyboard();
    }
}
