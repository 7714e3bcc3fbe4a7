/*
 * Pairs a filename with a Stream; inside this namespace it takes precedence over
 * System.IO.FileInfo.
 */
using System.IO;

namespace RalriVio.Models
{
  public class FileInfo
  {
    public string filename { get; set; }
    public Stream stream { get; set; }
  }

  public class FileType
  {
    public const string Image = "img";
    public const string Pdf = "pdf";
    public const string Excel = "excel";
  }
}
