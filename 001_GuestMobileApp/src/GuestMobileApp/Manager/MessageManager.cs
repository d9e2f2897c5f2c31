/*
 * Wraps a Xamarin.Forms IMessagingCenter so pages and view models can publish and listen for named
 * events without holding references to each other. Each message name is a static property that
 * returns its own name. Each Send method picks a name, builds or forwards a payload, and uses this
 * manager as the sender when none is given. Some sends fan out: a store update, login or logout
 * also triggers reservation, product or home refreshes. Every send types its sender as object, so
 * a subscription matches only when it is registered with object as the sender type.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace GuestMobileApp.Manager
{
	public class MessageManager
	{
		
		/// <summary>
		/// The injected hub that every Subscribe, Unsubscribe and Send call here delegates to.
		/// </summary>
		private readonly IMessagingCenter messagingCenter;
		/// <summary>
		/// Through PropertyName's CallerMemberName, each of these getters returns its own name, so
		/// RefreshReservations yields "RefreshReservations". Renaming a property changes the
		/// message text that subscribers match on.
		/// </summary>
		public static string RegisteredForNotifications { get { return PropertyName(); } }
		public static string CreatedIxdeliaAccount { get { return PropertyName(); } }
		public static string FailedToCreateIxdeliaAccount { get { return PropertyName(); } }
		public static string RefreshReservations { get { return PropertyName(); } }
		public static string RefreshProducts { get { return PropertyName(); } }
		public static string RefreshProduct { get { return PropertyName(); } }
		public static string RefreshLoyalty { get { return PropertyName(); } }
		public static string StoreUpdate { get { return PropertyName(); } }
		public static string LoginNotification { get { return PropertyName(); } }
		public static string LogoutNotification { get { return PropertyName(); } }
		public static string CloseColorSwatches { get { return PropertyName(); } }
		public static string CreatedReservation { get { return PropertyName(); } }
		public static string CancelledReservation { get { return PropertyName(); } }
		public static string CompletedContactDetailsPopup { get { return PropertyName(); } }
		public static string CompletedNotificationsRepromptPopup { get { return PropertyName(); } }
		public static string OnGenderAvailabilityUpdate { get { return PropertyName(); } }
		public static string OnStart { get { return PropertyName(); } }
		public static string OnSleep { get { return PropertyName(); } }
		public static string OnResume { get { return PropertyName(); } }
		public static string CreatedFavorite { get { return PropertyName(); } }
		public static string DeletedFavorite { get { return PropertyName(); } }
		public static string UpdatedLocationAuthorization { get { return PropertyName(); } }
        public static string HomeRefresh { get { return PropertyName(); } }
		
		public MessageManager(IMessagingCenter messagingCenter)
		{
			this.messagingCenter = messagingCenter;
		}

		/// <summary>
		/// Registers with object as the sender type, which is the type every send below uses. A
		/// non-null source limits delivery to that one sender.
		/// </summary>
		public void Subscribe<TArgs>(object subscriber, string message, Action<object, TArgs> callback, object source = null)
		{
			messagingCenter.Subscribe(subscriber, message, callback, source);
		}

		/// <summary>
		/// A typed-sender variant. This class sends with the sender typed as object, so a
		/// subscription made here receives those messages only when TSender is object.
		/// </summary>
		public void Subscribe<TSender, TArgs>(object subscriber, string message, Action<TSender, TArgs> callback, TSender source = null)
			where TSender : class
		{
			messagingCenter.Subscribe(subscriber, message, callback, source);
		}

		public void Unsubscribe<TSender, TArgs>(object subscriber, string message)
			where TSender : class
		{
			messagingCenter.Unsubscribe<TSender, TArgs>(subscriber, message);
		}

		/// <summary>
		/// Removes a subscription made through the object-sender Subscribe overload. TArgs must
		/// match the type used when subscribing.
		/// </summary>
		public void Unsubscribe<TArgs>(object subscriber, string message)
		{
			messagingCenter.Unsubscribe<object, TArgs>(subscriber, message);
		}


		public void SendRegisteredForNotifications(object sender, Dictionary<string, object> args = null)
		{
			// A null payload is replaced with an empty dictionary, so subscribers to this message
			// never receive null args.
			if (args == null)
			{
				args = new Dictionary<string, object>();
			}

			messagingCenter.Send(sender ?? this, RegisteredForNotifications, args);
		}

		public void SendCreatedIxdeliaAccount(object sender, Dictionary<string, object> args = null)
		{
			
			// Unlike SendRegisteredForNotifications, args is forwarded as is, so subscribers may
			// receive null.
			messagingCenter.Send(sender ?? this, CreatedIxdeliaAccount, args);
		}

		public void SendFailedToCreateIxdeliaAccount(object sender, Dictionary<string, object> args = null)
		{

			messagingCenter.Send(sender ?? this, FailedToCreateIxdeliaAccount, args);
		}

		public void SendReservationRefresh(object sender, Dictionary<string, object> args = null)
		{
			messagingCenter.Send(sender ?? this, RefreshReservations, args);
		}

        public void SendLoyaltyRefresh(object sender, Model.LoyaltyResponse loyalty = null)
        {
            // The payload is a LoyaltyResponse rather than a dictionary, so subscribers must
            // register LoyaltyResponse as their argument type.
            messagingCenter.Send(sender ?? this, RefreshLoyalty, loyalty);
        }
        

		public void SendProductRefresh(object sender, bool scrollToTop = false, Dictionary<string, object> args = null)
		{
			if (scrollToTop)
			{
				if (args == null)
				{
					args = new Dictionary<string, object>();
				}

				// Adds to the caller's own dictionary in place. Add throws if that dictionary
				// already holds a scrollTo key.
				args.Add("scrollTo", 0);
			}
			messagingCenter.Send(sender ?? this, RefreshProducts, args);
		}

		/// <summary>
		/// The product id is wrapped in a new dictionary under "productId", so callers cannot pass
		/// extra args with it.
		/// </summary>
		public void SendCreatedReservation(string productId, object sender = null)
		{
			var args = new Dictionary<string, object>
			{
				{"productId", productId}
			};

			messagingCenter.Send(sender ?? this, CreatedReservation, args);
		}

		public void SendCancelledReservation(string productId, object sender = null)
		{
			var args = new Dictionary<string, object>
			{
				{"productId", productId}
			};

			messagingCenter.Send(sender ?? this, CancelledReservation, args);
		}

        public void SendStoreUpdate(object sender, int storeNumber, Dictionary<string, object> args = null)
		{
			if (args == null)
			{
				args = new Dictionary<string, object>();
			}

			// Both keys go into the caller's dictionary with Add, which throws if either key is
			// already present.
			args.Add("storeNumber", storeNumber);
			args.Add("scrollTo", 0);
			messagingCenter.Send(sender ?? this, StoreUpdate, args);
			// StoreUpdate and RefreshReservations receive the same dictionary object, so a change
			// a StoreUpdate handler makes to it is seen by RefreshReservations handlers.
			messagingCenter.Send(sender ?? this, RefreshReservations, args);
            // Sent with no argument, so it reaches only subscriptions registered without an
            // argument type.
            messagingCenter.Send(sender ?? this, HomeRefresh);

		}

		public void SendLoginNotification(object sender, Dictionary<string, object> args = null)
		{
			if (args == null)
			{
				args = new Dictionary<string, object>();
			}

			// Login fans out to reservation and single-product refreshes, passing the same args
			// object to each.
			messagingCenter.Send(sender ?? this, LoginNotification, args);
			messagingCenter.Send(sender ?? this, RefreshReservations, args);
			messagingCenter.Send(sender ?? this, RefreshProduct, args);
		}

		/// <summary>
		/// Mirrors SendLoginNotification, with the logout message sent first.
		/// </summary>
		public void SendLogoutNotification(object sender, Dictionary<string, object> args = null)
		{
			if (args == null)
			{
				args = new Dictionary<string, object>();
			}

			messagingCenter.Send(sender ?? this, LogoutNotification, args);
			messagingCenter.Send(sender ?? this, RefreshReservations, args);
			messagingCenter.Send(sender ?? this, RefreshProduct, args);
		}

		public void SendCloseColorSwatches(object sender = null)
		{
			// Messages sent without an argument, like this one, match only subscriptions
			// registered without an argument type.
			messagingCenter.Send(sender ?? this, CloseColorSwatches);
		}

        public void SendHomeRefresh(object sender = null)
        {
            messagingCenter.Send(sender ?? this, HomeRefresh);
        }
        

		public void SendCompletedContactDetailsPopup(object sender = null)
		{
			messagingCenter.Send(sender ?? this, CompletedContactDetailsPopup);
		}

		public void SendCompletedNotificationsRepromptPopup(object sender = null)
		{
			messagingCenter.Send(sender ?? this, CompletedNotificationsRepromptPopup);
		}

		/// <summary>
		/// The list is passed as is, so subscribers need List&lt;StoreGenderAvailability&gt; as
		/// their argument type.
		/// </summary>
		public void SendGenderAvailabilityUpdate(List<Model.StoreGenderAvailability> storeGenderAvailabilities, object sender = null)
		{
			messagingCenter.Send(sender ?? this, OnGenderAvailabilityUpdate, storeGenderAvailabilities);
		}

		public void SendOnStart(object sender = null)
		{
			messagingCenter.Send(sender ?? this, OnStart);
		}

		public void SendOnSleep(object sender = null)
		{
			messagingCenter.Send(sender ?? this, OnSleep);
		}

		public void SendOnResume(object sender = null)
		{
			messagingCenter.Send(sender ?? this, OnResume);
		}

		public void SendCreatedFavorite(Model.Favorite favorite, object sender = null)
		{
			messagingCenter.Send(sender ?? this, CreatedFavorite, favorite);
		}

		public void SendDeletedFavorite(Model.Favorite favorite, object sender = null)
		{
			messagingCenter.Send(sender ?? this, DeletedFavorite, favorite);

		}

		/// <summary>
		/// Uses the same message name as the Favorite overload but a different payload type, so
		/// each send reaches only the subscribers registered for its own argument type.
		/// </summary>
		public void SendDeletedFavorite(ViewModels.Favorites.FavoriteViewModel favorite, object sender = null)
		{
			messagingCenter.Send(sender ?? this, DeletedFavorite, favorite);

		}

		public void SendUpdatedLocationAuthorization(LocationAuthorizationStatus authorized, object sender = null)
		{
			messagingCenter.Send(sender ?? this, UpdatedLocationAuthorization, authorized);
		}
		
		/// <summary>
		/// The compiler fills key with the calling member's name, so each static property above
		/// returns its own name. Passing an explicit argument would override it.
		/// </summary>
		private static string PropertyName([System.Runtime.CompilerServices.CallerMemberName] string key = null)
		{
			return key;
	}
}
}
