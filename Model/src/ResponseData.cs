/*
 * ResponseData types Result as object, so any payload fits and readers must cast it back.
 */
namespace Model
{
    public class ResponseData: Response
    {
        public object Result { get; set; }
    }
}
