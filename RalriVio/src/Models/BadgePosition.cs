/*
 * Two corner placements for a badge: top right or bottom right.
 */
namespace RalriVio.Models
{
    public enum BadgePosition
    {
        TopRight,
        BottomRight
    }
}
