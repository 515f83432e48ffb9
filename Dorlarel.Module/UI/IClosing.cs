namespace Dorlarel.UI.General
{
	/// <summary>
	/// A view model that releases its resources when its view unloads.
	/// </summary>
	public interface IClosing
	{
		void OnClosing();
	}
}
