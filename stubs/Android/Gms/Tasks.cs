// Stand-in for Android.Gms.Tasks: work run off the main thread, listeners called on it.
using System;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener { void OnComplete(Task task); }
    public interface IOnSuccessListener { void OnSuccess(Java.Lang.Object result); }
    public interface IOnFailureListener { void OnFailure(Java.Lang.Exception e); }

    public class Task : Java.Lang.Object
    {
        readonly System.Threading.Tasks.Task<Java.Lang.Object> work;

        public Task(Func<Java.Lang.Object> run) { work = System.Threading.Tasks.Task.Run(run); }

        public bool IsSuccessful => work.IsCompletedSuccessfully;
        public Java.Lang.Object Result => work.Result;
        public Java.Lang.Exception Exception => work.Exception?.InnerException as Java.Lang.Exception ?? (work.Exception == null ? null : new Java.Lang.Exception(work.Exception.InnerException.Message));

        Task Then(Action action)
        {
            work.ContinueWith(_ => Android.Phone.Host.Post(action));
            return this;
        }

        public Task AddOnCompleteListener(IOnCompleteListener listener) => Then(() => listener.OnComplete(this));
        public Task AddOnSuccessListener(IOnSuccessListener listener) => Then(() => { if (IsSuccessful) listener.OnSuccess(Result); });
        public Task AddOnFailureListener(IOnFailureListener listener) => Then(() => { if (!IsSuccessful) listener.OnFailure(Exception); });
    }
}
