/*
 * Forwards sends, subscriptions and unsubscriptions to the Xamarin.Forms MessagingCenter, keyed by
 * a message string, with or without a typed argument. Because the sender parameters are typed
 * object, every call registers or sends with object as the sender type. A subscription made here
 * therefore only receives sends that also use object as the sender type, such as those made
 * through these wrappers.
 */
#region Using Directives

using System;





using Xamarin.Forms;

#endregion



namespace TalriZa.Helpers
{
    public static class MessagingCenterHelper
    {
        public static void Send(object sender, string message)
        {
            MessagingCenter.Send(sender, message);
        }

        public static void Send <TArgs>(object sender, string message, TArgs args)
        {
            MessagingCenter.Send(sender, message, args);
        }

        public static void Subscribe(object subscriber, string message, Action<object> callback, object source  = null)
        {
            MessagingCenter.Subscribe(subscriber, message, callback, source);
        }

        /// <summary>
        /// A non-null source limits delivery to messages sent by that exact object.
        /// </summary>
        public static void Subscribe <TArgs>(object subscriber, string message, Action<object, TArgs> callback, object source = null)
        {
            MessagingCenter.Subscribe(subscriber, message, callback, source);
        }

        public static void Unsubscribe(object subscriber, string message)
        {
            MessagingCenter.Unsubscribe <object>(subscriber, message);
        }

        /// <summary>
        /// TArgs must match the type used when subscribing, or the subscription is not removed.
        /// </summary>
        public static void Unsubscribe <TArgs>(object subscriber, string message)
        {
            MessagingCenter.Unsubscribe <object, TArgs>(subscriber, message);
        }
    }
}
