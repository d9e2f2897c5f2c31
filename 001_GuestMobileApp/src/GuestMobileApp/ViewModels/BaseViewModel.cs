/*
 * A base for view models that raises change notifications for bindings. SetProperty is the usual
 * way a property setter reports a change.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using GuestMobileApp.Configuration;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels
{
	public class BaseViewModel : INotifyPropertyChanged
	{
		protected BaseViewModel()
		{
		}

		public event Xamarin.Forms.PropertyChangingEventHandler PropertyChanging;
		public event PropertyChangedEventHandler PropertyChanged;

		public void NotifyPropertyChanged(string propertyName, object sender = null)
		{
			OnPropertyChanged(propertyName, sender);
		}

		/// <summary>
		/// Equal values return false and raise no events. Otherwise PropertyChanging fires, the
		/// field is written, PropertyChanged fires and true is returned, so setters can run
		/// follow-up work only on a real change.
		/// </summary>
		protected bool SetProperty<T>(ref T storage, T value,
			[CallerMemberName] string propertyName = null)
		{
			if (Equals(storage, value))
			{
				return false;
			}

			OnPropertyChanging(propertyName);
			storage = value;
			OnPropertyChanged(propertyName);
			return true;
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null, object sender = null)
		{
			this.PropertyChanged?.Invoke(sender ?? this, new PropertyChangedEventArgs(propertyName));
		}

		protected virtual void OnPropertyChanging([CallerMemberName] string propertyName = null, object sender = null)
		{
			this.PropertyChanging?.Invoke(sender ?? this, new Xamarin.Forms.PropertyChangingEventArgs(propertyName));
		}

		/// <summary>
		/// A no-op hook that subclasses can override.
		/// </summary>
		public virtual void CleanUp()
		{

		}
	}
}
