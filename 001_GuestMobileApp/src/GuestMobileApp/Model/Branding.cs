namespace GuestMobileApp.Model
{
}
