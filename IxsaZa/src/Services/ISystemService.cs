/*
 * Contract to open Bluetooth settings and to request Bluetooth permission asynchronously, yielding
 * a bool.
 */
using System.Threading.Tasks;

namespace IxsaZa.Services
{
    public interface ISystemService
    { 
        void OpenBluetoothSetting();
        Task<bool> RequestBluetoothPermission();
    }
}
