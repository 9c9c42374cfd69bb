/*
 * Sends ESC/POS printer commands over a Bluetooth RFCOMM socket held by a shared driver instance.
 * Connect opens the socket and stores it. Every print method funnels its bytes through BT_Write,
 * which writes to the socket's output stream and drops the data when no socket is connected. The
 * two PrintImage overloads scale a bitmap to the paper's dot width, convert it to packed 1-bit
 * rows and send it as a series of raster-image bands of up to 30 rows each. The permission class
 * lists the runtime Bluetooth permissions to request before using the socket.
 */
using Android.Bluetooth;
using Java.Util;
using System.Text;
using Xamarin.Essentials;
using System.IO;
using Android.Graphics;
using System;
using IxsaZa.Droid.Extensions;
using IxsaZa.Globals;

namespace IxsaZa.Droid.Helpers
{
    /// <summary>
    /// Lists scan, connect and advertise as runtime permissions, so one request through the
    /// Xamarin.Essentials permission API asks for all three together.
    /// </summary>
    internal class BluetoothConnectPermission : Permissions.BasePlatformPermission
    {
        public override (string androidPermission, bool isRuntime)[] RequiredPermissions
        {
            get
            {
                var permissions = new System.Collections.Generic.List<(string androidPermission, bool isRuntime)>();

                permissions.Add((global::Android.Manifest.Permission.BluetoothScan, true));
                permissions.Add((global::Android.Manifest.Permission.BluetoothConnect, true));
                permissions.Add((global::Android.Manifest.Permission.BluetoothAdvertise, true));

                return permissions.ToArray();
            }
        }
    }


    public class BluetoothPrintDriver
    {
        /// <summary>
        /// Created lazily by GetInstance; a driver made with the public constructor keeps its own
        /// separate socket.
        /// </summary>
        public static BluetoothPrintDriver mBluetoothPrintDriver;
        /// <summary>
        /// Set by Connect and cleared by Disconnect; while it is null, IsConnected reads false and
        /// Address reads null.
        /// </summary>
        private BluetoothSocket bluetoothSocket = null;

        public bool IsConnected
        {
            get
            {
                return bluetoothSocket?.IsConnected ?? false;
            }
        }

        public String Address
        {
            get
            {
                return bluetoothSocket?.RemoteDevice?.Address;
            }
        }

        public BluetoothPrintDriver()
        {

        }

        /// <summary>
        /// Creates the instance on the first call and returns that same object on every later call.
        /// </summary>
        public static BluetoothPrintDriver GetInstance()
        {
            if (mBluetoothPrintDriver == null)
            {
                mBluetoothPrintDriver = new BluetoothPrintDriver();
            }
            return mBluetoothPrintDriver;
        }

        public bool Connect(BluetoothAdapter adapter, string address)
        {
            var device = adapter.GetRemoteDevice(address);
            if (device == null)
            {
                throw new Exception("Bluetooth Printer (" + address + ") not found.");
            }

            // The socket uses a fixed RFCOMM service UUID; the field is replaced before
            // connecting, so IsConnected stays false until the connect below succeeds.
            var socket = device?.CreateRfcommSocketToServiceRecord(UUID.FromString("00001101-0000-1000-8000-00805f9b34fb"));
            if (socket == null)
            {
                throw new Exception("Cannot create bluetooth socket.");
            }
            bluetoothSocket = socket;

            // Blocks until connected; if the connection fails, the socket throws rather than this
            // method returning false.
            bluetoothSocket.Connect();

            return bluetoothSocket.IsConnected;
        }

        public void Disconnect()
        {
            // When not connected, this returns without closing, so the field keeps whatever socket
            // it held.
            if (!IsConnected)
            {
                return;
            }
            bluetoothSocket.Close();
            bluetoothSocket.Dispose();
            bluetoothSocket = null;
        }

        public void SetAlignMode(byte AlignMode)
        {
            // ESC a n: the third byte selects the justification and is passed on unchecked.
            byte[] cmd = new byte[] { 0x1b, 0x61, AlignMode };
            BT_Write(cmd);
        }

        public void BT_Write(byte[] bytes)
        {
            // Writes made while disconnected are dropped without error, so callers cannot tell
            // from this method whether anything printed.
            if (!IsConnected)
            {
                return;
            }

            bluetoothSocket.OutputStream.Write(bytes);
        }

        public void PrintString(string str)
        {
            // ASCII encoding turns each non-ASCII character into '?'; the five line feeds after it
            // advance the paper past the text.
            BT_Write(Encoding.ASCII.GetBytes(str));
            BT_Write(new byte[] { 0x0A });
            BT_Write(new byte[] { 0x0A });
            BT_Write(new byte[] { 0x0A });
            BT_Write(new byte[] { 0x0A });
            BT_Write(new byte[] { 0x0A });
        }

        public bool PrintImage(Bitmap bitmap)
        {
            // 80 mm paper maps to 640 dots and 58 mm to 384; any other setting keeps the 640
            // default.
            int printWidth = 640;

            switch (Variables.PrintPaperWidth)
            {
                case Variables.BluetoothPaperSize.mm80:
                    printWidth = 640;
                    break;

                case Variables.BluetoothPaperSize.mm58:
                    printWidth = 384;
                    break;
            }

            bitmap = BitmapConvertUtil.decodeSampledBitmapFromBitmap(bitmap, printWidth, 4000);

            // Width in bytes, rounded up and split into low and high bytes for the raster header:
            // 384 dots give 48 (nL 48, nH 0), 640 give 80.
            byte nL = (byte)((bitmap.Width + 7) / 8 % 256);
            byte nH = (byte)((bitmap.Width + 7) / 8 / 256);

            Int32 heightForSplit = 30;

            // Ceiling division into 30-row bands: 100 rows give (100+29)/30 = 4 bands.
            int times = (int)(bitmap.Height + heightForSplit - 1) / heightForSplit;
            int nBytesOnLine = (bitmap.Width + 7) / 8;

            // The copies below read this array as rows of nBytesOnLine bytes each, stored one
            // after another.
            byte[] data = BitmapConvertUtil.convert(bitmap);

            for (int index = 0; index < times; index++)
            {
                if (index != times - 1)
                {
                    byte hHeight = (byte)(heightForSplit);   // 실제 bitmap 에 heightForSplit 길이만큼 byte 원소 할당 (기존값엔 문제없음)
                    byte lHeight = (byte)(0);

                    // GS v 0 raster header in normal mode: width in bytes as nL, nH, then the band
                    // height in rows as a low and a high byte, here 30 and 0.
                    BT_Write(new byte[] { 0x1D, 0x76, 0x30, 0x00, nL, nH, hHeight, lHeight });

                    // Band 1 with 48-byte rows copies bytes 1440 to 2880, which are rows 30 to 59.
                    byte[] b1 = Arrays.CopyOfRange(data, nBytesOnLine * index * heightForSplit, nBytesOnLine * heightForSplit * (index + 1));
                    BT_Write(b1);
                    BT_Write(new byte[] { 0x0A });
                }
                else
                {
                    // The last band carries the remaining rows: 100 rows leave 10, 90 rows a full 30.
                    BT_Write(new byte[] { 0x1D, 0x76, 0x30, 0x00, nL, nH, (byte)(bitmap.Height - index * heightForSplit), 0x00 });
                    // Copies to the end of data rather than to a computed bound, so the last band
                    // takes every remaining byte.
                    BT_Write(Arrays.CopyOfRange(data, nBytesOnLine * index * heightForSplit, data.Length));
                    BT_Write(new byte[] { 0x0A });
                }
            }

            return true;
        }

        /// <summary>
        /// Runs the same band loop as the other overload, but the dot width comes from type: 0
        /// gives 384 and any other value gives 640. The paper-width setting is not consulted.
        /// </summary>
        public bool PrintImage(Stream stream, int type)
        {
            bool result = false;

            Bitmap bitmap = BitmapConvertUtil.decodeSampledBitmapFromStream(stream, type == 0 ? 384 : 640, 4000);

            byte nL = (byte)((bitmap.Width + 7) / 8 % 256);
            byte nH = (byte)((bitmap.Width + 7) / 8 / 256);

            Int32 heightForSplit = 30;

            int times = (int)(bitmap.Height + heightForSplit - 1) / heightForSplit;
            int nBytesOnLine = (bitmap.Width + 7) / 8;

            byte[] data = BitmapConvertUtil.convert(bitmap);

            for (int index = 0; index < times; index++)
            {
                if (index != times - 1)
                {
                    byte hHeight = (byte)(heightForSplit);
                    byte lHeight = (byte)(0);

                    BT_Write(new byte[] { 0x1D, 0x76, 0x30, 0x00, nL, nH, hHeight, lHeight });

                    byte[] b1 = Arrays.CopyOfRange(data, nBytesOnLine * index * heightForSplit, nBytesOnLine * heightForSplit * (index + 1));
                    BT_Write(b1);
                    BT_Write(new byte[] { 0x0A });
                }
                else
                {
                    // At most 30 rows remain, so the count fits in the low height byte: 95 rows
                    // leave 95 − 3·30 = 5.
                    byte lastHeight = (byte)(bitmap.Height - index * heightForSplit);
                    byte lastHeightL = 0x00;

                    BT_Write(new byte[] { 0x1D, 0x76, 0x30, 0x00, nL, nH, lastHeight, lastHeightL });

                    byte[] b2 = Arrays.CopyOfRange(data, nBytesOnLine * index * heightForSplit, data.Length);
                    BT_Write(b2);
                    BT_Write(new byte[] { 0x0A });
                }
            }

            result = true;

            return result;
        }

    }
}
