/*
 * Contract for objects that initialize asynchronously and accept a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace WelneLio.ComponentModel
{
    public interface IAsyncInitializable
    {
        Task InitializeAsync(CancellationToken ct);
    }
}
