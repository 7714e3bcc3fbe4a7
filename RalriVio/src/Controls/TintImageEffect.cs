/*
 * Routing effect that carries a TintColor and resolves to the platform effect registered under
 * GroupName.Name.
 */
using Xamarin.Forms;

namespace RalriVio.Controls
{
    public class TintImageEffect : RoutingEffect
    {
        public const string GroupName = "MyCompany";
        public const string Name = "TintImageEffect";

        public Color TintColor { get; set; }

        public TintImageEffect() : base($"{GroupName}.{Name}")
        {
        }
    }
}
