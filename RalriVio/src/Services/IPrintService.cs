/*
 * Printer contract: list paired devices, print an image to a device address (optionally as a
 * test), or print a PDF asynchronously, each reporting success.
 */
using RalriVio.Models;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RalriVio.Services
{
    public interface IPrintService
    {
        IList<BDevice> GetPairedDeviceList();
        bool Print(string address, string imagePath, bool isPrintTest = false);
        Task<bool> PrintPdf(string filePath);
    }
}
