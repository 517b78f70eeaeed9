/*
 * Receives the lifecycle callbacks for every activity in the process and keeps the
 * current-activity plugin pointed at the activity being created, started or resumed. For
 * MainActivity only, it clears App.AppIsInBackground when the activity is created or resumed and
 * sets it when the activity is paused or destroyed. When MainActivity saves its state while a
 * SurveyPage is showing, it writes the survey id and current question id into the bundle, and
 * MainActivity.OnCreate reads them back.
 */
using System;

using Android.App;
using Android.Runtime;
using Android.OS;
using Talnerex.TradeCensus.Mobile.Common;
using Ninject;
using Ninject.Modules;
using Talnerex.SEM.Synchronization;
using Talnerex.TradeCensus.Mobile.ViewModels;
using Talnerex.TradeCensus.Mobile.Views;

namespace Talnerex.TradeCensus.Mobile.Droid
{
    [Application]
    public class MainApplication : Android.App.Application, Android.App.Application.IActivityLifecycleCallbacks
    {
        

        /// <summary>
        /// Xamarin.Android uses this handle constructor to create the managed object for the Java
        /// application instance.
        /// </summary>
        public MainApplication(IntPtr handle, JniHandleOwnership transer)
          : base(handle, transer)
        {
        }


        public override void OnCreate()
        {
            base.OnCreate();
            // After registration this object gets lifecycle callbacks for every activity in the
            // process, not just MainActivity.
            RegisterActivityLifecycleCallbacks(this);

        }

        public override void OnTerminate()
        {
            base.OnTerminate();
            UnregisterActivityLifecycleCallbacks(this);
        }

        public async void OnActivityCreated(Activity activity, Bundle savedInstanceState)
        {
            // Set the global Current Activity to keep the App Status by the correct activity
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
            // The as-cast returns null for any other activity type, so only MainActivity changes
            // the background flag.
            if (activity as MainActivity != null)
            {
                App.AppIsInBackground = false;
            }
        }

        public void OnActivityDestroyed(Activity activity)
        {

            if (activity as MainActivity != null)
            {
                App.AppIsInBackground = true;
            }
        }

        public void OnActivityPaused(Activity activity)
        {
            if (activity as MainActivity != null)
            {
                App.AppIsInBackground = true;
            }
        }

        public void OnActivityResumed(Activity activity)
        {
            // Set the global Current Activity to keep the App Status 
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;

            if (activity as MainActivity != null)
            {
                App.AppIsInBackground = false;

            }


        }

        public void OnActivitySaveInstanceState(Activity activity, Bundle outState)
        {
            if (activity as MainActivity != null)
            {

                // Each as-cast and ?. returns null if the main page is not a master-detail page or
                // its detail is not a navigation page, and then nothing is saved.
                Xamarin.Forms.Page page = ((Xamarin.Forms.Application.Current.MainPage as Xamarin.Forms.MasterDetailPage)?.Detail as Xamarin.Forms.NavigationPage)?.CurrentPage;

                if (page != null && page is SurveyPage)
                {
                    outState.PutString("Page", "SurveyPage");

                    SurveyPageViewModel spvm = page.BindingContext as SurveyPageViewModel;
                    // The ids are saved only when the page's binding context is a
                    // SurveyPageViewModel, and they are stored as strings, as MainActivity
                    // expects.
                    if (spvm != null)
                    {
                        outState.PutString("SurveyId", spvm.Survey.Id.ToString());
                        outState.PutString("QuestionId", spvm.CurrentSurveyQuestion.Id.ToString());
                    }

                }
            }
        }

        public void OnActivityStarted(Activity activity)
        {
            // Set the global Current Activity to keep the App Status 
            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = activity;
        }

        /// <summary>
        /// Stopping does nothing, so the background flag keeps the value that OnActivityPaused
        /// already set.
        /// </summary>
        public void OnActivityStopped(Activity activity)
        {}
    }
}
