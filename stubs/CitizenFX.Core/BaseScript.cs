// Stand-in for FXServer's scripting API (CitizenFX.Core): only the members the resource calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace CitizenFX.Core
{
    public abstract class BaseScript
    {
        //FXServer registers each script it creates
        protected BaseScript()
        {
            Host.Scripts.Add(this);
        }

        protected internal EventHandlerDictionary EventHandlers { get; } = new EventHandlerDictionary();

        protected IEnumerable<Player> Players => Host.Players;

        public static Task Delay(int msecs)
        {
            return Task.Delay(msecs);
        }

        public static void TriggerClientEvent(string eventName, params object[] args)
        {
            // Only recorded in Host.Sent; FXServer would send the event to every connected client.
            Host.Sent.Add(new SentEvent(null, eventName, args));
        }
    }

    public class EventHandlerDictionary : Dictionary<string, EventHandlerEntry>
    {
        public new EventHandlerEntry this[string eventName]
        {
            get
            {
                if (!TryGetValue(eventName, out EventHandlerEntry entry))
                {
                    entry = new EventHandlerEntry();
                    base[eventName] = entry;
                }
                return entry;
            }
            set { base[eventName] = value; }
        }
    }

    public class EventHandlerEntry
    {
        public List<Delegate> Callbacks { get; } = new List<Delegate>();

        public static EventHandlerEntry operator +(EventHandlerEntry entry, Delegate callback)
        {
            entry.Callbacks.Add(callback);
            return entry;
        }
    }

    [AttributeUsage(AttributeTargets.Parameter)]
    public class FromSourceAttribute : Attribute
    {
    }

    public class Player
    {
        public Player(string handle)
        {
            Handle = handle;
        }

        public string Handle { get; }

        public void TriggerEvent(string eventName, params object[] args)
        {
            // Recorded with this player as the target instead of being sent to that client.
            Host.Sent.Add(new SentEvent(this, eventName, args));
        }
    }

    public static class Debug
    {
        public static void WriteLine(string data)
        {
            Console.WriteLine(data);
        }
    }

    public struct Vector3
    {
        public float X, Y, Z;
    }

    public struct Vector4
    {
        public float X, Y, Z, W;
    }
}
