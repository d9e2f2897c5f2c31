/*
 * Base for view models that show gender-specific content: a busy flag, a title, an attached view
 * and the gender being shown, plus an asynchronous Refresh that every subclass must implement.
 */
using GuestMobileApp.Manager;
using GuestMobileApp.Util;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace GuestMobileApp.ViewModels.Components
{
    public abstract class AbstractGenderedViewModel : BaseViewModel
    {
        
        public View View { get; set; }
        private bool isBusy;
        public bool IsBusy { get => isBusy; set => SetProperty(ref isBusy, value); }
        public string Title { get; set; }
        public Gender CurrentGender { get; set; }
        private readonly IPopupUtil popupUtil = Configuration.Context.Resolve<IPopupUtil>();

        protected AbstractGenderedViewModel()
        {
        }

        /// <summary>
        /// Subclasses reload their content for CurrentGender here.
        /// </summary>
        public abstract Task Refresh();
    }
}
