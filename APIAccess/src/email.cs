/*
 * Sends an EmailRequest by Post to the email/send route and returns the ResponseData it gets back.
 */
using Model;
using System;
using System.Threading.Tasks;

namespace APIAccess
{
    public class email
    {
        public static async Task<ResponseData> SendEmailAsync(EmailRequest request)
        {
            return await Shared.HttpClientService.Post<ResponseData>($"email/send", request);
        }
    }
}
