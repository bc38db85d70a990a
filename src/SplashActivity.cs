/*
 * Launcher activity that shows a splash screen, obtains permissions and opens the database before
 * starting MainActivity. OnCreate sets up the view and the speech engine. OnStart checks five
 * permissions and either goes on at once or explains them and requests them, and
 * OnRequestPermissionsResult then goes on or exits. Going on means InitializeStorage and then
 * OpenDatabase. OpenDatabase's completion handler reports a failure, or on success requests a
 * pause from the service and starts MainActivity when it ends. NoHistory keeps the splash out of
 * the back stack once it is left.
 */
using System.IO;
using System.Linq;
using Android;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.App;
using Android.Support.V4.Content;
using Android.Widget;

using MyStuff.Utility;

namespace MyStuff
    {
    /// <summary>
    /// Listing Orientation in ConfigurationChanges means an orientation change does not recreate
    /// the activity, so OnCreate and the permission flow do not run again for it.
    /// </summary>
    [Activity(
        Label = "My Stuff",
        Theme = "@style/AppTheme",
        MainLauncher = true,
        NoHistory = true,
        ScreenOrientation = ScreenOrientation.Portrait,
        ConfigurationChanges = ConfigChanges.Orientation
        )]
    public class SplashActivity : MyStuffActivity
        {
        #region fields

        private LinearLayout    _layoutSplash = null;
        private TextView        _lblCopyright = null;

        #endregion //fields

        #region protected methods

        protected override void OnCreate(Bundle savedInstanceState)
            {
            base.OnCreate(savedInstanceState);

            this.SupportActionBar.SetBackgroundDrawable(new ColorDrawable(MyStuffApp.BackgroundColor));
            this.SupportActionBar.Hide();

            // The content must be set before InitializeView, which looks up views by id.
            SetContentView(Resource.Layout.Splash);

            InitializeTTS();
            InitializeView();
            }

        protected override void OnStart()
            {
            base.OnStart();

            // All five must be granted to skip the prompt. If even one is missing, the full set is
            // requested again.
            if (ContextCompat.CheckSelfPermission(this, Manifest.Permission.ReadContacts) == Permission.Granted
                && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteContacts) == Permission.Granted
                && ContextCompat.CheckSelfPermission(this, Manifest.Permission.WriteExternalStorage) == Permission.Granted
                && ContextCompat.CheckSelfPermission(this, Manifest.Permission.AccessNetworkState) == Permission.Granted
                && ContextCompat.CheckSelfPermission(this, Manifest.Permission.Internet) == Permission.Granted)
                {
                InitializeStorage();
                OpenDatabase();
                return;
                }

            string errMsg = "My Stuff needs to be able to access your contacts and your device's external storage in order to run.";
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            // Not cancelable, so the only way on is the button, which starts the system permission
            // request.
            builder.SetCancelable(false);
            builder.SetTitle("Permissions Required");
            builder.SetMessage(errMsg);
            builder.SetPositiveButton("GOT IT", delegate
                {
                // OnRequestPermissionsResult does not check request code 0. It goes by the grant
                // results alone.
                ActivityCompat.RequestPermissions(this, new string[] { Manifest.Permission.ReadContacts, Manifest.Permission.WriteContacts, Manifest.Permission.WriteExternalStorage, Manifest.Permission.Internet, Manifest.Permission.AccessNetworkState }, 0);
                });
            builder.Show();
            }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, [GeneratedEnum] Permission[] grantResults)
            {
            base.OnRequestPermissionsResult(requestCode, permissions, grantResults);

            // Any denied permission leads to the exit dialog. There is no partial mode.
            if (grantResults.All(p => p == Permission.Granted))
                {
                InitializeStorage();
                OpenDatabase();
                return;
                }

            string errMsg = "MyStuff cannot run without the required permissions and will exit.";
            AlertDialog.Builder builder = new AlertDialog.Builder(this);
            builder.SetCancelable(false);
            builder.SetTitle("Required Permissions Not Granted");
            builder.SetMessage(errMsg);
            // OK exits through OnBackPressed, which ends the task and the process.
            builder.SetPositiveButton("OK", delegate { this.OnBackPressed(); });
            builder.Show();
            }

        public override void OnBackPressed()
            {
            this.FinishAndRemoveTask();
            // Killing the process after FinishAndRemoveTask ends the app outright. A back press on
            // the splash does the same.
            Android.OS.Process.KillProcess(Android.OS.Process.MyPid());
            }

        #endregion //protected methods

        #region private methods

        private void InitializeView()
            {
            var root = FindViewById<RelativeLayout>(Resource.Id.layoutRoot);
            root.SetBackgroundColor(MyStuffApp.BackgroundColor);

            _layoutSplash = FindViewById<LinearLayout>(Resource.Id.layoutSplash);
            Typeface typeface = Typeface.CreateFromAsset(this.Assets, "fonts/Ubuntu-Title.ttf");

            TextView lblTitle = FindViewById<TextView>(Resource.Id.lblTitle);
            lblTitle.Typeface = typeface;

            _lblCopyright = FindViewById<TextView>(Resource.Id.lblCopyright);

            // The version text comes from the installed package's version name.
            var appVersion = Android.App.Application.Context.ApplicationContext.PackageManager.GetPackageInfo(Android.App.Application.Context.ApplicationContext.PackageName, 0).VersionName;
            _lblCopyright.Text = string.Format("Version {0}\nCopyright © Jordan Example", appVersion);

            var prog = FindViewById<ProgressBar>(Resource.Id.progressBar);
            // SrcIn tints the spinner's drawable maroon and keeps its shape.
            prog.IndeterminateDrawable.SetColorFilter(Color.Maroon, PorterDuff.Mode.SrcIn);
            }

        private void InitializeStorage()
            {
            var sdDir = Android.OS.Environment.ExternalStorageDirectory;
            // Creates a MyStuff folder at the external storage root if it is absent.
            var folder = System.IO.Path.Combine(sdDir.AbsolutePath, "MyStuff");
            folder = Path.GetFullPath(folder);
            if (!System.IO.Directory.Exists(folder))
                {
                System.IO.Directory.CreateDirectory(folder);
                }
            }

        private void OpenDatabase()
            {
            IMyStuffService myStuffSvc = new MyStuffService(this, this.FilesDir.Path);
            // The handler is attached before OpenDatabase is called, so the completion is not
            // missed.
            myStuffSvc.OpenDatabaseCompleted += (s, dbOpenResult) =>
                {
                _busyLevel--;
                HideStatusMessage();

                if (!dbOpenResult.Success)
                    {
                    // On failure the error is reported and the splash stays up. MainActivity is
                    // never started.
                    ReportException(dbOpenResult.Exception);
                    return;
                    }

                // Subscribed before Pause is called, so its completion reaches this handler.
                myStuffSvc.PauseCompleted += (sender, userData) =>
                    {
                    ShowProgressBar(false);
                    var mainView = new Intent(this, typeof(MainActivity));
                    StartActivity(mainView);
                    // Replaces the default transition: the new screen scales in while the splash
                    // fades out.
                    OverridePendingTransition(Resource.Animation.anim_scale_in, Resource.Animation.anim_fade_out);
                    };
                myStuffSvc.Pause(500, 0);
                };

            ShowProgressBar(true);

            // The database file lives in the app's internal files directory, not in the external
            // folder created above.
            var dbPath = System.IO.Path.Combine(this.FilesDir.Path, "MyStuff.dat");
            myStuffSvc.OpenDatabase(dbPath);
            }

        #endregion //private methods
        }
    }
