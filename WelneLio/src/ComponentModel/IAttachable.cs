/*
 * Declares hooks that are called when an object is attached and when it is detached.
 */
namespace WelneLio.ComponentModel
{
    public interface IAttachable
    {
        void OnAttaching();
        void OnDetaching();
    }
}
