/*
 * Builds the one shared HttpClientService that the API wrapper classes read from Variables, and
 * passes token calls on to it. Either Initialize overload creates an HttpClient with the given
 * base address and a 30-minute timeout, wraps it, and stores it in the static field, replacing any
 * earlier instance. Initialize must run before SetBearerToken, SetRefreshToken or IsTokenExist,
 * which throw while the field is still null.
 */
using LicenseModel.Shared;
using System;

namespace LicenseAPIAccess.Shared
{
    public class Functions
    {
        /// <summary>
        /// Both overloads use this as HttpClient.Timeout, so a single request that runs past 30
        /// minutes is cancelled by the client.
        /// </summary>
        static TimeSpan timeOut = TimeSpan.FromMinutes(30);

        /// <summary>
        /// Initailize HttpClientService
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="useHashCheck">Check Hash before send request</param>
        /// <param name="handler">For iOS, Android. To make your own http pipeline</param>
        /// <param name="checkInvalidStatusCode">To promt message when status code is invalid</param>
        /// <param name="autoUpdateCredentials">To Auto add Username and Password when get refresh token</param>
        public static void Initialize(string uri, bool useHashCheck = false, System.Net.Http.HttpMessageHandler handler = null, bool checkInvalidStatusCode = false, bool autoUpdateCredentials = false)
        {
            System.Net.Http.HttpClient httpClient;

            // A caller-supplied handler replaces the default pipeline; otherwise HttpClient builds
            // its own. Both branches set the same base address and timeout, and a relative or
            // malformed uri makes the Uri constructor throw before the shared field is touched.
            if (handler != null)
            {
                httpClient = new System.Net.Http.HttpClient(handler)
                {
                    BaseAddress = new Uri(uri),
                    Timeout = Functions.timeOut
                };
            }
            else
            {
                httpClient = new System.Net.Http.HttpClient()
                {
                    BaseAddress = new Uri(uri),
                    Timeout = Functions.timeOut
                };
            }

            // The field is assigned last, so a failure above leaves any previous service in place;
            // the three flags are passed to the service unchanged.
            Variables.HttpClientService = new HttpClientService(httpClient)
            {
                UseHashCheck = useHashCheck,
                CheckInvalidStatusCode = checkInvalidStatusCode,
                AutoUpdateCredentials = autoUpdateCredentials
            };
        }

        /// <summary>
        /// Initailize HttpClientService with a user service
        /// </summary>
        /// <param name="uri"></param>
        /// <param name="userService"></param>
        public static void Initialize(string uri, IUserService userService)
        {
            Variables.HttpClientService = new HttpClientService(new System.Net.Http.HttpClient()
                {
                    BaseAddress = new Uri(uri),
                    Timeout = Functions.timeOut
                },
                userService)
            {
                // This overload always turns on hash checking and invalid-status checking and
                // takes no handler, so a custom pipeline needs the other overload.
                UseHashCheck = true,
                CheckInvalidStatusCode = true
            };
        }

        public static void SetBearerToken(string token)
        {
            // This guard is shared by the three token methods: a call before either Initialize
            // overload throws a plain Exception instead of a null dereference.
            if (Variables.HttpClientService == null)
                throw new Exception("Must initialize HttpClientService");

            Variables.HttpClientService.SetBearerToken(token);
        }

        public static void SetRefreshToken(string refreshToken)
        {
            if (Variables.HttpClientService == null)
                throw new Exception("Must initialize HttpClientService");

            Variables.HttpClientService.SetRefreshToken(refreshToken);
        }

        public static bool IsTokenExist()
        {
            if (Variables.HttpClientService == null)
                throw new Exception("Must initialize HttpClientService");

            return Variables.HttpClientService.IsTokenExist;
        }
    }
}
