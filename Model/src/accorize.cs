/*
 * Plain data shapes for sign-in and messaging. LoginCredential carries what a client submits to
 * log in, and LoginResult and SellerLoginResult carry the outcome back. EmailRequest and
 * MessageInfo describe an outgoing email or text message. user_login holds a stored login row with
 * its one-time code and validity window. None of the classes has a constructor or logic, so every
 * reference-typed property stays null until a caller sets it.
 */
using System;

namespace Model{

    public class LoginResult {
        public bool IsSuccess {get;set;}
        public string Message {get;set;}
        /// <summary>
        /// Token is typed object, so its shape is decided by whoever fills it. It may be absent
        /// when IsSuccess is false.
        /// </summary>
        public object Token {get;set;}
        public string RefreshToken {get;set;}
        /// <summary>
        /// Returns the whole user_tbl row together with that user's account links as
        /// user_tbl_account rows.
        /// </summary>
        public user_tbl VALNOTEC_User {get;set;}
        public user_tbl_account[] user_tbl_accounts{get;set;}
    }

    public class SellerLoginResult {
        public bool IsSuccess {get;set;}
        public string Message {get;set;}
        public object Token {get;set;}
        public string RefreshToken {get;set;}
        public string UserName {get;set;}
        /// <summary>
        /// Branch ids returned with a seller login. The property is null unless the producer sets
        /// it.
        /// </summary>
        public Guid[] Branches{get;set;}
    }
    public class LoginCredential {
        public string UserID {get;set;}
        public string Pwd {get;set;}
        public string DeviceId {get;set;}
        public string LicenseType {get;set;}
    }

    public class EmailRequest
    {
        public string ToAddress { get; set; }
        public string Subject { get; set; }
        public string Body { get; set; }
    }

    public class MessageInfo
    {
        public string[] PhoneNos { get; set; }
        public string Content { get; set; }
        public string Ref { get; set; }
    }

    /// <summary>
    /// user_id is the only key, so there is one row per user holding its pwd, otp, refreshtoken and
    /// the create_at to expire_at window.
    /// </summary>
    public class user_login
    {
        ///<summary>
        /// *user_id      string
        ///</summary>
        [PrimaryKey]
        public string user_id { get; set; }

        ///<summary>
        /// pwd           string
        ///</summary>
        public string pwd { get; set; }

        ///<summary>
        /// otp           string
        ///</summary>
        public string otp { get; set; }

        ///<summary>
        /// create_at     datetime
        ///</summary>
        public DateTime? create_at { get; set; }

        ///<summary>
        /// expire_at     datetime
        ///</summary>
        public DateTime? expire_at { get; set; }

        ///<summary>
        /// refreshtoken  uniqueidentifier
        ///</summary>
        public string refreshtoken { get; set; }
    }
}
