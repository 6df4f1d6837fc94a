// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: the activity that shows a Forms
// application. LoadApplication makes it the current application and shows its pages (Platform); the
// activity's lifecycle becomes the application's (OnStart the first time, OnResume after a stop,
// OnSleep when stopped); the back button goes to the page on top, and pops a modal page or ends the
// activity when the page does not take it.
using System;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    /// <summary>
    /// Derives from Activity here, while Xamarin.Forms' FormsAppCompatActivity derives from
    /// AppCompatActivity.
    /// </summary>
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application _application;
        private Platform _platform;
        private bool _started;

        protected void LoadApplication(Application application)
        {
            if (application == null)
            {
                throw new ArgumentNullException(nameof(application));
            }
            Application.SetCurrentApplication(application);
            _application = application;
            var root = new PlatformRenderer(this);
            SetContentView(root);
            _platform = new Platform(this, root);
            application.PropertyChanged += ApplicationPropertyChanged;
            application.ModalPushed += ModalPushed;
            application.ModalPopped += ModalPopped;
            _platform.SetPage(application.MainPage);
        }

        protected override void OnStart()
        {
            base.OnStart();
            if (_application == null)
            {
                return;
            }
            if (!_started)
            {
                _started = true;
                _application.SendStart();
            }
            else
            {
                _application.SendResume();
            }
        }

        protected override void OnResume()
        {
            base.OnResume();
            _platform?.Attach();
        }

        protected override void OnStop()
        {
            base.OnStop();
            _application?.SendSleep();
        }

        protected override void OnDestroy()
        {
            if (_application != null)
            {
                _application.PropertyChanged -= ApplicationPropertyChanged;
                _application.ModalPushed -= ModalPushed;
                _application.ModalPopped -= ModalPopped;
                _platform.Clear();
            }
            base.OnDestroy();
        }

        public override void OnBackPressed()
        {
            var mainPage = _application?.MainPage;
            if (mainPage == null)
            {
                base.OnBackPressed();
                return;
            }
            var modal = mainPage.Navigation.ModalStack.LastOrDefault();
            if (modal != null)
            {
                if (!modal.SendBackButtonPressed())
                {
                    mainPage.Navigation.PopModalAsync();
                }
                return;
            }
            if (!mainPage.SendBackButtonPressed())
            {
                base.OnBackPressed();
            }
        }

        private void ApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
            {
                _platform.SetPage(_application.MainPage);
            }
        }

        private void ModalPushed(object sender, ModalPushedEventArgs e)
        {
            _platform.Show(e.Modal);
        }

        private void ModalPopped(object sender, ModalPoppedEventArgs e)
        {
            _platform.Hide(e.Modal);
        }
    }
}
