/*
 * Callbacks a cached page gets when it is stored and when it is reused.
 */
namespace TaskNavigation.Behaviours
{
	public interface ICacheablePage
	{
		void OnCaching();
		void OnCached();
		void OnRecycled();
	}
}
