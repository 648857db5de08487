namespace Alnovio.PossibleGame
{
	/// <summary>
	/// One store item as the costume list gives it.
	/// </summary>
	public class StoreItemData
	{
		public string code;
		public string name;
		public string price;
	}
}
