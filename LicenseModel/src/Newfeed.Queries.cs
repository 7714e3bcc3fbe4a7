/*
 * News feed shapes: NewFeedParam selects a Skip and Take window for an ApiEndPoint, NewfeedResult
 * returns the counts and Newfeed rows, and NewfeedAttachment describes one attached file.
 */
using System;

namespace LicenseModel
{
    public class NewFeedParam
    {
        public string ApiEndPoint { get; set; } 
        public int Skip { get; set; }
        public int Take { get; set; }
    }
    public class NewfeedResult
    {
        public NewfeedResult()
        {
            // Starts as an empty array, so a result built with no rows holds an empty list rather
            // than null.
            newfeed_details = new Newfeed[] { };
        }
        public int total { get; set; }
        public int current_count { get; set; }
        public Newfeed[] newfeed_details { set; get; }
    }

    public class NewfeedAttachment
    {
        [PrimaryKey]
        public Guid newfeedid { get; set; }
        [PrimaryKey]
        public int detailno { get; set; }
        public char file_type { get; set; }
        public string file_name { get; set; }
        public string file_url { get; set; }
    }
}
