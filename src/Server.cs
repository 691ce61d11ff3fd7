/*
 * Hosts a legacy Unity Network session from an immediate-mode panel. Start caches the local IP,
 * two textures and the RPCFunctions component, and subscribes to its client messages. Start Server
 * only requests InitializeServer; the running state that unlocks the send buttons begins when
 * Unity calls OnServerInitialized, which also starts the UDP broadcast of the IP. The send buttons
 * pass a texture or a mesh rebuilt from simBodyMesh onto simBody to RPCFunctions.
 */
using UnityEngine;

public class Server : MonoBehaviour {
	private bool _serverInitialized = false;
	/// <summary>
	/// Runs as a coroutine. RPCFunctions must be on this same GameObject, or the event subscription
	/// below throws.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		_ipAddress = Network.player.ipAddress;
		_havePublicAddress = Network.HavePublicAddress();
		// Keeps the server updating and answering clients while the window is unfocused.
		Application.runInBackground = true;
		_mammoImage1 = Resources.Load("mammo1") as Texture2D;
		_mammoImage2 = Resources.Load("mammo2") as Texture2D;
		_rpcFunctions = gameObject.GetComponent<RPCFunctions>();
		_rpcFunctions.OnGotMessage += MessageFromClient;
		yield return null;
	}

	/// <summary>
	/// Maximum number of client connections passed to Network.InitializeServer.
	/// </summary>
	public int connections = 32;
	
	public int listenPort = 25000;

	private Coroutine _cleanUpCoroutine;

	private string _messageFromClient = string.Empty;

	private Texture2D _mammoImage1;
	private Texture2D _mammoImage2;

	string _ipAddress;


	bool _havePublicAddress;

	private RPCFunctions _rpcFunctions;

	void OnGUI() {
		GUILayout.BeginArea(new Rect(10,10,300,400),string.Empty,"Box");
			GUILayout.BeginHorizontal(string.Empty,"Box");
				GUILayout.FlexibleSpace();
					GUILayout.Label("SERVER");
				GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();
			GUILayout.Label("IP: "+_ipAddress + ", PORT: " + listenPort + "\nConnections: "+Network.connections.Length);
			// A single button switches between StartServer and StopServer, keyed on the flag that
			// OnServerInitialized sets.
			if(GUILayout.Button( (!_serverInitialized) ? "Start Server" : "Stop Server",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
				if(!_serverInitialized) {
					StartServer();
				}else {
					StopServer();
				}
			}
			if(_serverInitialized) {
				// The send buttons appear only while the server is running and at least one client
				// is connected.
				if(Network.connections.Length>0) {
					if(GUILayout.Button("Say Hi to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						_rpcFunctions.SendText("Hi Client!!!");
					}
					if(GUILayout.Button("Send Image 1 to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						// The image buttons also show the texture on the local simBody material,
						// so host and client display the same picture.
						GameObject.Find("simBody").GetComponent<MeshRenderer>().material.mainTexture = _mammoImage1;
						_rpcFunctions.SendTexture2D(_mammoImage1);
					}
					if(GUILayout.Button("Send Image 2 to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						GameObject.Find("simBody").GetComponent<MeshRenderer>().material.mainTexture = _mammoImage2;
						_rpcFunctions.SendTexture2D(_mammoImage2);
					}

					// The vertex buttons and the mesh buttons both build their data with CopyMesh:
					// true jitters the shape, false restores simBodyMesh's positions.
					if(GUILayout.Button("Send random vertices. to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						Mesh mesh = CopyMesh(true);
						_rpcFunctions.SendMeshVertices(mesh);
					}
					if(GUILayout.Button("Send original vertices to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						Mesh mesh = CopyMesh(false);
						_rpcFunctions.SendMeshVertices(mesh);
					}


					if(GUILayout.Button("Send Mesh ramdom vertices to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						Mesh mesh = CopyMesh(true);
						_rpcFunctions.SendMesh(mesh);
					}
					if(GUILayout.Button("Send Mesh original vertices to client",GUILayout.ExpandWidth(true),GUILayout.Height(36))) {
						Mesh mesh = CopyMesh(false);
						_rpcFunctions.SendMesh(mesh);
					}
					GUILayout.Label(_messageFromClient,GUILayout.ExpandWidth(true),GUILayout.Height(36));
				}
			}
		GUILayout.EndArea();
	}

	void OnEnable() {

	}

	void OnDisable() {

	}

	// Update is called once per frame
	void Update () {

	}

	/// <summary>
	/// Unity calls this once InitializeServer completes. Only from here does the panel switch to
	/// the running state and the UDP announcement of _ipAddress begin.
	/// </summary>
	void OnServerInitialized() {
		_serverInitialized = true;
		GetComponent<UpdServerBroadcast>().StartBroadcasting(_ipAddress);
		Debug.Log("Server initialized and ready");
	}

	void OnPlayerConnected(NetworkPlayer player) {
		Debug.Log("Player connected from "+player.ipAddress+":"+player.port);
	}

	void OnPlayerDisconnected(NetworkPlayer player) {
		Debug.Log("Clean up after player "+player);
		// Drops the player's buffered RPCs and network-instantiated objects so that later clients
		// don't receive them.
		Network.RemoveRPCs(player);
		Network.DestroyPlayerObjects(player);
		if(Network.connections.Length==0) {
		}
	}

	void StartServer() {
		// NAT punchthrough is requested only when the machine has no public address.
		NetworkConnectionError error = Network.InitializeServer(connections,listenPort,!_havePublicAddress);
		if( error != NetworkConnectionError.NoError) {
			Debug.LogError("ERROR Initializing server: "+error);
			return;
		}else {
		}
	}

	void StopServer() {

		NetworkPlayer[] currentConnections = Network.connections;
		//recorremos la lista de conexiones
		foreach( var connection in currentConnections) {
			// Each client is sent a disconnection notice first; Disconnect(500) then allows up to
			// 500 ms for it to go out.
			Network.CloseConnection(connection,true);
		}

		Network.Disconnect(500);
		MasterServer.UnregisterHost();
		GetComponent<UpdServerBroadcast>().StopBroadcasting();
		_serverInitialized = false;
	}

	/// <summary>
	/// Each message restarts the one-second clear timer. Messages at 0 s and 0.8 s keep the second
	/// one visible until 1.8 s.
	/// </summary>
	public void MessageFromClient(string message) {
		Debug.Log("Client says: "+message);
		_messageFromClient = message;
		if(_cleanUpCoroutine!=null) {
			StopCoroutine(_cleanUpCoroutine);
		}
		_cleanUpCoroutine = StartCoroutine(CleanUpMessage());
	}

	System.Collections.IEnumerator CleanUpMessage() {
		yield return new WaitForSeconds(1);
		_messageFromClient = string.Empty;
	}

	Vector3[] GetMeshVertices(Mesh mesh) {
		GameObject simBodyMesh = GameObject.Find("simBodyMesh");
		return simBodyMesh.GetComponent<MeshFilter>().mesh.vertices;
	}
		
	/// <summary>
	/// Reads simBodyMesh's vertices and, when random, shifts each coordinate by Range(-1,1)*0.5, a
	/// value in [-0.5, 0.5]. It writes them into simBody's mesh and returns that mesh. simBodyMesh
	/// is never written, so repeated random calls don't accumulate offsets.
	/// </summary>
	Mesh CopyMesh( bool random) {
		
		GameObject simBodyMesh = GameObject.Find("simBodyMesh");

		var copyVertices = simBodyMesh.GetComponent<MeshFilter>().mesh.vertices;
		var vertexCount = copyVertices.Length; 

		var offsetRandom = 0.5f;
		for(var i=0;i<vertexCount;i++ ) {
			var copyVertex = copyVertices[i];
			if(random) {
				copyVertex.x += UnityEngine.Random.Range(-1f,1f)*offsetRandom;
				copyVertex.y += UnityEngine.Random.Range(-1f,1f)*offsetRandom;
				copyVertex.z += UnityEngine.Random.Range(-1f,1f)*offsetRandom;
				copyVertices[i] = copyVertex;
			}
		}
		GameObject simBody = GameObject.Find("simBody");
		simBody.GetComponent<MeshFilter>().mesh.vertices = copyVertices;
		return simBody.GetComponent<MeshFilter>().mesh;
	}//m CopyMesh( random)

	/// <summary>
	/// Writes simBody's vertices as consecutive x, y, z floats, 12 bytes per vertex. For example,
	/// 100 vertices give 1200 bytes, which matches the capacity preallocated below.
	/// </summary>
	byte[] VerticesToBytes() {
		GameObject simBody = GameObject.Find("simBody");
		var copyVertices = simBody.GetComponent<MeshFilter>().mesh.vertices;
		var vertexCount = copyVertices.Length; 

		var ms = new System.IO.MemoryStream(vertexCount * 4 *3);
		System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);
		for(var i = 0; i < vertexCount; ++i)
		{
			Vector3 vertex = copyVertices[i];
			bw.Write(vertex.x);
			bw.Write(vertex.y);
			bw.Write(vertex.z);
		}
		bw.Flush();
		bw.Close();

		byte[] bufferFinal = ms.ToArray();
		ms.Dispose();

		return bufferFinal;
	}
}
