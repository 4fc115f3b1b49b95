/*
 * Declares the service contracts that the shared app resolves from FreshIOC. StorageService and
 * ServiceLayer are plain property holders. MainActivity registers one instance of each, so every
 * consumer that resolves them sees the same order and profile.
 */
using System;
using System.Collections.Generic;
using SylaFen.Models;
using SylaFen.Models.AAAA.Application;
using SylaFen.Models.AAAA.CartOrder;

namespace SylaFen.Services
{
    public interface IDateTimeService
    {
        DateTime GetLocalTimeNow();
    }

    public interface IStorageService
    {
        /// <summary>
        /// Null until something sets it. MainActivity's Google Pay handler reads it, and its
        /// merchant location, without a null check.
        /// </summary>
        ModelOrderData OrderData { get; set; }
    }

    /// <summary>
    /// Holds the current order; the shared app fills it from its server.
    /// </summary>
    public class StorageService : IStorageService
    {
        public ModelOrderData OrderData { get; set; }
    }
}

namespace SylaFen.Services.Interfaces
{
    public interface IUpdateService
    {
        System.Threading.Tasks.Task<bool> CheckForUpdates();
        System.Threading.Tasks.Task OpenStore();
    }

    public interface IServiceLayer
    {
        ModelApplicationProfile CurrentApplicationProfile { get; set; }
    }

    /// <summary>
    /// Holds the application profile the shared app loaded from its server.
    /// </summary>
    public class ServiceLayer : IServiceLayer
    {
        public ModelApplicationProfile CurrentApplicationProfile { get; set; }
    }

    public interface IFirebaseLogger
    {
        /// <summary>
        /// User ids are longs here and in Login and SignUp, but LogOut takes its user id as a
        /// string.
        /// </summary>
        void AddPaymentMethod(string card, long userId);
        void AddShippingInfo(string user, string deliveryZoneId);
        void AddToCart(CartOrderItem cartOrderItem);
        void AppOpen();
        void BeginCheckout(string menuId);
        /// <summary>
        /// The product lists use the Product type of the mParticle Xamarin library.
        /// </summary>
        void ECommercePurchase(List<mParticle.Xamarin.Product> products);
        void Login(long userId);
        void LogOut(string email, string userId);
        void Purchase(List<mParticle.Xamarin.Product> products);
        void RemoveFromCart(List<mParticle.Xamarin.Product> products);
        void SelectItem(string menuId, string menuItemId);
        void SelectPromotion(string item);
        void SignUp(long userId);
        void ViewCard(string card);
        void ViewItem(string itemId);
        void ViewItemList(string listId);
    }
}
