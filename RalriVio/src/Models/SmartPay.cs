/*
 * Gives Model.smart_pay a name in this namespace without adding members.
 */
namespace RalriVio.Models
{
    public class SmartPay : Model.smart_pay
    {
    }
}
