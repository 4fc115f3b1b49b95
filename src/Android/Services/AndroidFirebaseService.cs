/*
 * Implements IFirebaseLogger by logging Firebase Analytics events. Each method builds a fresh
 * Bundle of string parameters from its arguments and logs it under a fixed event name, through the
 * FirebaseAnalytics instance for the stored context. Object and list arguments are serialized to
 * JSON and arrive as a single text parameter rather than as structured items. Apart from the
 * context, no state is kept between calls.
 */
using Android.OS;
using Xamarin.Forms;
using Newtonsoft.Json;
using System.Collections.Generic;
using SylaFen.Services.Interfaces;
using Firebase.Analytics;
using Android.Content;


namespace SylaFen.Android.Services
{
    public class AndroidFirebaseService : IFirebaseLogger
    {
        /// <summary>
        /// Context used on every call to look up the analytics instance.
        /// </summary>
        private readonly Context _context;
        public AndroidFirebaseService(Context context)
        {
            this._context = context;
        }


        public void AddPaymentMethod(string card, long userId)
        {
            var parameters = new Bundle();
            parameters.PutString("card", card);
            // Numeric ids are sent as decimal text, e.g. 42 becomes "42".
            parameters.PutString("userId", userId.ToString());
            // If GetInstance returns null, the event is dropped without an error.
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("add_payment_info", parameters);
          
        }

        public void AddShippingInfo(string user, string deliveryZoneId)
        {
            var parameters = new Bundle();
            parameters.PutString("user", user);
            parameters.PutString("deliveryZoneId", deliveryZoneId);
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("add_shipping_info", parameters);
        }

        public void AddToCart(Models.AAAA.CartOrder.CartOrderItem cartOrderItem)
        {
            var parameters = new Bundle();
            // The whole cart item becomes one JSON string under the cartOrderItem key.
            parameters.PutString("cartOrderItem", JsonConvert.SerializeObject(cartOrderItem));
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("add_to_cart", parameters);
        }

        public void AppOpen()
        {
            var parameters = new Bundle();
            // Logged with an empty bundle, so app_open carries no parameters.
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("app_open", parameters);
        }

        public void BeginCheckout(string menuId)
        {
            var parameters = new Bundle();
            parameters.PutString("menuId", menuId);
            FirebaseAnalytics.GetInstance( this._context)?.LogEvent("begin_checkout", parameters);
        }

        public void ECommercePurchase(List<mParticle.Xamarin.Product> products)
        {
            var parameters = new Bundle();
            // Same payload shape as Purchase and RemoveFromCart, but recorded under
            // ecommerce_purchase.
            parameters.PutString("products", JsonConvert.SerializeObject(products));
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("ecommerce_purchase", parameters);
        }

        public void Login(long userId)
        {
            var parameters = new Bundle();
            parameters.PutString("userId", userId.ToString());
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("login", parameters);
        }

        public void LogOut(string email, string userId)
        {
            var parameters = new Bundle();
            parameters.PutString("userId", userId);
            parameters.PutString("email", email);
            // Firebase event names are case-sensitive, so this one is recorded as Logout.
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("Logout", parameters);
        }

        public void Purchase(List<mParticle.Xamarin.Product> products)
        {
            var parameters = new Bundle();
            // The product list is serialized as a whole, so an empty list is sent as "[]".
            parameters.PutString("products", JsonConvert.SerializeObject(products));
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("purchase", parameters);
        }

        public void RemoveFromCart(List<mParticle.Xamarin.Product> products)
        {
            var parameters = new Bundle();
            // Removed products are sent as one JSON array string under products.
            parameters.PutString("products", JsonConvert.SerializeObject(products));
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("remove_from_cart", parameters);
        }

        public void SelectItem(string menuId, string menuItemId)
        {
            var parameters = new Bundle();
            parameters.PutString("menuId", menuId);
            parameters.PutString("menuItemId", menuItemId);
            // Both ids go as separate string parameters; a null id is stored as a null value.
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("select_item", parameters);
        }

        public void SelectPromotion(string item)
        {
            var parameters = new Bundle();
            parameters.PutString("item", item);
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("select_promotion", parameters);
        }

        public void SignUp(long userId)
        {
            var parameters = new Bundle();
            // The id is JSON-serialized rather than converted with ToString, but for a long both
            // give the same digits, e.g. 42 becomes "42".
            parameters.PutString("userId", JsonConvert.SerializeObject(userId));
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("sign_up", parameters);
        }

        public void ViewCard(string card)
        {
            var parameters = new Bundle();
            // Logs view_cart with an empty bundle.
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("view_cart", parameters);
        }

        public void ViewItem(string itemId)
        {
            var parameters = new Bundle();
            parameters.PutString("itemId", itemId);
            // Sent under the itemId key, with the same pattern as ViewItemList.
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("view_item", parameters);
        }

        public void ViewItemList(string listId)
        {
            var parameters = new Bundle();
            parameters.PutString("listId", listId);
            FirebaseAnalytics.GetInstance(this._context)?.LogEvent("view_item_list", parameters);
        }
    }
}
