using LcComponents.ConfiguratorServicesClasses;
using LcComponents.SupportingClasses;
using LcComponents;

namespace AlvaNor.Services
{
	/// <summary>
	/// Maui (and WinUI) implementation of IAppCommands.
	/// Delegates to AppViewModel so the same file lifecycle logic is used as on web.
	/// </summary>
	internal class MauiAppCommands : IAppCommands
	{
		/// <summary>
		/// Every command delegates here, so file lifecycle rules live in the view model.
		/// </summary>
		readonly AppViewModel _appViewModel;

		public MauiAppCommands(AppViewModel appViewModel)
		{
			_appViewModel = appViewModel;
		}

		//We want to open a new app instance
		public bool CanOpenNewInstance => true;

		//We want to open a new app instance
		public void NewAppInstance()
		{
			_appViewModel.OnNewAppInstance();
		}

		public Task OpenProjectAsync()
		{
			// The returned task is already complete, so callers do not wait for the open to
			// finish.
			_appViewModel.OnOpenProject();
			return Task.CompletedTask;
		}

		/// <summary>
		/// Plain save passes force: false.
		/// </summary>
		public Task SaveProjectAsync() => _appViewModel.OnSaveProject(force: false);

		public Task SaveProjectAsAsync() => _appViewModel.OnSaveProjectAs();
	}
}
