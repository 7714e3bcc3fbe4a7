/*
 * Declares a Reseller class with no members.
 */
using static LicenseAPIAccess.Shared.Variables;

namespace LicenseAPIAccess
{
    public class Reseller
    {
    }
}
