/*
 * One message record keyed by lId, with a required SndId and a nullable RecId, each paired with a
 * text reference.
 */
using System;

namespace Model
{
	public class Chat
	{
        [PrimaryKey()]
        public virtual Guid lId { get; set; } = Guid.NewGuid();
        public Guid SndId { get; set; } = Guid.NewGuid();
        public string SndRef { get; set; } = "";
        public Guid? RecId { get; set; }
        public string RecRef { get; set; } = "";
        /// <summary>
        /// Uses DateTime.Now, so the default includes the time the object was created.
        /// </summary>
        public DateTime At { get; set; } = DateTime.Now;
        public string Typ { get; set; } = "";
        public string Msg { get; set; } = "";
        public string Rct { get; set; } = "";
        public bool Seen { get; set; } = false;
    }
}
