// Stand-in for Android.Bluetooth of Mono.Android: the phone's Bluetooth adapter, its paired
// devices and RFCOMM sockets. A paired device is a printer that is switched on: what a socket
// sends to it is appended to a file per device address under the device folder
// (AndroidDevice.Bluetooth.OutputPath).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Android.StandIn;

namespace Android.Bluetooth
{
    public sealed class BluetoothManager : Java.Lang.Object
    {
        internal BluetoothManager()
        {
        }

        public BluetoothAdapter Adapter => AndroidDevice.Bluetooth.Present ? new BluetoothAdapter() : null;
    }

    public sealed class BluetoothAdapter : Java.Lang.Object
    {
        internal BluetoothAdapter()
        {
        }

        public bool IsEnabled => AndroidDevice.Bluetooth.Enabled;

        // Paired devices are listed only while Bluetooth is on.
        public ICollection<BluetoothDevice> BondedDevices
            => IsEnabled ? AndroidDevice.Bluetooth.Paired.Select(p => new BluetoothDevice(p.Address, p.Name)).ToList() : new List<BluetoothDevice>();

        public static bool CheckBluetoothAddress(string address)
            => address != null && Regex.IsMatch(address, "^[0-9A-F]{2}(:[0-9A-F]{2}){5}$");

        public BluetoothDevice GetRemoteDevice(string address)
        {
            if (!CheckBluetoothAddress(address))
                throw new Java.Lang.IllegalArgumentException(address + " is not a valid Bluetooth address");
            var paired = AndroidDevice.Bluetooth.Paired.FirstOrDefault(p => p.Address == address);
            return new BluetoothDevice(address, paired.Name);
        }
    }

    public sealed class BluetoothDevice : Java.Lang.Object
    {
        internal BluetoothDevice(string address, string name)
        {
            Address = address;
            Name = name;
        }

        public string Address { get; }

        public string Name { get; }

        public BluetoothSocket CreateRfcommSocketToServiceRecord(Java.Util.UUID uuid) => new BluetoothSocket(this, uuid);
    }

    public sealed class BluetoothSocket : Java.Lang.Object
    {
        LinkStream _stream;

        internal BluetoothSocket(BluetoothDevice device, Java.Util.UUID uuid)
        {
            RemoteDevice = device;
        }

        public BluetoothDevice RemoteDevice { get; }

        // True from a successful Connect until Close; a failed write does not clear it.
        public bool IsConnected { get; private set; }

        public Stream OutputStream => _stream ?? throw new Java.IO.IOException("socket not connected");

        // Only a paired device that is in reach answers (the stand-in: every paired device, while
        // Bluetooth is on).
        public void Connect()
        {
            var settings = AndroidDevice.Bluetooth;
            if (_stream != null)
                throw new Java.IO.IOException("socket already connected");
            if (!settings.Enabled || !settings.Paired.Any(p => p.Address == RemoteDevice.Address))
                throw new Java.IO.IOException("read failed, socket might closed or timeout, read ret: -1");
            var path = settings.OutputPath(RemoteDevice.Address);
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            _stream = new LinkStream(path, settings.TakeBrokenPipe());
            IsConnected = true;
        }

        public void Close()
        {
            _stream?.Dispose();
            _stream = null;
            IsConnected = false;
        }

        protected override void Dispose(bool disposing) => Close();

        // The link to the printer: bytes go to the printer's file; a link set to break fails its
        // writes from that write on with the error Android reports for a dropped link.
        sealed class LinkStream : Stream
        {
            readonly string _path;
            int? _writesBeforeBreak;

            public LinkStream(string path, int? writesBeforeBreak)
            {
                _path = path;
                _writesBeforeBreak = writesBeforeBreak;
            }

            public override void Write(byte[] buffer, int offset, int count)
            {
                if (_writesBeforeBreak == 0)
                    throw new Java.IO.IOException("Broken pipe");
                if (_writesBeforeBreak.HasValue)
                    _writesBeforeBreak--;
                using (var file = new FileStream(_path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    file.Write(buffer, offset, count);
            }

            public override bool CanRead => false;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new NotSupportedException();
            public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
            public override void Flush() { }
            public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
            public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
            public override void SetLength(long value) => throw new NotSupportedException();
        }
    }
}
