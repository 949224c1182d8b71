// Stand-in for Firebase's task extensions (Firebase.Extensions): the continuation runs on the engine
// thread on a later frame, through the stand-ins' runner (StandInRunner.scheduler).
using System;
using System.Threading.Tasks;

namespace Firebase.Extensions
{
    public static class TaskExtension
    {
        public static Task ContinueWithOnMainThread<T>(this Task<T> task, Action<Task<T>> continuation)
        {
            StandInRunner.Ensure();
            return task.ContinueWith(continuation, StandInRunner.scheduler);
        }
    }
}
