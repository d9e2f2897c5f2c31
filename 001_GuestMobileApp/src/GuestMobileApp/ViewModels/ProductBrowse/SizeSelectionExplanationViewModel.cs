/*
 * Backs a size selection explanation popup whose one command closes every open popup through the
 * resolved IPopupUtil.
 */
using Xamarin.Forms;
using GuestMobileApp.Configuration;
using GuestMobileApp.Util;

namespace GuestMobileApp.ViewModels.ProductBrowse
{
    public class SizeSelectionExplanationViewModel : BaseViewModel
    {
        private readonly IPopupUtil popupUtil = Context.Resolve<IPopupUtil>();

        public SizeSelectionExplanationViewModel()
        {
            // The command can run only while IsBusy is false.
            CloseCommand = new Command(Close, () => !IsBusy);
        }

        /// <summary> Whether actions are locked due to overlapping busy actions</summary>
        public bool IsBusy
        {
            get => isbusy;
            set => SetProperty(ref isbusy, value);
        }

        /// <summary> Closes all open popups</summary>
        public Command CloseCommand
        {
            get => closeCommand;
            set => SetProperty(ref closeCommand, value);
        }

        private void Close()
        {
            // IsBusy is set around the CloseAll call, which runs synchronously within this method.
            IsBusy = true;
            popupUtil.CloseAll();
            IsBusy = false;
        }

        private bool isbusy;
        private Command closeCommand;
    }
}
