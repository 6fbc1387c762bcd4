namespace DrareTo.ViewModels
{
	/// <summary>
	/// The program screen's fixed entries.
	/// </summary>
	internal static class MainViewModel
	{
		/// <summary>
		/// The entry that asks for the vehicle's original file; it is both its text and its tag.
		/// </summary>
		public const string ORIGINAL_FILE = "Original file";
	}
}
