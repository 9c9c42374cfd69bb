/*
 * Contract with a single call that hides the on-screen keyboard.
 */
namespace IxsaZa.Services
{
    public interface IKeyboardService
    {
        void HideKeyboard();
    }
}
