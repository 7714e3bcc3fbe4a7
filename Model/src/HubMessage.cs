/*
 * Carries one action notice with its process, user and optional branch. Value is typed as object,
 * so any payload fits.
 */
using System;

namespace Model
{
    public class HubMessage
    {
        public string ProcessId { get; set; }
        public string UserId { get; set; }
        public Guid? BranchId { get; set; }
        public string ActionName { get; set; }
        public ActionType ActionType { get; set; }
        public string Description { get; set; }
        public object Value { get; set; }
    }
}
