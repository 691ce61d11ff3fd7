/*
 * Drives the client, cardboard and server scenes inside the test process through Scene's named
 * commands. The checks cover panel visibility, which demo model is shown, camera and VR state,
 * prefs, and the control list the engine draws. Each Start builds the scene afresh and, unless
 * keepPrefs is set, gives it a new prefs file. Only the piped-input test starts the example as a
 * separate process.
 */
using System;
using System.Linq;
using UnityEngine;
using Xunit;
using static Scene;

public class ClientJobTests
{
	[Fact]
	public void Start_with_no_saved_surgeon_id_shows_the_start_panels()
	{
		Start("client");
		Assert.True(Active("panelStart") && Active("PanelWellcome") && Active("PanelCabecera"));
		Assert.Equal("Welcome to Calvotro VR Enter your ID", Text("textError"));
	}

	[Fact]
	public void Demo_bodies_click_cycles_the_models_and_wraps()
	{
		Start("client");
		Run("Client.DemoModeS");
		// Lists the indexes of the four demo models that are active, for example "0" when only the
		// first is shown.
		string Shown() => string.Join("", Enumerable.Range(0, 4).Select(i => Active("DemoModels.models[" + i + "]") ? i.ToString() : ""));
		Assert.Equal("0", Shown());
		Run("mouse");
		Assert.Equal("1", Shown());
		// With four models, three more clicks go 1 to 2 to 3 and back to 0.
		Run("mouse", "mouse", "mouse");
		Assert.Equal("0", Shown());
	}

	[Fact]
	public void Demo_faces_turn_the_face_against_the_head()
	{
		Start("client");
		Run("Client.Demofaces");
		var before = Text("debugtex");
		Run("head 0 30 0");
		// Turning the head by 30 degrees of yaw must turn the face the other way. Euler angles run
		// from 0 to 360, so a small negative yaw reads as 340 to 355.
		Assert.InRange(Get("faceDemo").transform.rotation.eulerAngles.y, 340f, 355f);
		Assert.NotEqual(before, Text("debugtex"));
	}

	[Fact]
	public void Panel_buttons_show_and_hide_their_panels()
	{
		Start("client");
		// Escape toggles the start panel: the first press hides it and the second shows it again.
		Run("key Escape");
		Assert.False(Active("panelStart"));
		Run("key Escape");
		Assert.True(Active("panelStart"));
		Run("Client.HideWellcome", "Client.HideStartPanel");
		Assert.False(Active("PanelWellcome") || Active("panelStart"));
		Run("Client.Demofaces", "Client.UnhideMirrors");
		Assert.True(Active("espejos"));
		Run("Client.HideMirrors");
		// Hiding the mirrors is expected to bring the start panel back as well.
		Assert.True(Active("panelStart"));
		Run("Client.ShowDiscoverServerIPPanel");
		Assert.True(Active("panelDiscoverServerIP") && !Active("panelStart"));
		Run("Client.ShowStartPanel");
		Assert.True(!Active("panelDiscoverServerIP") && Active("panelStart"));
	}

	[Fact]
	public void Look_down_shows_the_arrow_after_four_seconds()
	{
		Start("client");
		Run("Client.LookDown");
		// After 3.5 s the arrow must still be hidden and after 4.3 s it must be shown, which
		// brackets the four-second delay.
		Frames(3.5);
		Assert.False(Active("PanelFlecha"));
		Frames(0.8);
		Assert.True(Active("PanelFlecha"));
	}

	[Fact]
	public void Typed_server_ip_and_the_debug_panel()
	{
		Start("client");
		Run("type inputFieldServerIP 127.0.0.2", "Client.OnCurrentServerIPChanged");
		Assert.Equal("127.0.0.2", Text("textServerIP"));
		// The CLIENT label must not be drawn before an IP has been chosen.
		Assert.DoesNotContain("label: CLIENT", Engine.Controls);
		Run("Client.UseCurrentServerIP");
		Assert.Contains("field: 127.0.0.2", Engine.Controls);
		Assert.Contains("button: Connect to Server", Engine.Controls);
		// The last line types a port that is not a number, and the check below expects 25001 to
		// stay.
		Run("field Current IP: 127.0.0.3", "field PORT: 25001", "field PORT: abc");
		Assert.Equal(("127.0.0.3", 25001), (Get<Client2>("Client").ip, Get<Client2>("Client").remotePort));
	}

	[Fact]
	public void Prefs_shows_the_saved_ip_and_clears_the_prefs()
	{
		Start("client");
		PlayerPrefs.SetString("ip", "127.0.0.9");
		// keepPrefs reuses the same prefs file, so the restarted client must read the IP saved
		// just before.
		Start("client", keepPrefs: true);
		Assert.Equal("127.0.0.9", Text("laIP"));
		Run("Prefs.getprefs");
		Start("client", keepPrefs: true);
		// getprefs cleared the prefs, so the restart falls back to the built-in address.
		Assert.Equal("192.168.1.52", Text("laIP"));
	}

	[Fact]
	public void Switcher_shows_then_hides_the_menus()
	{
		Start("client");
		Run("Switcher.ToogleVisibilidad");
		Assert.True(Active("menus"));
		Run("Switcher.ToogleVisibilidad");
		Assert.False(Active("menus"));
	}
}

public class CardboardJobTests
{
	/// <summary>
	/// Reads the camera component's enabled flag, not whether its GameObject is active.
	/// </summary>
	static bool Camera(string name) => Get<Camera>(name).enabled;
	static bool Mirrors() => Get<ClientCardboard>("Client").RenderToTextureCameras.All(c => c.enabled);

	[Fact]
	public void Starts_in_gui_mode()
	{
		Start("cardboard");
		Assert.True(Camera("CamGUI") && Active("CamGUI"));
		Assert.False(Camera("CamVR") || Cardboard.SDK.VRModeEnabled);
	}

	[Fact]
	public void Demo_bodies_refresh_the_mirrors_and_cycle_on_gaze()
	{
		Start("cardboard");
		Run("Client.DemoMode");
		Assert.True(Active("Cuerpos") && Cardboard.SDK.VRModeEnabled && Mirrors());
		// The mirror cameras render only briefly: after 0.6 s all of them must be off again.
		Frames(0.6);
		Assert.DoesNotContain(Get<ClientCardboard>("Client").RenderToTextureCameras, c => c.enabled);
		Run("Client.DMamoAdd");
		Assert.True(Active("Cuerpos.models[1]") && !Active("Cuerpos.models[0]"));
		Assert.False(Active("DummySujetador"));
		Run("Client.ReticleExit");
		// Leaving the reticle must make its color fully transparent.
		Assert.Equal(0f, Get<MeshRenderer>("mrReticle").material.color.a);
	}

	[Fact]
	public void Demo_faces_swipe_and_set_up()
	{
		Start("cardboard");
		Run("Client.Demofaces");
		Assert.True(Active("FacesDemo") && Active("Rotman") && !Active("Cuerpos"));
		Run("Client.BfaceSwipe");
		Assert.True(Active("Caras.models[1]"));
		Get("FaceTargetDemo").transform.position = new Vector3(1, 2, 3);
		Run("Client.FaceSetupDemo");
		// FaceSetupDemo must move the connected model to the demo face target's position.
		Assert.Equal(new Vector3(1, 2, 3), Get("ConnectedModel").transform.position);
		Assert.False(Active("espejos"));
	}

	[Fact]
	public void Recentering_resets_the_head()
	{
		Start("cardboard");
		Run("head 10 20 0", "Client.recentrar");
		Assert.Equal(Quaternion.identity, Get("CamaraHead").transform.rotation);
	}

	[Fact]
	public void Back_button_leaves_vr_and_resets_both_demos()
	{
		Start("cardboard");
		// Both demos are moved off their first model before Back is pressed, so the checks below
		// can see them reset.
		Run("Client.DemoMode", "Client.DMamoAdd", "Client.Demofaces", "Client.BfaceSwipe");
		Run("key Escape");
		Assert.False(Cardboard.SDK.VRModeEnabled || Active("FacesDemo") || Active("Cuerpos"));
		// These are the states the test expects right after the reset: the first face, the third
		// body model and the Sujetador object shown.
		Assert.True(Active("Caras.models[0]") && Active("Cuerpos.models[2]") && Active("Sujetador"));
	}
}

public class ServerJobTests
{
	[Fact]
	public void Server_starts_with_its_panel()
	{
		Start("server");
		Assert.Contains("button: Start Server", Engine.Controls);
		// This is the server panel's label before any start: local address, port 25000 and no
		// connections.
		Assert.Contains("label: IP: 127.0.0.1, PORT: 25000\nConnections: 0", Engine.Controls);
	}

	[Fact]
	public void Piped_commands_all_run_before_the_example_stops()
	{
		using var server = new Child("example.dll", "server");
		// All four lines are written before the input ends, as a pipe would deliver them.
		foreach (var line in new[] { "click Start Server", "show", "click Stop Server", "show" }) server.Type(line);
		server.EndInput();
		string output = server.Output;
		int stop = output.IndexOf("button: Stop Server", StringComparison.Ordinal);
		// "Start Server" must appear after "Stop Server" in the output, which shows that the final
		// show command ran after the stop.
		Assert.True(stop >= 0 && output.IndexOf("button: Start Server", stop, StringComparison.Ordinal) > stop, output);
	}
}
