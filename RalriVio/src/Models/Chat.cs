/*
 * Chat record stored in SQLite, keyed by the lId override.
 */
using RalriVio.Globals;
using System;

namespace RalriVio.Models
{
    public class Chat : Model.Chat
    {
        [SQLite.PrimaryKeyAttribute]
        public override Guid lId { get; set; }
    }
}
