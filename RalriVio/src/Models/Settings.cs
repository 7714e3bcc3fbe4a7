/*
 * Declares an empty Settings class with no members or behavior.
 */
using Model;
using System.Runtime.CompilerServices;

namespace RalriVio.Models
{
    public class Settings
    {
    }
}
