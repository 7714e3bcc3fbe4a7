/*
 * Holds the one service instance set by Functions.Initialize.
 */
using LicenseModel.Shared;

namespace LicenseAPIAccess.Shared
{
    public class Variables
    {
        internal static HttpClientService HttpClientService;
    }
}
