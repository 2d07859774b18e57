using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using dr;
using Xunit;

public class GameServerTests
{
	// the server stand-in on a free port, its data in a new file
	static Process StartServer(out string url)
	{
		TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
		probe.Start();
		int port = ((IPEndPoint)probe.LocalEndpoint).Port;
		probe.Stop();
		string data = Path.Combine(Path.GetTempPath(), "deathrun-server-" + Guid.NewGuid().ToString("N") + ".json");
		ProcessStartInfo psi = new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "GameServer.dll")}\" --port {port} --data \"{data}\"");
		psi.RedirectStandardOutput = true;
		Process server = Process.Start(psi);
		server.StandardOutput.ReadLine();		// "game server stand-in on ...": it listens
		url = "http://127.0.0.1:" + port;
		return server;
	}

	static GameServer_Azure.IRequest Send()
	{
		GameServerHelper.DropConnectionTimer();
		GameServer_Azure.IRequest r = GameServerHelper.SendGameData(false);
		for (int i = 0; i < 10 && (r.status == GameServer_Azure.RequestStatus.Pending || r.status == GameServer_Azure.RequestStatus.WaitForResponse); i++)
			GameServer_Azure.ManualUpdate();
		return r;
	}

	[Fact]
	public void UploadedGameData_ComesBackOnAnotherInstall()
	{
		string url;
		Process server = StartServer(out url);
		try
		{
			Environment.SetEnvironmentVariable("DEATHRUN_SERVER", url);		// read once, when GameServer_Azure is first used
			GameCore.Start();
			GameServer_Azure.Init("deadroute");
			FB.Init(delegate { });
			FB.Login("public_profile,user_friends", null);
			GameServer_Azure.SetAuth("facebook", FB.AccessToken);

			App.account.AddMoney(new Money(123, 0));
			App.account.Save();
			string uploaded = App.prefs.data;
			Assert.Equal(GameServer_Azure.RequestStatus.Done, Send().status);
			Assert.Null(GameServerHelper.NewestOrOtherVersionExist());		// the server holds this install's own copy

			// another install of the same player, with progress of its own
			GameCore.NewInstall();
			App.account.AddMoney(new Money(1, 0));
			App.account.Save();
			GameServer_Azure.IRequest r = Send();

			Assert.Equal(GameServer_Azure.RequestStatus.Done, r.status);
			Assert.Equal(uploaded, r.serverGameData.data);
			Assert.Same(r, GameServerHelper.NewestOrOtherVersionExist());
		}
		finally
		{
			server.Kill();
			server.WaitForExit();
		}
	}
}
