/*
 * Tests the client and cardboard scenes, run here, against the example's server started as a
 * separate program on 127.0.0.1. The server is driven by typed lines, and its state is read back
 * from the text it prints for "show". The checks cover connecting and saving the address, messages
 * both ways, images and ColorMult, vertex and mesh updates, simulation types, VR mode and mirrors,
 * and the failure path when no server runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;
using static Scene;

/// <summary>The server runs as its own program; the clients run here, connected over 127.0.0.1.</summary>
public class NetworkTests
{
	/// <summary>
	/// Reads the connected model's current vertex positions.
	/// </summary>
	static Vector3[] Grid() => Get<MeshFilter>("ConnectedModel").mesh.vertices;

	static void ConnectClient()
	{
		Start("client");
		// The current server IP must be chosen before the Connect button exists to click.
		Run("Client.UseCurrentServerIP", "click Connect to Server");
		Until(() => Get<Client2>("Client").ClientInitialized, "the connection");
	}

	static string Show(Child server)
	{
		// Records the output length before typing, so WaitFor and Substring see only the new dump.
		int mark = server.Output.Length;
		// The wait lets the server run frames first, so the dump reflects the commands typed
		// before it.
		server.Type("wait 0.1");
		server.Type("show");
		server.WaitFor("simBody:", mark);
		return server.Output.Substring(mark);
	}

	[Fact]
	public void Client_connects_saves_ip_and_port_and_returns_to_start_when_the_server_stops()
	{
		using var server = Child.Server();
		ConnectClient();
		Assert.Contains("Connections: 1", Show(server));
		Assert.Contains("ip=127.0.0.1", File.ReadAllText(PrefsFile));
		Assert.Contains("remotePort=25000", File.ReadAllText(PrefsFile));
		Assert.False(Active("panelStart"));

		server.Type("click Stop Server");
		// Stopping the server must both reset the client's connection flag and bring the start
		// panel back.
		Until(() => Active("panelStart") && !Get<Client2>("Client").ClientInitialized, "the start panel");
		Assert.Contains("button: Start Server", Show(server));
	}

	[Fact]
	public void Messages_reach_each_side_the_server_shows_one_for_one_second_and_the_client_disconnects()
	{
		using var server = Child.Server();
		ConnectClient();
		server.Type("click Say Hi to client");
		Until(() => Engine.Controls.Contains("label: Hi Client!!!"), "the server's message");

		Run("click Say Hi to server");
		server.WaitFor("Client says: Hi Server!!!");
		Assert.Contains("label: Hi Server!!!", Show(server));
		// 1.2 s is more than the one second the server keeps the message, so the next dump must no
		// longer show it.
		Frames(1.2);
		Assert.DoesNotContain("Hi Server!!!", Show(server));

		Run("click Disconnect from Server");
		server.WaitFor("Clean up after player");
		Assert.Equal("Successfully diconnected from the server", Text("textError"));
		Assert.Contains("button: Connect to Server", Engine.Controls);
	}

	[Fact]
	public void Images_reach_the_model_and_ColorMult_is_set_once_per_connection()
	{
		using var server = Child.Server();
		ConnectClient();
		var material = Get<MeshRenderer>("ConnectedModel").material;
		server.Type("click Send Image 1 to client");
		Until(() => material.mainTexture != null, "image 1");
		Assert.Equal((512, 512), (material.mainTexture.width, material.mainTexture.height));
		float colorMult = material.GetFloat("ColorMult");
		// The first image sets ColorMult from its grey values; this image must give a value
		// between 0.7 and 0.9.
		Assert.InRange(colorMult, 0.7f, 0.9f);

		server.Type("click Send Image 2 to client");
		Until(() => material.mainTexture.height == 384, "image 2");
		// A second image with other content must leave ColorMult unchanged, because it is set once
		// per connection.
		Assert.Equal(colorMult, material.GetFloat("ColorMult"));
		Assert.Contains("simBody: active, mesh 9 vertices, texture 512x384", Show(server));
	}

	[Fact]
	public void Vertices_are_applied_only_when_the_count_matches()
	{
		using var server = Child.Server();
		ConnectClient();
		var original = Grid();
		server.Type("click Send random vertices. to client");
		Until(() => !Grid().SequenceEqual(original), "random vertices");
		server.Type("click Send original vertices to client");
		Until(() => Grid().SequenceEqual(original), "original vertices");

		// Console output is captured so the client's log line can be read; it is restored in
		// finally so later tests print normally.
		var log = new StringWriter();
		var console = Console.Out;
		Console.SetOut(log);
		try
		{
			// A four-vertex mesh cannot take the server's nine vertices, so the client must reject
			// them and log both counts.
			Get<MeshFilter>("ConnectedModel").mesh = new Mesh { vertices = new Vector3[4] };
			server.Type("click Send random vertices. to client");
			Until(() => log.ToString().Contains("Wrong vertices count: 4 / 9"), "the count error");
		}
		finally
		{
			Console.SetOut(console);
		}
		// The rejected update must leave the four zero vertices in place.
		Assert.Equal(new Vector3[4], Grid());
	}

	[Fact]
	public void Meshes_replace_the_model_and_show_it()
	{
		using var server = Child.Server();
		ConnectClient();
		var original = Grid();
		server.Type("click Send Mesh ramdom vertices to client");
		// Receiving a whole mesh must activate the connected model.
		Until(() => Active("ConnectedModel"), "the mesh");
		Assert.Equal(9, Grid().Length);
		Assert.NotEqual(original, Grid());
		server.Type("click Send Mesh original vertices to client");
		Until(() => Grid().SequenceEqual(original), "the original mesh");
	}

	[Theory]
	[InlineData("client")]
	[InlineData("cardboard")]
	public void A_face_mesh_of_another_vertex_count_still_gets_its_colors(string program)
	{
		Start(program);
		// The non-public RPC handler is called by reflection, so no server is needed.
		var receive = typeof(RPCFunctions).GetMethod("RPCGetMesh", BindingFlags.Instance | BindingFlags.NonPublic);
		// Nine and then four vertices are sent, to check that the color array follows each count.
		foreach (int count in new[] { 9, 4 })
		{
			var data = SerializationHelpers.GetSerializedMesh(new Mesh { vertices = new Vector3[count] });
			receive.Invoke(Get<RPCFunctions>("Client"), new object[] { data });
			Assert.Equal(count, Get<MeshFilter>("ConnectedModel").mesh.colors.Length);
		}
	}

	[Fact]
	public void Simulation_type_sets_shader_and_placement_on_the_client()
	{
		using var server = Child.Server();
		ConnectClient();
		// The placement targets are moved to distinct spots, so each simulation type can be told
		// apart by where the model ends up.
		Get("BodyDestination").transform.position = new Vector3(5, 0, 0);
		Get("FaceTarget").transform.position = new Vector3(0, 7, 0);
		var material = Get<MeshRenderer>("ConnectedModel").material;

		server.Type("Server.SendText simulation_type:mammo");
		// The shader may still be null before the message arrives, hence the null-conditional
		// access.
		Until(() => material.shader?.name == "Skin Shader", "the mammo setup");
		Assert.Equal(new Vector3(5, 0, 0), Get("ConnectedModel").transform.position);

		server.Type("Server.SendText simulation_type:face");
		Until(() => material.shader.name == "EditorDeformationShader", "the face setup");
		Assert.Equal(new Vector3(0, 7, 0), Get("ConnectedModel").transform.position);
		Assert.True(Active("Rotman") && !Active("espejos"));
	}

	[Fact]
	public void Cardboard_connects_into_vr_refreshes_mirrors_for_mammo_and_leaves_vr_when_the_server_stops()
	{
		using var server = Child.Server();
		Start("cardboard");
		Run("Client.ConnectToServer");
		Until(() => Get<ClientCardboard>("Client").ClientInitialized, "the connection");
		// Connecting must enter VR mode and hide both demos.
		Assert.True(Cardboard.SDK.VRModeEnabled && !Active("DummyDemo") && !Active("Cuerpos"));

		var cameras = Get<ClientCardboard>("Client").RenderToTextureCameras;
		server.Type("Server.SendText simulation_type:mammo");
		Until(() => Get<MeshRenderer>("ConnectedModel").material.shader?.name == "Skin Shader", "the mammo setup");
		Assert.True(Active("espejos"));
		// The mammo setup shows the mirrors, but their cameras stay off until vertices arrive.
		Assert.DoesNotContain(cameras, c => c.enabled);
		server.Type("click Send original vertices to client");
		Until(() => cameras.All(c => c.enabled), "the mirror cameras");
		Frames(0.6);
		// After 0.6 s the refresh is over and every mirror camera is off again.
		Assert.DoesNotContain(cameras, c => c.enabled);

		server.Type("click Stop Server");
		Until(() => !Cardboard.SDK.VRModeEnabled, "VR mode off");
		Assert.Equal("Successfully diconnected from the server", Text("textError"));
	}

	[Fact]
	public void With_no_server_the_client_shows_the_failure_and_retry_and_settings_work()
	{
		Start("client");
		// The expected text comes from the same lookup the client uses, so the test does not copy
		// the sentence.
		string failure = Request.GetError(NetworkConnectionError.ConnectionFailed);
		Run("Client.UseCurrentServerIP", "click Connect to Server");
		Until(() => Text("textError") == failure, "the failure text");
		Assert.True(Active("panelError") && Active("panelStart"));

		// The text is cleared so the retry must set it again for the check to pass.
		Get<UnityEngine.UI.Text>("textError").text = string.Empty;
		Run("Client.Retry");
		Until(() => Text("textError") == failure && Active("panelError"), "the second failure");

		Run("Client.Bsettings");
		// The settings button must close the error panel and return to the start panel.
		Assert.True(!Active("panelError") && Active("panelStart"));
	}
}
