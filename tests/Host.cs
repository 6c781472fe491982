/*
 * Shared test helpers. They reload market data before each test, find products in the snapshot
 * cache, create view models without running their constructors, call private members by name and
 * wait for asynchronous pushes. Parallel test runs are turned off for the assembly, because every
 * test shares Database's static state and the market server.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using COM.Model;
using DB.Database;
using H5SDK.Connection;
using TradingClient;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace H5SDK.QuotaModule.Tests
{
    /// <summary>Sets up the stand-ins as the example host does, and reaches members WPF-free tests need.</summary>
    public static class Host
    {
        public const string Watchlist = "我的自选";

        public static void Start()
        {
            // Reloading undoes orders taken by earlier tests; clearing QuoteStock lets the first
            // grid built choose its own current product.
            MarketServer.Load(MarketServer.DefaultPath);
            Database.QuoteStock = null;
        }

        public static CCERStock Stock(string code)
        {
            // Returns the cached instance, so Assert.Same against view model state compares
            // identity; First throws if the code is absent.
            return SnapShotCaches.Instance.AllstockInfoList.OfType<CCERStock>().First(s => s.ProdCode == code);
        }

        /// <summary>An instance whose constructor (which starts WPF timers) is not run.</summary>
        public static T Bare<T>()
        {
            return (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        }

        public static object Call(object target, string method, params object[] args)
        {
            // Finds public and non-public instance methods; an unknown name gives null, and the
            // Invoke then throws.
            MethodInfo info = target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            return info.Invoke(target, args);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // SpinUntil gives up after five seconds, and the assert then fails the test if the
            // condition still does not hold.
            SpinWait.SpinUntil(condition, TimeSpan.FromSeconds(5));
            Assert.True(condition());
        }
    }
}
