/*
 * Contract for showing a message as either a long or a short alert.
 */
namespace IxsaZa.Services
{
    public interface IToast
    {
        void LongAlert(string message);
        void ShortAlert(string message);
    }
}
