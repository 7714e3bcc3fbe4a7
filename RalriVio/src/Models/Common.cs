/*
 * Empty class with only a parameterless constructor and no members.
 */
using System.Net.Http;
using Xamarin.Forms;

namespace RalriVio.Models
{
  public class Common
  {
    public Common()
    {
    }
  }
}
