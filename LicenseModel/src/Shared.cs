/*
 * Shared response wrappers and fixed constants: ActionResult and ResponseData each come in an
 * object form and a generic form with the same members, while UserLevelStatus, InfoType and
 * KeyWordType hold fixed string or char values.
 */
namespace LicenseModel
{
    public class ActionResult
    {
        public Status Status { get; set; }
        public string Msg { get; set; }
        public object Value { get; set; }
    }

    public class ActionResult<T>
    {
        public Status Status { get; set; }
        public string Msg { get; set; }
        public T Value { get; set; }
    }

    public class ResponseData
    {
        public ResponseCode ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public object Result { get; set; }
    }

    public class ResponseData<T>
    {
        public ResponseCode ResponseCode { get; set; }
        public string ResponseMessage { get; set; }
        public T Result { get; set; }
    }

    public class UserLevelStatus
    {
        public const string Administrator = "Administrator";
        public const string User = "User";        
    }

    public class InfoType
    {
        /// <summary>
        /// Values run from 'A' to 'H' with one letter each, matching the char type of
        /// SellerInfo.InfoType.
        /// </summary>
        public const char CompanyProfile = 'A';
        public const char Contact = 'B';
        public const char MissionStatement = 'C';
        public const char AboutUs = 'D';
        public const char Team = 'E';
        public const char ProductAndServices = 'F';
        public const char AwardsAndRecognitions = 'G';
        public const char Testimonials = 'H';
    }

    public class KeyWordType
    {
        /// <summary>
        /// Single-char codes of the same type as SearchedData.Type and SearchParam.Type.
        /// </summary>
        public const char Item = 'I';
        public const char Seller = 'S';
        public const char Newfeed = 'N';
    }

}
