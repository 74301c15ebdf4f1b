/*
 * Bridges the Facebook SDK's Java callback interface to three optional .NET delegates for cancel,
 * error and success. The success result arrives untyped and is cast to the TResult the caller
 * picked. Any callback whose delegate is unset does nothing.
 */
using Java.Lang;
using System;

using Android.Runtime;
using Xamarin.Facebook;

namespace GalviRen.Droid.Helpers.Facebook
{
    public class FacebookCallback<TResult> : Java.Lang.Object, IFacebookCallback where TResult : Java.Lang.Object
    {
        public Action HandleCancel { get; set; }
        public Action<FacebookException> HandleError { get; set; }
        public Action<TResult> HandleSuccess { get; set; }

        public void OnCancel()
        {
            if (HandleCancel != null)
                HandleCancel();
        }

        public void OnError(FacebookException error)
        {
            if (HandleError != null)
                HandleError(error);
        }

        public void OnSuccess(Java.Lang.Object result)
        {
            if (HandleSuccess != null)
            {
                // JavaCast re-wraps the untyped Java result as TResult so the handler receives the
                // expected type.
                HandleSuccess(result.JavaCast<TResult>());
            }
        }
    }
}
