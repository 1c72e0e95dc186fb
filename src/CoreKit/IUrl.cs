namespace TELTATRO.CoreKit
{
	/// <summary>
	/// A location that can be shown to a user and reached through the file system.
	/// </summary>
	public interface IUrl
	{
		bool IsNetworkPath
		{
			get;
		}

		string ToFileSystemPath();

		string ToUIString();
	}
}
