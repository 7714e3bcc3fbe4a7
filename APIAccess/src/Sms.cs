/*
 * Sends a message by passing msgInfo to the shared Post helper at the sms/send route.
 */
using Model;
using System.Threading.Tasks;
using static APIAccess.Shared.HttpClientService;

namespace APIAccess
{
    public class Sms
    {
        public static async Task<ResponseData> SendEmailAsync(MessageInfo msgInfo)
        {
            return await Post<ResponseData>($"sms/send", msgInfo);
        }
    }
}
