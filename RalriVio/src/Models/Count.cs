/*
 * Wraps a single integer count in a class.
 */
namespace RalriVio.Models
{
  public class Count
  {
    public int count { get; set; }
  }
}
