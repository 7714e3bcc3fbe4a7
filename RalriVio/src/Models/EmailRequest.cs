/*
 * Subclass of Model.EmailRequest adding only an empty constructor.
 */
namespace RalriVio.Models
{
  public class EmailRequest : Model.EmailRequest
  {
    public EmailRequest()
    {
    }
  }
}
