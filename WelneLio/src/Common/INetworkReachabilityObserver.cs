/*
 * Publishes changes in network reachability (none, mobile or Wi-Fi) from a disposable observer.
 */
using System;
using System.Net.NetworkInformation;

namespace WelneLio.Common
{
    public enum NetworkReachability
    {
        NotReachable,
        Mobile,
        Wifi,
    }

    public interface INetworkReachabilityObserver : IDisposable
    {
        IObservable<NetworkReachability> NetworkReachabilityChanged { get; }
    }
}
