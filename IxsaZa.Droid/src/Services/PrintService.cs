/*
 * Prints through a paired Bluetooth printer using one shared driver instance. Print checks the
 * adapter and makes sure the driver is connected to the requested address. It then sends either a
 * Sunmi image buffer or a bitmap, chosen by the global printer command setting, with an optional
 * cut command afterwards. Connection state lives in the driver returned by GetInstance, so a later
 * call to the same address reuses the existing link. GetPairedDeviceList supplies the bonded
 * devices a caller can choose an address from.
 */
using System;
using Android.Graphics;
using IxsaZa.Droid.Services;
using IxsaZa.Services;
using IxsaZa.Models;
using System.Collections.Generic;
using System.Linq;
using Android.Bluetooth;
using IxsaZa.Droid.Helpers;
using IxsaZa.Globals;

[assembly: Xamarin.Forms.Dependency(typeof(PrintService))]
namespace IxsaZa.Droid.Services
{
    public class PrintService : IPrintService
    {
        public IList<BDevice> GetPairedDeviceList()
        {
            // With no adapter the null-conditional makes the result null. Otherwise there is one
            // BDevice per bonded device, holding its name and address. ToList runs before the
            // using blocks dispose the manager and adapter wrappers.
            using (var bluetoothManager = (Android.Bluetooth.BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService))
            using (var bluetoothAdapter = bluetoothManager.Adapter)
                return bluetoothAdapter?
                        .BondedDevices
                        .Select(d => new BDevice { Name = d.Name, Address = d.Address })
                        .ToList();
        }

        /// <summary>
        /// Do Print Bitmap image
        /// </summary>
        public bool Print(string address, string imagePath, bool isPrintTest = false)
        {
            var bluetoothManager = (BluetoothManager)Android.App.Application.Context.GetSystemService(Android.Content.Context.BluetoothService);
            BluetoothAdapter bluetoothAdapter = bluetoothManager.Adapter;

            // A missing or disabled adapter is reported by throwing, not by returning false, so
            // callers must catch it.
            if (bluetoothAdapter == null)
                throw new Exception("No Bluetooth Adapter found.");

            if (!bluetoothAdapter.IsEnabled)
                throw new Exception("Bluetooth Adapter is disabled");


            var bluetoothPrintDriver = BluetoothPrintDriver.GetInstance();
            // An existing connection is kept only when it targets the same address. For example,
            // being connected to printer A and asked for B forces a reconnect.
            if (bluetoothPrintDriver.IsConnected)
            {
                if (bluetoothPrintDriver.Address != address)
                {
                    // disconnect and connect with current address
                    bluetoothPrintDriver.Disconnect();
                    ConnectAndThrowIfFailed(bluetoothPrintDriver, bluetoothAdapter, address);
                }
            }
            else
            {
                // connect
                ConnectAndThrowIfFailed(bluetoothPrintDriver, bluetoothAdapter, address);
            }

            // The file is decoded at its native size as 32-bit ARGB, without density scaling. The
            // Sunmi path does not use this bitmap; it reads the file again from imagePath.
            var bitmap = BitmapFactory.DecodeFile(imagePath, new BitmapFactory.Options { InScaled = false, InPreferredConfig = Bitmap.Config.Argb8888 });

            try
            {
                if (Variables.PrinterCommand == Variables.PrintCommand.Sunmi)
                    return DoSumiPrint(bluetoothPrintDriver, imagePath, isPrintTest);
                else
                    return DoBluetoothPrint(bluetoothPrintDriver, bitmap, isPrintTest);
            }
            catch (Java.IO.IOException e)
            {
                // A "Broken pipe" IOException triggers one reconnect and retry. The retry runs
                // outside the try, so a second failure propagates. An IOException with any other
                // message falls through and returns false.
                if (e.Message == "Broken pipe")
                {
                    bluetoothPrintDriver.Disconnect();
                    ConnectAndThrowIfFailed(bluetoothPrintDriver, bluetoothAdapter, address);
                    if (Variables.PrinterCommand == Variables.PrintCommand.Sunmi)
                        return DoSumiPrint(bluetoothPrintDriver, imagePath, isPrintTest);
                    else
                        return DoBluetoothPrint(bluetoothPrintDriver, bitmap, isPrintTest);
                }
            }
            return false;
        }

        /// <summary>
        /// Disconnects first on every call so each connect starts fresh, then throws with the
        /// address when Connect reports failure.
        /// </summary>
        private void ConnectAndThrowIfFailed(BluetoothPrintDriver driver, BluetoothAdapter bluetoothAdapter, string address)
        {
            driver.Disconnect();
            var isConnected = driver.Connect(bluetoothAdapter, address);
            if (!isConnected)
                throw new Exception("Cannot connect with Bluetooth Printer " + address);
        }

        /// <summary>
        /// Test mode sends only a text line. Otherwise ImageHelper re-encodes the file into a Sunmi
        /// buffer, which is written raw. Both branches return true unless something throws.
        /// </summary>
        public bool DoSumiPrint(BluetoothPrintDriver bluetoothPrintDriver, string imagePath, bool isPrintTest)
        {
            if (isPrintTest)
            {
                bluetoothPrintDriver.PrintString("Print Test");
                if (Variables.AutoCutter)
                {
                    bluetoothPrintDriver.BT_Write(Variables.CutCommand); //Cut Page
                }
                return true;
            }
            else
            {
                var imageBuffer = ImageHelper.DecodeBitmapForSunmi(imagePath);
                bluetoothPrintDriver.BT_Write(imageBuffer);
                if (Variables.AutoCutter)
                {
                    bluetoothPrintDriver.BT_Write(Variables.CutCommand); //Cut Page
                }
                return true;
            }
        }

        private bool DoBluetoothPrint(BluetoothPrintDriver bluetoothPrintDriver, Bitmap bitmap, bool isPrintTest)
        {
            if (isPrintTest)
            {
                bluetoothPrintDriver.PrintString("Print Test");
                if (Variables.AutoCutter)
                    bluetoothPrintDriver.BT_Write(Variables.CutCommand); //Cut Page
                return true;
            }
            else
            {
                // Alignment is set before the image is sent. If PrintImage returns false, the
                // feeds and the cut are skipped and the method returns false.
                bluetoothPrintDriver.SetAlignMode(1);

                if (bluetoothPrintDriver.PrintImage(bitmap))
                {
                    // Three line-feed bytes advance the paper past the image before the optional
                    // cut.
                    bluetoothPrintDriver.BT_Write(new byte[1] { 0x0A });
                    bluetoothPrintDriver.BT_Write(new byte[1] { 0x0A });
                    bluetoothPrintDriver.BT_Write(new byte[1] { 0x0A });

                    if (Variables.AutoCutter)
                        bluetoothPrintDriver.BT_Write(Variables.CutCommand); //Cut Page

                    return true;
                }
            }
            return false;
        }

        public void ScanDevice(System.Action<BDevice> callback)
        {

        }

        public void StopScanDevice()
        {

        }
    }
}
