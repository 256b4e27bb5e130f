/*
 * Envelope is a message container exchanged between stations. It holds a message type, sender,
 * receiver, text, station status and a creation time. Any payload is stored as a JSON string
 * through SetData and read back with GetData, so a receiver has to know which type to ask for. The
 * two static factories build ready-made Hub-to-Gui notices that a service stopped or started.
 */
using System;
using System.Runtime.Serialization;
using ElreRo.Common.Extensions;

namespace ElreRo.Common.Comunication
{
    [Serializable]
    [KnownType(typeof(Type))]
    public class Envelope
    {
        public Envelope()
        {
            // Stamped with local time when the object is built; a deserializer that sets Date
            // afterwards replaces this value.
            Date = DateTime.Now;
        }

        public MessageType Type { get; set; }
        public Station Sender { get; set; }

        public Station Receiver { get; set; }

        public string Text { get; set; }

        public DateTime Date { get; set; }

        public StationStatus StationStatus { get; set; }

        public string SerializedData { get; set; }

        public override string ToString()
        {
            return $"{Date} - {Type} : {Text}";
        }

        public void SetData<T>(T data)
        {
            // A null payload leaves any earlier SerializedData in place rather than clearing it.
            if (data == null)
            {
                return;
            }

            SerializedData = data.JsonSerialize();
        }

        /// <summary>
        /// Falls back when there is no payload and also when deserializing throws, since the
        /// handler lambda returns the same value. For example, GetData&lt;int&gt;(5) on an empty
        /// envelope returns 5, and GetData&lt;int&gt;() returns 0.
        /// </summary>
        public T GetData<T>(object defaultValue = null)
        {
            return TryCatch.Exec(() =>
            {
                if (string.IsNullOrEmpty(SerializedData))
                {
                    return defaultValue == null ? default(T) : (T)defaultValue;
                }

                return SerializedData.JsonDeserialize<T>();
            }, ex => defaultValue == null ? default(T) : (T)defaultValue);
        }

        public static Envelope ServiceStopped()
        {
            return new Envelope { Receiver = Station.Gui, Sender = Station.Hub, Type = MessageType.ServiceStoped };
        }

        public static Envelope ServiceStarted()
        {
            return new Envelope { Receiver = Station.Gui, Sender = Station.Hub, Type = MessageType.ServiceStarted };
        }
    }
}
