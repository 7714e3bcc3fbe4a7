namespace Model
{
    /// <summary>
    /// Version row of the server: the mobile app version on offer and where to download it.
    /// app_mobile is 0 when the server has none.
    /// </summary>
    public class version
    {
        public decimal app_mobile { get; set; }
        public string app_mobile_url { get; set; }
    }
}
