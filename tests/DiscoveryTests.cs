/*
 * Checks that the client finds the server's address from UDP announcements and then connects with
 * it. The listening must also end when discovery is stopped or the broadcast port is not a number.
 */
using System.Net.Sockets;
using System.Text;
using Xunit;
using static Scene;

public class DiscoveryTests
{
	[Fact]
	public void Client_discovers_the_server_ip_and_connects()
	{
		using var server = Child.Server();
		Start("client");
		Run("type inputFieldServerIP nowhere", "Client.OnCurrentServerIPChanged", "Client.ShowDiscoverServerIPPanel", "Client.StartDiscovering");
		Until(() => !Active("panelDiscoverServerIP"), "the discovery");
		Assert.Equal("127.0.0.1", Get<Client2>("Client").ip);
		Assert.Contains("label: CLIENT", UnityEngine.Engine.Controls);
		Run("click Connect to Server");
		Until(() => Get<Client2>("Client").ClientInitialized, "the connection");
	}

	[Fact]
	public void Stopping_and_a_port_that_is_no_number_end_the_listening()
	{
		static void Announce()
		{
			using var udp = new UdpClient();
			// This is an announcement in the form the client is expected to accept. It is sent to
			// port 5100 on this machine, and then frames run for 0.3 s so the client can read it.
			var datagram = Encoding.ASCII.GetBytes("CalvotroUnityServer 127.0.0.1");
			udp.Send(datagram, datagram.Length, "127.0.0.1", 5100);
			Frames(0.3);
		}
		Start("client");
		Run("Client.ShowDiscoverServerIPPanel", "Client.StartDiscovering", "Client.StopDiscovering");
		Announce();
		// Discovery was stopped before the announcement, so the panel stays open.
		Assert.True(Active("panelDiscoverServerIP") && !Active("buttonStopDiscoverServerIP"));

		Run("Client.StartDiscovering", "type inputFieldBroadcastPort abc", "Client.OnCurrentBroadcastPortChanged");
		// The port "abc" does not parse and leaves the port at 0, so the next announcement on 5100
		// is not heard.
		Assert.Equal(0, Get<UpdClientDiscovering>("Client").discoveringPort);
		Announce();
		Assert.True(Active("panelDiscoverServerIP") && Get<UnityEngine.UI.Button>("buttonBackToPanelStart").interactable);

		Run("type inputFieldBroadcastPort 5100", "Client.OnCurrentBroadcastPortChanged", "Client.StartDiscovering");
		Announce();
		// Only with a numeric port and discovery running does an announcement close the panel.
		Assert.False(Active("panelDiscoverServerIP"));
	}
}
