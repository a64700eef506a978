// Stand-in for FXServer's own part, the host: the resource folder, the connected players,
// carrying events to the scripts on one thread, and a record of the events sent to clients.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Threading;

namespace CitizenFX.Core
{
    public static class Host
    {
        public static string ResourcePath = "";
        public static List<BaseScript> Scripts = new List<BaseScript>();
        public static List<Player> Players = new List<Player>();
        public static List<SentEvent> Sent = new List<SentEvent>();
        internal static bool Canceled;
        static readonly HostThread thread = new HostThread();

        //Carries an event to every script and runs what it starts to the end; true when it was cancelled
        public static bool TriggerEvent(string eventName, Player source, params object[] args)
        {
            Canceled = false;
            thread.Run(() => Dispatch(eventName, source, args));
            return Canceled;
        }

        internal static void Post(Action action)
        {
            thread.Post(state => action(), null);
        }

        internal static void Dispatch(string eventName, Player source, object[] args)
        {
            foreach (BaseScript script in Scripts.ToArray())
            {
                if (!script.EventHandlers.TryGetValue(eventName, out EventHandlerEntry entry))
                    continue;

                foreach (Delegate callback in entry.Callbacks)
                {
                    ParameterInfo[] parameters = callback.Method.GetParameters();
                    object[] values = new object[parameters.Length];
                    int next = 0;
                    for (int i = 0; i < parameters.Length; i++)
                    {
                        Type type = parameters[i].ParameterType;
                        if (parameters[i].GetCustomAttribute<FromSourceAttribute>() != null)
                            values[i] = source;
                        else
                        {
                            object arg = args[next++];
                            values[i] = arg == null || type.IsInstanceOfType(arg) ? arg : Convert.ChangeType(arg, type, CultureInfo.InvariantCulture);
                        }
                    }
                    // A handler's exception leaves Dispatch wrapped in a TargetInvocationException
                    // and skips the remaining handlers; FXServer logs such errors and goes on with
                    // the other handlers.
                    callback.DynamicInvoke(values);
                }
            }
        }

        //The server's main thread: async handlers and their awaits go on here until all are done
        class HostThread : SynchronizationContext
        {
            readonly Queue<Action> queue = new Queue<Action>();
            int operations;

            public override void Post(SendOrPostCallback callback, object state)
            {
                lock (queue)
                {
                    queue.Enqueue(() => callback(state));
                    Monitor.Pulse(queue);
                }
            }

            public override void OperationStarted()
            {
                lock (queue)
                    operations++;
            }

            public override void OperationCompleted()
            {
                lock (queue)
                {
                    operations--;
                    Monitor.Pulse(queue);
                }
            }

            public void Run(Action action)
            {
                SynchronizationContext previous = Current;
                SetSynchronizationContext(this);
                try
                {
                    action();
                    while (true)
                    {
                        Action next;
                        lock (queue)
                        {
                            while (queue.Count == 0 && operations > 0)
                                Monitor.Wait(queue);
                            if (queue.Count == 0)
                                break;
                            next = queue.Dequeue();
                        }
                        next();
                    }
                }
                finally
                {
                    SetSynchronizationContext(previous);
                }
            }
        }
    }

    //An event sent to one player, or to all when Target is null
    public class SentEvent
    {
        public SentEvent(Player target, string name, object[] args)
        {
            Target = target;
            Name = name;
            Args = args;
        }

        public Player Target { get; }
        public string Name { get; }
        public object[] Args { get; }
    }
}
