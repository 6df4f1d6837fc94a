/*
 * Exercises the navigation layer the app's pages are built on, using a page model that logs its
 * lifecycle steps. Start shows a navigation container as a new Application's main page. Top reads
 * the page model of the topmost page, modal or not. OnMainThread puts the app's own Application
 * back when a test ends. The tests check the order of Init, Opened, Activated, Deactivated and
 * Closed on push, back and modal pop, a page model keeping the back press, an async command
 * refusing reentry, and the container building page models with their services.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Galtadex.Mobile;
using Xamarin.Forms;
using Xunit;

namespace TalriZa.Tests
{
    /// <summary>
    /// An empty service type, registered in the static constructor, that is used here only to check
    /// constructor injection.
    /// </summary>
    public interface IClock
    {
    }

    public class Clock : IClock
    {
    }

    /// <summary>
    /// A page model that writes down what happens to it.
    /// </summary>
    public class StepPageModel : FreshBasePageModel<string>
    {
        /// <summary>
        /// Taking the clock means the container must supply one whenever it builds this page model.
        /// </summary>
        public StepPageModel(IClock clock)
        {
            Clock = clock;
        }

        public IClock Clock { get; }

        public List<string> Log { get; } = new List<string>();

        public bool KeepOnBack { get; set; }

        /// <summary>
        /// WorkCommand's body waits on this, so a test completes it to let the command finish.
        /// </summary>
        public TaskCompletionSource<bool> Work { get; } = new TaskCompletionSource<bool>();

        /// <summary>
        /// Counts how many times the command's body actually began.
        /// </summary>
        public int WorkStarted { get; private set; }

        public IRelayCommand WorkCommand => AddAsyncCommand(async () =>
        {
            WorkStarted++;
            await Work.Task;
        }, () => IsProcessingInput);

        /// <summary>
        /// Logs the parameter, so the log shows which navigation made the page model.
        /// </summary>
        public override void Init(string parameter) => Log.Add("Init " + parameter);

        protected override Task Opened() => Record("Opened");

        protected override Task Activated() => Record("Activated");

        protected override Task Deactivated() => Record("Deactivated");

        protected override Task Closed() => Record("Closed");

        /// <summary>
        /// Setting Handled from KeepOnBack lets a test choose between keeping the page and letting
        /// back pop it.
        /// </summary>
        protected override void ViewBackButtonPressed(object sender, FreshBackButtonPressedEventArgs e)
        {
            e.Handled = KeepOnBack;
        }

        private Task Record(string step)
        {
            Log.Add(step);
            return Task.CompletedTask;
        }
    }

    public class StepPage : FreshBasePage
    {
    }

    public class NavigationTests
    {
        /// <summary>
        /// IClock must be registered before any StepPageModel is resolved, because its constructor
        /// needs one.
        /// </summary>
        static NavigationTests()
        {
            FreshIOC.Container.Register<IClock, Clock>();
        }

        /// <summary>
        /// Shows a container as the main page, as the platform does when the app is loaded.
        /// </summary>
        private static StepPageModel Start(string name)
        {
            var root = FreshIOC.Container.Resolve<StepPageModel>();
            var container = new FreshNavigationContainer<StepPageModel, string>(root, Color.Orange, "root", name);
            // Creating the Application also makes it Application.Current, which OnMainThread later
            // restores.
            new Application { MainPage = container.NavigationPage };
            // This call does what the platform does when it shows the page, and the root's log
            // records it as Opened and Activated.
            container.NavigationPage.SendAppearing();
            return root;
        }

        private static StepPageModel Top()
        {
            // When any modal is open, the last modal page covers the main page, so it counts as
            // the top.
            var top = Application.Current.MainPage.Navigation.ModalStack.Count > 0
                ? Application.Current.MainPage.Navigation.ModalStack[^1]
                : Application.Current.MainPage;
            return (StepPageModel)((NavigationPage)top).CurrentPage.BindingContext;
        }

        /// <summary>
        /// Each test shows its own Application; the app's is put back afterwards.
        /// </summary>
        private static Task OnMainThread(Func<Task> test) => MainThread.Run(async () =>
        {
            // The app's own Application is kept so it can be restored after the test.
            var app = Application.Current;
            try
            {
                await test();
            }
            finally
            {
                Application.Current = app;
            }
        });

        [Fact]
        public Task PushedPageModelIsInitialisedOpenedAndClosedByTheBackButton() => OnMainThread(async () =>
        {
            var root = Start("Main");

            await root.CoreMethods.PushPageModel<StepPageModel, string>("details");
            var pushed = Top();

            Assert.NotSame(root, pushed);
            // The pushed page model is initialised with its parameter, then opened and activated.
            // Pushing it deactivates the root.
            Assert.Equal(new[] { "Init details", "Opened", "Activated" }, pushed.Log);
            Assert.Same(pushed, pushed.CurrentPage.BindingContext);
            Assert.Equal(new[] { "Init root", "Opened", "Activated", "Deactivated" }, root.Log);
            Assert.True(pushed.IsAtNavigationTop);
            Assert.False(root.IsAtNavigationTop);

            // With KeepOnBack set, the back press is reported as handled and the page stays on
            // top.
            pushed.KeepOnBack = true;
            Assert.True(Application.Current.MainPage.SendBackButtonPressed());
            Assert.Same(pushed, Top());

            pushed.KeepOnBack = false;
            // Without KeepOnBack, back pops the page: it is deactivated and closed, and the root
            // is activated again.
            Assert.True(Application.Current.MainPage.SendBackButtonPressed());
            Assert.Equal(new[] { "Init details", "Opened", "Activated", "Deactivated", "Closed" }, pushed.Log);
            Assert.Equal(new[] { "Init root", "Opened", "Activated", "Deactivated", "Activated" }, root.Log);
        });

        [Fact]
        public Task ModalContainerPopsBackToItsCallerClosingEveryPageModelInIt() => OnMainThread(async () =>
        {
            var root = Start("Main");
            // A container made with a name is registered under that name, so resolving Rename
            // returns this same instance.
            var modal = new FreshNavigationContainer<StepPageModel, string>(null, Color.Orange, "first", "Rename");
            Assert.Same(modal, FreshIOC.Container.Resolve<IFreshNavigationService>("Rename"));

            await root.CoreMethods.PushNewNavigationServiceModal(modal);
            var first = Top();
            await first.CoreMethods.PushPageModel<StepPageModel, string>("second");
            var second = Top();
            // Popping the modal service from its second page closes both page models inside it,
            // and the root is activated again.
            await second.CoreMethods.PopModalNavigationService();

            Assert.Empty(Application.Current.MainPage.Navigation.ModalStack);
            Assert.Equal(new[] { "Init first", "Opened", "Activated", "Deactivated", "Closed" }, first.Log);
            Assert.Equal(new[] { "Init second", "Opened", "Activated", "Deactivated", "Closed" }, second.Log);
            Assert.Equal(new[] { "Init root", "Opened", "Activated", "Deactivated", "Activated" }, root.Log);
            Assert.True(root.IsAtNavigationTop);
        });

        [Fact]
        public Task AsyncCommandIsRefusedWhileItRuns() => OnMainThread(async () =>
        {
            var root = Start("Main");
            var command = root.WorkCommand;

            command.Execute(null);
            Assert.False(command.CanExecute(null));
            // This second Execute comes while the first is still waiting on Work, so it does not
            // start the body again. The property also hands back the same command on each read.
            command.Execute(null);
            Assert.Same(command, root.WorkCommand);
            Assert.Equal(1, root.WorkStarted);

            // Completing Work and yielding once lets the body finish, after which the command can
            // run again.
            root.Work.SetResult(true);
            await Task.Yield();
            Assert.True(command.CanExecute(null));
        });

        [Fact]
        public void ContainerBuildsPageModelsWithTheirServices()
        {
            var pageModel = FreshIOC.Container.Resolve<StepPageModel>();

            // The clock resolves to the same instance each time. Page models are new on each
            // resolve, and an unregistered navigation name throws.
            Assert.IsType<Clock>(pageModel.Clock);
            Assert.Same(pageModel.Clock, FreshIOC.Container.Resolve<IClock>());
            Assert.NotSame(pageModel, FreshIOC.Container.Resolve<StepPageModel>());
            Assert.Throws<InvalidOperationException>(() => FreshIOC.Container.Resolve<IFreshNavigationService>("Nowhere"));
        }
    }
}
