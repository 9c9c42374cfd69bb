/*
 * Contract with a single call that closes the running application.
 */
namespace IxsaZa.Services
{
    public interface ICloseApplicationService
    {
        void CloseApplication();
    }
}
