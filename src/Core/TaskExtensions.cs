/*
 * Adds a Forget extension on Task whose body does nothing with the task.
 */
using System.Threading.Tasks;

namespace zalraRen.Core
{
    public static class TaskExtensions
    {
        public static void Forget(this Task task)
        { }
    }
}
