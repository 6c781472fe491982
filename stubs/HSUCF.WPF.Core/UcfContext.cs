// Stand-in for the client's HSUCF.WPF.Core.UcfContext: the log and the event aggregator that
// hands a published message to every subscriber implementing IHandle<T>.
using System;
using System.Collections.Generic;

namespace HSUCF.WPF.Core
{
    public interface IHandle<T>
    {
        void MsgHandle(T value, string srcHandleID);
    }

    public class EventAggregator
    {
        private readonly List<object> subscribers = new List<object>();

        public void Subscribe(object subscriber, object option = null)
        {
            lock (subscribers)
            {
                if (!subscribers.Contains(subscriber))
                {
                    subscribers.Add(subscriber);
                }
            }
        }

        public void Unsubscribe(object subscriber)
        {
            lock (subscribers)
            {
                subscribers.Remove(subscriber);
            }
        }

        public void Publish<T>(T message, bool flag, string srcHandleID)
        {
            List<object> targets;
            lock (subscribers)
            {
                targets = new List<object>(subscribers);
            }
            foreach (object subscriber in targets)
            {
                (subscriber as IHandle<T>)?.MsgHandle(message, srcHandleID);
            }
        }
    }

    public static class UcfContext
    {
        public static EventAggregator EventAggregator { get; } = new EventAggregator();

        public static void LogInfo(string msg, object extra = null)
        {
            Write("INFO", msg, extra);
        }

        public static void LogError(string msg, object extra = null)
        {
            Write("ERROR", msg, extra);
        }

        private static void Write(string level, string msg, object extra)
        {
            Console.WriteLine("{0:HH:mm:ss.fff} {1} {2}{3}", DateTime.Now, level, msg, extra == null ? "" : " " + extra);
        }
    }
}
