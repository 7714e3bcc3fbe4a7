/*
 * Pairs a name string with a Task object so a piece of background work can carry a label.
 */
namespace Model
{
    public class BackgroundTask
    {
        public string Name { get; set; }
        public System.Threading.Tasks.Task Task { get; set; }
    }


}
