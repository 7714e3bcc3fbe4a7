/*
 * Empty subclass of Model.expense_group_user_level adding no members.
 */
namespace RalriVio.Models
{
    public class ExpenseGroupUserLevel : Model.expense_group_user_level
    {
        
    }
}
