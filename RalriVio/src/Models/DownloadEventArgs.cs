/*
 * Event data telling whether a downloaded file was saved and giving its URL.
 */
using System;

namespace RalriVio.Models
{
  public class DownloadEventArgs : EventArgs
  {
    public bool FileSaved;
    public string FileUrl;

    public DownloadEventArgs(bool fileSaved, string fileUrl)
    {
      FileSaved = fileSaved;
      FileUrl = fileUrl;
    }
  }
}
