// Stand-in for the private FontConverter library's Converter (Myanmar Unicode to Zawgyi text).
// A conversion table would outgrow its one caller, so the text is handed back as it is.
namespace FontConverter
{
    public static class Converter
    {
        public static string Uni2ZG(string unicode)
        {
            return unicode;
        }
    }
}
