/*
 * Holds one chat message; GroupId is its primary key, so a SQLite table of these keeps at most one
 * row per GroupId.
 */
using System;

namespace RalriVio.Models
{
  public class ChatMessage
  {
    [SQLite.PrimaryKeyAttribute]
    public Guid GroupId { get; set; }
    public Guid UserId { get; set; }
    public DateTime SendAt { get; set; }
    public string MsgType { get; set; }
    public string Msg { get; set; }
    public string Reaction { get; set; }
    public bool Deleted { get; set; }
  }
}
