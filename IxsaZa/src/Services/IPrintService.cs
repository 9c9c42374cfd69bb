/*
 * Printer contract: list paired BDevice entries, scan with a per-device callback until stopped,
 * and print an image file to an address, returning a bool.
 */
using IxsaZa.Models;
using System;
using System.Collections.Generic;

namespace IxsaZa.Services
{
    public interface IPrintService
    {


        IList<BDevice> GetPairedDeviceList();

        void ScanDevice(Action<BDevice> callback);

        void StopScanDevice();

        bool Print(string address, string imagePath, bool isPrintTest = false);




    }
}
