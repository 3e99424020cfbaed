namespace TaskNavigation.Behaviours
{
	/// <summary>
	/// A page that is loaded anew instead of being reused when it is navigated to again
	/// </summary>
	public interface INonrecyclablePage
	{
	}
}
