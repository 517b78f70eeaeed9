/*
 * Hosts the Xamarin.Forms app in a single portrait activity that starts on a splash theme. On
 * creation it either sets up Forms, the map and carousel renderers, HockeyApp crash and metrics
 * reporting and dialogs, then builds a new App, or reuses the App already running in the process.
 * A new App gets the survey and question ids that MainApplication wrote into the saved state
 * bundle. Permission results are passed to the permissions plugin, and activity results are passed
 * on for sign-in.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Runtime;
using Microsoft.IdentityModel.Clients.ActiveDirectory;
using Talnerex.TradeCensus.Mobile.Droid.Platform;
using Talnerex.TradeCensus.Mobile.Common;

namespace Talnerex.TradeCensus.Mobile.Droid
{
    [Activity(Icon = "@drawable/icon", Theme = "@style/splashscreen", MainLauncher = true, ScreenOrientation = ScreenOrientation.Portrait, LaunchMode = LaunchMode.SingleTop)]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity
    {
        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Android.Content.PM.Permission[] grantResults)
        {
            // Hand the result to the permissions plugin so that any permission request it is
            // waiting on can finish.
            Plugin.Permissions.PermissionsImplementation.Current.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);
        }

        protected override async void OnCreate(Bundle bundle)
        {
            // The theme, the toolbar layout and the current activity are set before base.OnCreate
            // so they are in place when the Forms activity builds its views and when plugins look
            // up the activity.
            SetTheme(Resource.Style.Theme_Splash);

            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

            Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity = this;

            base.OnCreate(bundle);


            // Only the first activity in a process sets up Forms and the plugins and creates the
            // app; a recreated activity sets up Forms for itself and loads the running application.
            if (Xamarin.Forms.Application.Current == null)
            {
                Xamarin.Forms.Forms.Init(this, bundle);
                CarouselView.FormsPlugin.Android.CarouselViewRenderer.Init();
                Xamarin.FormsMaps.Init(this, bundle);
                

                HockeyApp.Android.CrashManager.Register(this, PlatformConfig.HockeyAppId, new Platform.TradeCensusCrashManagerListener());
                HockeyApp.Android.Metrics.MetricsManager.Register(this.Application, PlatformConfig.HockeyAppId);
                Acr.UserDialogs.UserDialogs.Init(this);

                //Get the values that We are storing on OnSaveInstanceState
                string surveyId = null;
                string questionId = null;
                // On a fresh launch the bundle is null, so both ids stay null and the App starts
                // with no survey to restore.
                if (bundle != null)
                {

                    // Each key is read only if present, because MainApplication writes the ids
                    // only when a survey page with its view model was showing.
                    if(bundle.ContainsKey("SurveyId"))
                        surveyId = bundle.GetString("SurveyId");

                    if(bundle.ContainsKey("QuestionId"))
                        questionId = bundle.GetString("QuestionId");
                }


                this.LoadApplication(new App(surveyId, questionId, new AndroidContainer()));
            }
            else
            {
                // Forms is set up again for this activity instance, but the existing App object is
                // loaded, so its state is kept.
                Xamarin.Forms.Forms.Init(this, bundle);
                this.LoadApplication(Xamarin.Forms.Application.Current);
            }
        }

        protected override void OnActivityResult(int requestCode, Android.App.Result resultCode, Android.Content.Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // Pass the result on to the Active Directory authentication library so a sign-in flow
            // that opened another activity can resume after it returns.
            AuthenticationAgentContinuationHelper.SetAuthenticationAgentContinuationEventArgs(requestCode, resultCode, data);
        }
    }
}
