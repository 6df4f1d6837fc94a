using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Galtadex.Mobile;
using Galtadex.Model;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace TalriZa.Pages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class BatchesPage : FreshBasePage
	{
		IList<ProjectModel> AllBatches = null;
		IEnumerable<ProjectModel> FilteredDeviceTypes;
		IBatchesViewModel _viewModel => ViewModel as IBatchesViewModel;

		public BatchesPage()
		{
			InitializeComponent();

			ListView.RegisterFoldableHeaderTemplate("HeaderTemplateId");
            BindingContext = ViewModel = BootStrapper.Resolve<IBatchesViewModel>();
        }

		protected async override void OnAppearing()
		{
			base.OnAppearing();
			ActionButton.IsVisible = false;

			//When the app starts fresh, we should delete all the cache files, so any leftovers from previous session won't interfere
			if (_viewModel.FirstEntry)
			{
				AppStateData.Instance.GoogleFolderFileName = null;
				AppStateData.Instance.GoogleLoggedUser = null;
				await FileStorage.GetInstance.EraseAll();
				_viewModel.FirstEntry = false;

				// Subscribed only on the first entry, so it is attached once per view model, not
				// once per appearance.
				MessageReceived += OnActionComplete;
			}
			
			// This handler is added on every appearance and removed in OnDisappearing, so each
			// settings change runs RefreshListAsync once.
			AppSettings.Instance.PropertyChanged += OnPropertyChanged;
			await _viewModel.InitializeDeviceTypes();
			// A zero Projects bit means defaults were never applied; setting the bit afterwards
			// keeps SetBatchesDefaults from running again.
			if ((AppPreferences.Instance.Priority & PriorityType.Projects) == 0) //Priority after reset / fresh install
			{
				await _viewModel.SetBatchesDefaults();
				AppPreferences.Instance.SetProjectsPriority();
			}
			await _viewModel.InitializeAppDataAsync();

			// Filled only once per page instance, so later appearances keep the first snapshot and
			// a reset filter can still show batches added before it.
			AllBatches ??= new List<ProjectModel>(ViewModel.Items.AllBatches); //We keep all the batches in a separate list, so the user could see them all when he wants to reset the filter
			var projectTypes = ViewModel.Items.ProjectTypes;
			var filter = AppSettings.Instance.BatchesFilter;

			/*
			 * For each project type we get a list of batches that need to be displayed in a single foldable property.
			 * The fields names are passed on binding context, so they can be found by the balance label.
			 * Note: fields must consist the word "Folded", so when templates are selected the will be binded correctly.
			 */
			var headers = new List<ProjectType>();
			var array = new[]
			{
				new
				{
					// Where is deferred, so the filter runs only when the ObservableCollection
					// below enumerates it.
					Projects = projectTypes.Egg.Where(b => filter.Invoke(b)),
					Field = "EggFolded",
					Type = ProjectTypes.Egg,
				},
				new
				{
					Projects = projectTypes.Chick.Where(b => filter.Invoke(b)),
					Field = "ChickFolded",
					Type = ProjectTypes.Chick,
				},
				new
				{
					Projects = projectTypes.Breeding.Where(b => filter.Invoke(b)),
					Field = "BreedingFolded",
					Type = ProjectTypes.Breeding,
				},
				new
				{
					Projects = projectTypes.Laying.Where(b => filter.Invoke(b)),
					Field = "LayingFolded",
					Type = ProjectTypes.Laying,
				},
				new
				{
					Projects = projectTypes.Forcing.Where(b => filter.Invoke(b)),
					Field = "ForcingFolded",
					Type = ProjectTypes.Forcing,
				}
			};

			foreach (var item in array)
			{
				headers.Add(new ProjectType
				{
					Projects = new ObservableCollection<ProjectModel>(item.Projects),
					Field = item.Field,
					Type = item.Type
				});
			}

			// OrderBy sorts by the enum value, so the declaration order of ProjectTypes decides
			// the section order, not the order of the array above.
			ListView.ItemsSource = await Task.Run(() => headers.OrderBy(h => h.Type).ToList()); //Needed to wrap it in run, so sorting will execute in another thread
		}

		protected override void OnDisappearing()
		{
			AppSettings.Instance.PropertyChanged -= OnPropertyChanged;
			base.OnDisappearing();
		}

		private async void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (AppSettings.Instance.IsSimple && ViewModel is IBatchesViewModel)
				ViewModel = BootStrapper.Resolve<IBatchesViewModel>();

			await RefreshListAsync();
		}

		private async Task RefreshListAsync()
		{
			// Nothing to refresh until OnAppearing has taken the first snapshot.
			if (AllBatches == null)
				return;

			FilteredDeviceTypes = AppSettings.Instance.BatchesFilter is not null
				? AllBatches.Where(b => AppSettings.Instance.BatchesFilter.Invoke(b))
				: AllBatches;

			var projectTypes = ViewModel.Items.ProjectTypes;
			((FoldableItemsSource<ProjectType>)ListView.ItemsSource).ForEach(async (header) => header.Projects = await Task.Run(() => GetOrderedProjects(projectTypes, header.Type)));

			// An empty filter result becomes null rather than an empty collection, so bindings see
			// no list at all.
			var items = FilteredDeviceTypes == null || FilteredDeviceTypes.Count() == 0
				? null
				: new ObservableCollection<ProjectModel>(FilteredDeviceTypes);

			ViewModel.Items.AllBatches = items;
		}

		protected Func<ProjectModel, bool> Filter(ProjectTypes projectType)
		{
			// The placeholder is replaced with the view model field name, so Egg becomes
			// "_collapsedEggFolded".
			string collapseField = "{0}Folded";

			switch (projectType)
			{
				case ProjectTypes.Egg:
					collapseField = string.Format(collapseField, nameof(BatchesViewModel._collapsedEgg));
					break;
				case ProjectTypes.Chick:
					collapseField = string.Format(collapseField, nameof(BatchesViewModel._collapsedIncubation));
					break;
				case ProjectTypes.Breeding:
					collapseField = string.Format(collapseField, nameof(BatchesViewModel._collapsedBreeder));
					break;
				case ProjectTypes.Laying:
					collapseField = string.Format(collapseField, nameof(BatchesViewModel._collapsedLayer));
					break;
				case ProjectTypes.Forcing:
					collapseField = string.Format(collapseField, nameof(BatchesViewModel._collapsedForcing));
					break;
			}

			// The field is looked up by name on this page type each time the predicate runs,
			// ignoring case; if no field of that name exists, GetField returns null and GetValue
			// throws.
			return p => p.ProjectType == projectType && (bool)GetType().GetField(collapseField, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.IgnoreCase).GetValue(this);
		}

		protected IList<ProjectModel> GetOrderedProjects(ProjectTypesList projectTypes, ProjectTypes type)
		{
			return type switch
			{
				ProjectTypes.Egg => projectTypes.Egg.Where(Filter(ProjectTypes.Egg)).OrderBy(b => b).ToList(),
				ProjectTypes.Chick => projectTypes.Chick.Where(Filter(ProjectTypes.Chick)).OrderBy(b => b).ToList(),
				ProjectTypes.Breeding => projectTypes.Breeding.Where(Filter(ProjectTypes.Breeding)).OrderBy(b => b).ToList(),
				ProjectTypes.Laying => projectTypes.Laying.Where(Filter(ProjectTypes.Laying)).OrderBy(b => b).ToList(),
				ProjectTypes.Forcing => projectTypes.Forcing.Where(Filter(ProjectTypes.Forcing)).OrderBy(b => b).ToList(),
				_ => null,
			};
		}

		protected void OnTypeClicked(object sender, EventArgs e)
		{
			// A tap index of -1 and no item mark this as a header click rather than a row tap.
			ListView_OnItemTapped(sender, new ItemTappedEventArgs(null, sender, -1));
		}

		protected void OnExpand(object sender, EventArgs e)
		{
			if (sender is Image image)
			{
				// The image sits two levels below the header element the click handler expects.
				OnTypeClicked(image.Parent.Parent, e);
				return;
			}

			var boxView = ((ContentView)((ContentView)sender).Content);
			// Relies on the arrow being the second child of the grid; changing the template layout
			// breaks this cast.
			var arrow = (Image)((Grid)boxView.Content).Children.ElementAt(1);
			OnTypeClicked(arrow.Parent.Parent, e);
		}
	}
}
