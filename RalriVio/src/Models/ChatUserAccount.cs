/*
 * Plain data holders for a chat user's account details and for an unseen-message count; neither
 * class carries SQLite attributes.
 */
using System;

namespace RalriVio.Models
{
  public class ChatUserAccount
  {
    public string partitionKey { get; set; }
    public string rowKey { get; set; }
    public DateTime timestamp { get; set; }
    public string eTag { get; set; }
    public string appId { get; set; }
    public string appUserId { get; set; }
    public Guid userId { get; set; }
    public string name { get; set; }
    public string nick { get; set; }
    public string mobile { get; set; }
    public string pwd { get; set; }
    public string userType { get; set; }
    /// <summary>
    /// Nullable, unlike userId, so an account can have no branch id at all.
    /// </summary>
    public Guid? branchId { get; set; }
    public string token1 { get; set; }
    public string token2 { get; set; }
    public string imgUrl { get; set; }
    public string imgD { get; set; }
    public string accStat { get; set; }
    public string connStat { get; set; }
    public string connId { get; set; }
  }

  public class ChatUnseenCount
  {
    /// <summary>
    /// Held as a decimal rather than an integer type.
    /// </summary>
    public decimal unSeenCount { get; set; }
  }
}
