using System.IO;
using UnityEngine;
using Xunit;
using static Scene;

/// <summary>The surgeon-id lookup through the LAN-settings service and the server, each its own program.</summary>
public class LookupTests
{
	static Child Service(int port)
	{
		// The arguments are the listening port and one id mapping; the service is ready once it
		// prints its startup line.
		var service = new Child("LanSettings.dll", port + " 1234=127.0.0.1:25000");
		service.WaitFor("LAN settings on");
		return service;
	}

	/// <summary>
	/// Types the id, fires its change handler and then sends the request, in the order a user
	/// would.
	/// </summary>
	static void LookUp(string id) =>
		Run("type inputFieldDoctorId " + id, "Client.OnSurgeonIdChanged", "Client.RequestSurgeonLanSettings");

	[Fact]
	public void Client_looks_up_the_surgeon_connects_and_does_it_again_on_the_next_start()
	{
		using var service = Service(8081);
		using var server = Child.Server();
		Start("client");
		LookUp("1234");
		Until(() => Get<Client2>("Client").ClientInitialized, "the connection");
		Assert.Equal("Surgeon Id: 1234 is using ip:127.0.0.1 and port: 25000", Text("panelStartMessage"));
		// A successful lookup stores the surgeon id in the prefs file.
		Assert.Contains("surgeonId=1234", File.ReadAllText(PrefsFile));

		Start("client", keepPrefs: true);
		// The restart keeps the prefs, so the saved id alone must lead to a connection without
		// anything being typed.
		Until(() => Get<Client2>("Client").ClientInitialized, "the connection with nothing typed");
	}

	[Theory]
	[InlineData("999", "Wrong doctor id")]
	[InlineData("", "Wrong doctor id")]
	public void Client_shows_a_wrong_id_with_the_start_panels(string id, string error)
	{
		using var service = Service(8081);
		Start("client");
		LookUp(id);
		Until(() => Text("textError") == error, error);
		Assert.True(Active("panelStart") && Active("PanelWellcome") && Active("PanelCabecera"));
		// A wrong id saves nothing, and the prefs file may not even have been written yet.
		Assert.DoesNotContain("surgeonId", File.Exists(PrefsFile) ? File.ReadAllText(PrefsFile) : string.Empty);
	}

	[Fact]
	public void Client_without_the_service_could_not_retrieve_ip_and_port()
	{
		Start("client");
		LookUp("1234");
		Until(() => Text("textError") == "Colud not retrieve ip and port", "the request error");
		Assert.True(Active("panelStart"));
	}

	[Fact]
	public void Cardboard_looks_up_the_surgeon_connects_into_vr_and_shows_a_lost_connection()
	{
		// The cardboard scene is served on port 8080 here, while the client tests use 8081.
		using var service = Service(8080);
		using var server = Child.Server();
		Start("cardboard");
		LookUp("999");
		Until(() => Text("textError") == "Wrong doctor id", "the wrong id");
		LookUp("1234");
		Until(() => Text("textError") == "Connecting , please wait...", "the lookup");
		Until(() => Get<ClientCardboard>("Client").ClientInitialized, "the connection");
		Assert.True(Cardboard.SDK.VRModeEnabled);

		server.Dispose();
		// Killing the server process must both show the loss and leave VR mode.
		Until(() => Text("textError") == "Lost connection to the server" && !Cardboard.SDK.VRModeEnabled, "the lost connection");
		service.Dispose();
		LookUp("1234");
		// With the service gone as well, a new lookup fails with the request error text.
		Until(() => Text("textError") == "Colud not retrieve ip and port", "the request error");
	}
}
