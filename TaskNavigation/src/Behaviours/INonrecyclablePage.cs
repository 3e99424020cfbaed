namespace TaskNavigation.Behaviours
{
	/// <summary>
	/// 再度遷移した際に再利用せず、新たに読み込み直すページ
	/// </summary>
	public interface INonrecyclablePage
	{
	}
}
