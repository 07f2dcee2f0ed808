/*
 * Three immutable event payloads: subscription changes, value changes and value distributions.
 * Each carries a tag and a local-time stamp taken when the object is built.
 */
using System;

namespace VALTABEX.Project.Extensions.ModbusConnect.Logic.Engine
{
    public class SubscribeEventArgs : EventArgs
    {
        public readonly String Tag;
        public readonly String ClientLocation;
        public readonly Boolean IsSubscribed;
        /// <summary>
        /// The initializer runs before the constructor body. TimeStamp therefore records when the
        /// args were created, not when a handler reads them.
        /// </summary>
        public readonly DateTime TimeStamp = DateTime.Now;

        /// <param name="tag"></param>
        /// <param name="clientLocation"></param>
        /// <param name="isSubscribed"></param>
        public SubscribeEventArgs(String tag, String clientLocation, Boolean isSubscribed)
        {
            Tag = tag;
            ClientLocation = clientLocation;
            IsSubscribed = isSubscribed;
        }
    }

    public class ValueChangeEventArgs : EventArgs
    {
        public readonly String Tag;
        public readonly object Value;
        public readonly DateTime TimeStamp = DateTime.Now;

        public ValueChangeEventArgs(String tag, object value)
        {
            Tag = tag;
            Value = value;
        }
    }

    /// <summary>
    /// Same shape as ValueChangeEventArgs, kept as a separate type.
    /// </summary>
    public class ValueDistributionEventArgs : EventArgs
    {
        public readonly String Tag;
        public readonly object Value;
        public readonly DateTime TimeStamp = DateTime.Now;

        public ValueDistributionEventArgs(String tag, object value)
        {
            Tag = tag;
            Value = value;
        }
    }
}
