using System.Diagnostics;
using Xunit;
using static HostProcess;

// the game's data in the cloud: two installs of one player (the sign-in stand-in's player) against the server
// stand-in (stubs/GameServer)
public class CloudSyncTests
{
	// past the daily bonus (continue, bottom centre), install A signs in from the main menu's Facebook prompt (LOGIN,
	// left at the bottom of the window) and the game uploads its data; install B signs in too, is told of A's data (the
	// cloud sync window), DOWNLOAD (left at the bottom) and B's saved game is A's (the prefs' guid, the install's stat
	// id); OK closes each dialog
	[Fact]
	public void UploadedGameData_ComesBackOnAnotherInstall()
	{
		string url;
		Process server = StartServer(null, null, out url);
		try
		{
			string a = NewDataFolder(), b = NewDataFolder();
			string first = Run(a, SignIn + "quit\n", url);
			string second = Run(b, SignIn + "tap 320 150\nquit\n", url);

			Assert.Contains("@renderer2d[loginToFacebook_window]", After(first, "tap 480 80"));
			Assert.DoesNotContain("Exception:", second);
			Assert.Contains("@renderer2d[cloudSynk_window]", After(second, "tap 480 210"));
			Assert.Equal(Prefs(a, null)["guid"].GetValue<string>(), Prefs(b, null)["guid"].GetValue<string>());
			Assert.Equal(Prefs(a, "stat")["userID"].GetValue<string>(), Prefs(b, "stat")["userID"].GetValue<string>());
		}
		finally
		{
			Stop(server);
		}
	}
}
