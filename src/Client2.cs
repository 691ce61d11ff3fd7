/*
 * Drives the client side of a legacy Unity networking session that displays a model streamed from
 * a server, and also offers offline demo scenes. Start restores the saved IP, port and surgeon id
 * from PlayerPrefs and subscribes to RPCFunctions and UpdClientDiscovering events. With a stored
 * id it asks Request for the LAN address and then connects; without one it shows the start panels.
 * Connection callbacks switch panels and flags, and a "simulation_type" message from the server
 * sets _isMammo, which the mesh, vertex and texture handlers read to choose face or body
 * placement. Coroutines clear transient message text after a delay.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;

public class Client2 : MonoBehaviour
{
    /// <summary>
    /// Base brightness reported through enhanceLight when the measured grey level is exactly 0.46;
    /// it is used unchanged when the measurement throws.
    /// </summary>
    private const float TEXTURE_BRIGHT = 0.85f;

	/// <summary>
	/// PlayerPrefs keys. The IP and port are written back only after a successful connection, and
	/// the surgeon id only after a successful LAN lookup.
	/// </summary>
	private const string PLAYER_KEY_IP 			= "ip";
	private const string PLAYER_KEY_REMOTE_PORT = "remotePort";
    public	const string PLAYER_KEY_DOCTOR_ID 	= "surgeonId";

    public GameObject Demo2889;
    public GameObject panelStart;
	public GameObject panelDiscoverServerIP;
    public GameObject espejos;
    public GameObject panelError;
    public GameObject PanelFlecha;
    public GameObject PanelWellcome;
	public GameObject textWelcome;
    public GameObject PanelCabecera;
	public Button buttonDiscoverServerIP;
	public Button buttonStopDiscoverServerIP;
   
	public Button buttonBackToPanelStart;
    public InputField inputFieldServerIP;
   	public Text textServerIP;
   	public InputField inputFieldBroadcastPort;

    public Text textError;
    public Text panelStartMessage;

    public InputField inputFieldDoctorId;
    public Text debugtex;
    public Text typetext;
    public  bool DemoMode = false;
    public bool DemoModeDebbug = false;
    [SerializeField]
    bool KeyboarVisible = false;

    public GameObject DemomodelMammo;

    public GameObject DemoModels;
    public GameObject ConnectedModel;
    public GameObject Sujetador;
    public GameObject DemoButton;
    public GameObject FaceTarget;
    public GameObject FacesDemo;
    ToggleGameObjectsActive TogglerScript;
    ToggleGameObjectsActive TogglerScriptFace;
    GuiManager ManageGuiToggle;
    GuiManager ManageGuiToggleFace;
    public GameObject BodyDestination;
    public GameObject Rotman;
    private RotationManager rotscript;
    public GameObject nullemp;

    /// <summary>
    /// Chooses the production or the sandbox base URL that is passed to
    /// Request.GetSurgeonLanSettingsAsync.
    /// </summary>
    public bool inProduction = false;
    /// <summary>
    /// Used only when PlayerPrefs has no saved "ip"; a lookup, discovery or typed input replaces
    /// it.
    /// </summary>
    public string ip = "192.168.1.50";
    public int remotePort = 25000;
    /// <summary>
    /// Latest text from the server. OnGUI shows it while connected, and it is cleared one second
    /// after CleanUp is called.
    /// </summary>
    private string _messageFromServer = string.Empty;

    /// <summary>
    /// True from OnConnectedToServer until a disconnect; _waitingToConnect covers the span from
    /// ConnectToServer to the connect or failure callback.
    /// </summary>
    bool _clientInitialized = false;
	bool _waitingToConnect = false;
    /// <summary>
    /// Handles of the running clear-text coroutines, kept so that a new request can stop the
    /// previous timer.
    /// </summary>
    private Coroutine _cleanUpMessage = null;
    private Coroutine _cleanUpMessageError = null;

    /// <summary>
    /// Last texture received from the server; the previous one is destroyed when a new one arrives,
    /// so only one is held.
    /// </summary>
    private Texture2D _image = null;

    private RPCFunctions _rpcFunctions;

    private string _surgeonId = string.Empty;

	/// <summary>
	/// Set by UseCurrentServerIP or by discovery; OnGUI draws its debug box only when this is true.
	/// </summary>
	private bool _serverIpKnown = false;
	private bool _discovering = false;

	private UpdClientDiscovering _clientDiscovering;

	/// <summary>
	/// Set on each successful connection so that the first texture received afterwards recomputes
	/// the ColorMult shader value.
	/// </summary>
	private bool _needToCalculateColormult;

	/// <summary>
	/// Holds the code of the most recent failed LAN lookup.
	/// </summary>
	private Request.eError requestIpPortError = Request.eError.None;
	public bool ClientInitialized
	{
		get{return _clientInitialized;}
	}

	public bool WaitingToConnect
	{
		get{return _waitingToConnect;}
	}

    void Start()
    {
        TogglerScript = DemoModels.GetComponent<ToggleGameObjectsActive>();
        ManageGuiToggle = DemoModels.GetComponent<GuiManager>();
        TogglerScriptFace = FacesDemo.GetComponent<ToggleGameObjectsActive>();
        ManageGuiToggleFace = FacesDemo.GetComponent<GuiManager>();
        // The face demo toggles stay off until Demofaces turns them on.
        TogglerScriptFace.enabled = false;
        ManageGuiToggleFace.enabled = false;
        rotscript = Rotman.GetComponent<RotationManager>();
        // Pointing the manager at its neutral object before deactivating it means that
        // reactivation starts from that target unless setFaces or setDemos is called.
        rotscript.setNull();
        rotscript.gameObject.SetActive(false);
        textError.text = "Welcome to Calvotro VR Enter your ID";
        textWelcome.SetActive(true);
        // Lets the player keep updating, and so keep its network session, while the app is not
        // focused.
        Application.runInBackground = true;
        ip = PlayerPrefs.GetString(PLAYER_KEY_IP, ip);
        remotePort = PlayerPrefs.GetInt(PLAYER_KEY_REMOTE_PORT, remotePort);
        _surgeonId = PlayerPrefs.GetString(PLAYER_KEY_DOCTOR_ID, string.Empty);

        // RPCFunctions and UpdClientDiscovering must sit on this same GameObject, because both are
        // fetched with gameObject.GetComponent before their events are subscribed.
        _rpcFunctions = gameObject.GetComponent<RPCFunctions>();
        _rpcFunctions.OnGotMessage += MessageFromServer;  
        _rpcFunctions.OnGotMeshVertices += MeshVerticesFromServer;
        _rpcFunctions.OnGotTexture2D += ImageFromServer;
        _rpcFunctions.OnGotMesh += MeshFromServer;

		_clientDiscovering = gameObject.GetComponent<UpdClientDiscovering>();
		_clientDiscovering.OnReceivedServerIp += ServerIpDiscovered;

		inputFieldBroadcastPort.text = _clientDiscovering.discoveringPort.ToString();
		inputFieldServerIP.text = ip;
		textServerIP.text = ip;
		panelDiscoverServerIP.SetActive(false);

        panelStartMessage.gameObject.SetActive(false);
        ConnectedModel.SetActive (false);
        KeyboarVisible = false;
        inputFieldDoctorId.text = _surgeonId;

        // A stored surgeon id skips the start panel and goes straight to the lookup-and-connect
        // path; an empty id waits for user input.
        if(!string.IsNullOrEmpty(_surgeonId))
        {
            RequestSurgeonLanSettings();
        }
        else
        {
            panelStart.SetActive(true);
            PanelWellcome.SetActive(true);
            PanelCabecera.SetActive(true);
        }
    }

    void OnGUI()
    {
		// Debug box. It edits ip and remotePort directly, so typed values are the ones
		// ConnectToServer uses.
		if(_serverIpKnown)
		{
			GUILayout.BeginArea(new Rect(10,10,300,300), string.Empty, "Box");
			GUILayout.BeginHorizontal(string.Empty, "Box");
	        GUILayout.FlexibleSpace();
			GUILayout.Label("CLIENT");
	        GUILayout.FlexibleSpace();
			GUILayout.EndHorizontal();

			// IP Label, IP field
	        GUILayout.BeginHorizontal();

	        GUILayout.Label("Current IP: ", GUILayout.ExpandWidth(false));
	        ip = GUILayout.TextField(ip, GUILayout.ExpandWidth(true),GUILayout.Height(22f));

	        GUILayout.EndHorizontal();

			GUI.enabled = !_clientInitialized; // Do not allow to change the port while connected
	        // Port Label, port field
	        GUILayout.BeginHorizontal();

	        GUILayout.Label("PORT: ", GUILayout.ExpandWidth(false));
	        string newPort = GUILayout.TextField(remotePort.ToString(), GUILayout.ExpandWidth(true),GUILayout.Height(22f));

	        // Non-numeric input such as "25a" fails TryParse and leaves remotePort unchanged, so
	        // the field shows the old number again on the next repaint.
	        if(newPort != remotePort.ToString())
	        {
	            int asInt;
	            if(int.TryParse(newPort, out asInt))
				{
	                remotePort = asInt;          
	            }
	        }
	        GUILayout.EndHorizontal();

			GUI.enabled = !_waitingToConnect; // Do not allow to change the PC while waiting to connect
	        // The label and the action both follow _clientInitialized, so the same button either
	        // connects or disconnects.
	        if(GUILayout.Button(!_clientInitialized ? "Connect to Server" : "Disconnect from Server", GUILayout.ExpandWidth(true),GUILayout.Height(36f)))
	        {
	            if(!_clientInitialized)
	            {
					ConnectToServer();
	            }
	            else
	            {
					DisconnectFromServer();
	            }
	        }

	        if(_clientInitialized)
	        {
	            //Send a message point to any available server
	            if(GUILayout.Button("Say Hi to server", GUILayout.ExpandWidth(true),GUILayout.Height(36f)))
	            {
	                _rpcFunctions.SendText("Hi Server!!!");
	            }

	            GUILayout.Label(_messageFromServer, GUILayout.ExpandWidth(true), GUILayout.Height(22f));
	        }
	        else
	        {
	            // When not connected, the box shows textError, which holds the last connection or
	            // lookup message.
	            GUILayout.Label(textError.text, GUILayout.ExpandWidth(true), GUILayout.Height(22f));
	        }

			GUILayout.EndArea();
		}
    }	

    void Update()
    {
        if(Input.GetKeyDown(KeyCode.Escape) ) 
        {
            // The Escape key, which Unity also reports for the Android back button, toggles the
            // start panel.
            HideKeyboard();	
        }
    }

    void Wellcome()
	{
        RequestSurgeonLanSettings();
	}

    public void DemoModeS()
    {
        
        // ResetIndext runs before the body-demo toggler is re-enabled below.
        TogglerScript.ResetIndext();
        panelStart.gameObject.SetActive(false);
        PanelCabecera.gameObject.SetActive(false);
        ConnectedModel.SetActive(false);
        espejos.SetActive(true);
        rotscript.setNull();
        rotscript.gameObject.SetActive(false);
        DemoModels.gameObject.SetActive(true);
        Demo2889.gameObject.SetActive(true);
        TogglerScript.enabled = true;
        ManageGuiToggle.enabled = true;
        Sujetador.SetActive(false);
    }

    public void HideKeyboard()
    {
        textError.text ="Welcome to Calvotro VR";
        // The current panelStart state is read and then inverted at the next step: a visible panel
        // and header are hidden, and hidden ones are shown.
        KeyboarVisible = panelStart.activeSelf;
        // textError is turned on in black only when neither it nor the welcome text is visible.
        if (!textError.isActiveAndEnabled && !textWelcome.activeSelf) 
        {
            textError.gameObject.SetActive(true);
            textError.color=Color.black;
        }
        KeyboarVisible = !KeyboarVisible;
        panelStart.gameObject.SetActive(KeyboarVisible);
        PanelCabecera.gameObject.SetActive(KeyboarVisible);
        // In both directions the demo toggles are disabled and the face demo is hidden.
        TogglerScript.enabled = false;
        ManageGuiToggle.enabled = false;
        FacesDemo.SetActive(false);
    }

    public void HideWellcome()
    {
        PanelWellcome.SetActive(false);
    }

    /// <summary>
    /// Called by legacy networking after Network.Connect succeeds; it hides all start and demo UI
    /// and marks the client as connected.
    /// </summary>
    void OnConnectedToServer()
    {
        espejos.gameObject.SetActive(true);

        Debug.Log("Connected to server");
        PanelWellcome.SetActive(false);
		textWelcome.SetActive(false);
        PanelCabecera.SetActive(false);
        panelStart.SetActive(false);
        Sujetador.gameObject.SetActive(false);
        DemoModels.SetActive(false);
        _clientInitialized = true;
        DemomodelMammo.SetActive(false);
        // _isMammo here holds whatever the most recent simulation_type message set.
        if (_isMammo) 
        {
            rotscript.setNull();
            rotscript.gameObject.SetActive(false);
        }
		_waitingToConnect = false;
        // PlayerPrefs are written only when the values differ, so the address that worked becomes
        // the default on the next Start.
        if(ip != PlayerPrefs.GetString(PLAYER_KEY_IP))
        {
            PlayerPrefs.SetString(PLAYER_KEY_IP, ip);
        }
        if(remotePort != PlayerPrefs.GetInt(PLAYER_KEY_REMOTE_PORT))
        {
            PlayerPrefs.SetInt(PLAYER_KEY_REMOTE_PORT, remotePort);
        }

		_needToCalculateColormult = true;
    }

    void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        // A lost connection is only logged. A requested disconnect also shows a red message, and
        // both cases then return to the start screen with the demo models shown.
        if(info == NetworkDisconnection.LostConnection)
        {
            Debug.Log("Lost connection to the server");
        }
        else
        {
            Debug.Log("Successfully diconnected from the server");
            textError.text ="Successfully diconnected from the server";

            textError.color=Color.red;
        }

        _clientInitialized = false;
        rotscript.setNull();
        rotscript.gameObject.SetActive(false);
        ConnectedModel.SetActive(false);
        Sujetador.SetActive(false);
        DemoModels.SetActive(true);
        panelError.gameObject.SetActive(true);
        PanelCabecera.SetActive(true);
		textWelcome.SetActive(false);
        panelStart.SetActive(true);
        PanelWellcome.SetActive(true);
    }

    void OnFailedToConnect(NetworkConnectionError error)
    {
        // Shows the start screen with text from Request.GetError. When DemoModeDebbug is set, the
        // panels are hidden again and the body demo starts instead.
        Debug.LogError("Could not connect to server: " + error);
		textWelcome.SetActive(false);
        Debug.Log("error");
        panelStart.SetActive(true);
        panelError.gameObject.SetActive(true);
		textWelcome.SetActive(false);
        PanelCabecera.SetActive(true);
        textError.color= Color.red;
        textError.text = Request.GetError(error);

        if (DemoModeDebbug) 
        {
            panelStart.gameObject.SetActive(false);
            PanelCabecera.gameObject.SetActive(false);
            DemoModeS();
        }
		// Clearing this re-enables the Connect button in OnGUI.
		_waitingToConnect = false;
    }
 
    /// <summary>
    /// Builds a single white, fully transparent color array and reuses it; a mesh with a different
    /// vertex count gets a new array of its own length.
    /// </summary>
    void SetColorsForFace(Mesh mesh)
    {
        // The cached array is rebuilt only when its length differs from the mesh's vertex count.
        // For example, going from 5000 vertices to 6000 allocates 6000 new entries.
        if(_faceColors == null || _faceColors.Length != mesh.vertexCount)
        {
            _faceColors = new Color[mesh.vertexCount];
            for(int i = _faceColors.Length-1; i>=0; i--)
            {
                _faceColors[i] = new Color(1f,1f,1f,0f);
            }
        }
        mesh.colors = _faceColors;
    }
    Color[] _faceColors;

    public void ConnectToServer()
    {
		// The connection is asynchronous; its outcome arrives through OnConnectedToServer or
		// OnFailedToConnect, and both of those clear _waitingToConnect.
		_waitingToConnect = true;
        Network.Connect(ip, remotePort);
    }

    public void DisconnectFromServer()
    {
        // The 500 is the time, in milliseconds, allowed for notifying the server. The model is
        // then moved back to the body position and hidden.
        Network.Disconnect(500);
        MasterServer.UnregisterHost();
        rotscript.setNull();
        rotscript.gameObject.SetActive(false);
        FacesDemo.SetActive(false);
        reorientBody();
        _clientInitialized = false;
        ConnectedModel.SetActive(false);
    }




    void MessageError(string message)
    {
        // The text stays for 5 seconds; a later call restarts the timer.
        textError.text = message;
        CleanUpError(5f);
    }
    /// <summary>
    /// Set by the simulation_type message. True places the model at BodyDestination with the skin
    /// shader; false places it at FaceTarget with face vertex colors.
    /// </summary>
    bool _isMammo = false;

    void MessageFromServer(string message)
    {
        Debug.Log("Server says: " + message);
		_messageFromServer = message;
        // "simulation_type:mammo" splits into "simulation_type" and "mammo", so parts[1] selects
        // the body path; any other second part selects the face path.
        if(message.StartsWith("simulation_type"))
        {
            string[] parts = message.Split(':');
            Debug.Log("<color=red>Tienes un: </color>"+parts[1]);

            CleanUp(1f);
            if (parts [1] != "mammo") 
            {
                _isMammo = false;
                ConnectedModel.GetComponent<MeshRenderer>().material.shader = Shader.Find("EditorDeformationShader");
                FaceSetup ();
            }
            else
            {
                _isMammo = true;
                ConnectedModel.GetComponent<MeshRenderer>().material.shader = Shader.Find("Skin Shader");
                reorientBody();
            }
        }
    }

    public void FaceSetup()
    {
        // The rotation manager is activated with the connected body as its target, so the model
        // follows head rotation from the FaceTarget pose copied below.
        rotscript.gameObject.SetActive(true);
        rotscript.setFaces();
        espejos.SetActive(false);
        ConnectedModel.transform.position =FaceTarget.transform.position;
		ConnectedModel.transform.rotation =FaceTarget.transform.rotation;
        ConnectedModel.transform.localScale =FaceTarget.transform.localScale;
    }

    public void Demofaces()
    {
        
        // The face equivalent of DemoModeS: it hides the start UI, the connected model and the
        // body demos, and aims the rotation manager at the face demo.
        panelStart.gameObject.SetActive(false);
        PanelCabecera.gameObject.SetActive(false);
        Sujetador.SetActive(false);
        FacesDemo.SetActive(true);
        TogglerScriptFace.enabled = true;
        ManageGuiToggleFace.enabled = true;
        espejos.SetActive(false);
        rotscript.gameObject.SetActive(true);
        rotscript.setDemos();
        ConnectedModel.SetActive(false);
        DemoModels.SetActive(false);
        Demo2889.SetActive(false);
    }

    void ImageFromServer(Texture2D image)
    {
		// Destroys the previous texture before keeping the new one, so replaced textures are
		// freed.
		if(_image != null)
		{
	        //Perform cleanup operations on the old image
	        Destroy(_image);
	        _image = null;
		}

        _image = image;
        ConnectedModel.GetComponent<MeshRenderer>().material.mainTexture = _image;

		if(_needToCalculateColormult)
		{
			_needToCalculateColormult = false;
			float colorMult = 0;
            float enhanceLight = 0;
            // Runs once per connection; only colorMult is written to the material, through the
            // "ColorMult" float.
            ComputeGreyValueCompensation(_image,ref colorMult, ref enhanceLight);
			ConnectedModel.GetComponent<MeshRenderer>().material.SetFloat("ColorMult",colorMult);
		}
		
        // Clears the server message text one second later.
        CleanUp(1f);

    }

    void MeshVerticesFromServer(Vector3[] vertices)
    {
        Mesh mesh = ConnectedModel.GetComponent<MeshFilter>().mesh; 

		// Vertex updates apply only when the count matches the current mesh, so MeshFromServer
		// must have installed a mesh of that size first. A 4999-entry array sent for a 5000-vertex
		// mesh is logged and ignored.
		if(mesh.vertexCount == vertices.Length)
		{
			mesh.vertices = vertices;
            if (_isMammo) 
            {
                // Each accepted update snaps the body back to BodyDestination; face meshes get
                // their vertex colors reapplied instead.
                reorientBody();
            }
            if (!_isMammo )
            {
                SetColorsForFace(mesh);
            }
		}
		else
		{
            Debug.LogError("Wrong vertices count: "+mesh.vertexCount +" / "+ vertices.Length);
		}
    }

    void MeshFromServer(Mesh mesh)
    {
        
        // Replaces the whole mesh, then places or colors it according to _isMammo. The first mesh
        // received also activates the hidden model.
        ConnectedModel.GetComponent<MeshFilter>().mesh = mesh;

        if (!_isMammo)
        {
            SetColorsForFace(ConnectedModel.GetComponent<MeshFilter>().mesh);
        }
        else {
            reorientBody();
        }
        if (!ConnectedModel.activeSelf) 
        {
            ConnectedModel.SetActive(true);
        }
    }

	void CleanUpError(float time)
	{
		// Stops any pending clear before starting a new one, so only the latest timer takes
		// effect. Two calls 0.5 seconds apart clear the text 5 seconds after the second call.
		if(_cleanUpMessageError != null)
		{
			StopCoroutine(_cleanUpMessageError);
		}
		_cleanUpMessageError = StartCoroutine(CleanUpMessageError(time));
	}

    void CleanUp(float time)
    {
        // Same restart rule as CleanUpError, but for _messageFromServer.
        if(_cleanUpMessage != null)
        {
            StopCoroutine(_cleanUpMessage);
        }
        _cleanUpMessage = StartCoroutine(CleanUpMessage(time));
    }

    IEnumerator CleanUpMessage(float time)
    {
        yield return new WaitForSeconds(time);

        _messageFromServer = string.Empty;
    }

	IEnumerator CleanUpMessageError(float time)
	{
		yield return new WaitForSeconds(time);
		
		textError.text = string.Empty;
    }

	public void UseCurrentServerIP()
	{
		// Treats the current ip as known, which turns on the OnGUI box, and hides the start panel.
		_serverIpKnown = true;
		panelStart.gameObject.SetActive(false);
	}

	public void OnCurrentServerIPChanged()
	{
		// The chained assignment keeps ip and its label identical.
		textServerIP.text = ip = inputFieldServerIP.text;
	}

	public void OnCurrentBroadcastPortChanged()
	{
		// Setting the port to 0 first means text that does not parse leaves the port at 0 rather
		// than its old value. A running discovery is then stopped, and the user must start it
		// again.
		_clientDiscovering.discoveringPort = 0;
		int asInt;
		if(int.TryParse(inputFieldBroadcastPort.text, out asInt))
		{
			_clientDiscovering.discoveringPort = asInt;
		}
		if(_discovering)
		{
			StopDiscovering();
		}
	}

	public void ShowDiscoverServerIPPanel()
	{
		// Places the discovery panel exactly where the start panel sits before swapping them.
		panelDiscoverServerIP.GetComponent<RectTransform>().position = panelStart.GetComponent<RectTransform>().position;
		panelStart.SetActive(false);
		panelDiscoverServerIP.SetActive(true);
		buttonDiscoverServerIP.gameObject.SetActive(true);
		buttonStopDiscoverServerIP.gameObject.SetActive(false);
	}
	public void ShowStartPanel()
	{
		panelStart.SetActive(true);
		panelDiscoverServerIP.SetActive(false);
	}

	public void StartDiscovering()
	{
		_clientDiscovering.StartDiscovering();
		_discovering = true;
		// The back button stays disabled while searching; StopDiscovering and ServerIpDiscovered
		// re-enable it.
		buttonBackToPanelStart.interactable = false;
		buttonDiscoverServerIP.gameObject.SetActive(false);
		buttonStopDiscoverServerIP.gameObject.SetActive(true);
	}
	
	public void StopDiscovering()
	{
		buttonBackToPanelStart.interactable = true;
		buttonDiscoverServerIP.gameObject.SetActive(true);
		buttonStopDiscoverServerIP.gameObject.SetActive(false);
		_clientDiscovering.StopDiscovering();
		_discovering = false;
	}
	
	void ServerIpDiscovered(string ipAddress)
	{
		// Stores the reported address and marks it known, which makes OnGUI draw its box; the
		// discovery panel is hidden.
		ip = ipAddress;
		_discovering = false;
		buttonBackToPanelStart.interactable = true;
		_serverIpKnown = true;
		panelDiscoverServerIP.gameObject.SetActive(false);
	}

    // Request async version
    public void RequestSurgeonLanSettings()
    {
        // The lookup runs as a coroutine, and the delegate runs once when it ends. On success it
        // updates ip, port and labels, saves the surgeon id, and calls ConnectToServer. On failure
        // it shows the start panels with a message.
        panelStartMessage.text = "Please Wait... requesting LAN setting for surgeon with id: " + _surgeonId;

        StartCoroutine( Request.GetSurgeonLanSettingsAsync( inProduction, _surgeonId, 
            delegate(Request.eError the_error, string the_ip_address, int the_remote_port) 
            {
                if(the_error == Request.eError.None)
                {
                    textServerIP.text = ip = the_ip_address;
                    inputFieldServerIP.text = ip;
                    remotePort = the_remote_port;
                    PlayerPrefs.SetString(PLAYER_KEY_DOCTOR_ID,_surgeonId);
                    panelStartMessage.text = "Surgeon Id: "+ _surgeonId +" is using ip:" + the_ip_address + " and port: " + the_remote_port;

                    // Ready to connect to the right machine
                    ConnectToServer();
                }
                else
                {
					// On error show the start panel and the message
					panelStart.SetActive(true);
			        PanelWellcome.SetActive(true);
			        PanelCabecera.SetActive(true);
                    textWelcome.SetActive(false);
					textError.gameObject.SetActive(true);
					requestIpPortError = the_error;
                    // eError.Request means the web call failed; any other error, meaning a
                    // response that could not be used, is shown as a wrong id.
                    textError.text = the_error == Request.eError.Request ? "Colud not retrieve ip and port" : "Wrong doctor id";
                }
            } 
        ));
    }

    public void OnSurgeonIdChanged()
    {
        // Only stores the text; nothing is looked up until RequestSurgeonLanSettings or Wellcome
        // runs.
        _surgeonId = inputFieldDoctorId.text;
    }

    public void UnhideMirrors()
    {
        espejos.SetActive(true);
    }

    public void LookDown()
    {
        Debug.Log("<color=green>Inicio</color>");
        // The arrow panel appears after 4 seconds and stays on; LookDownAsync also hides it 5
        // seconds later, 9 seconds after the start.
        StartCoroutine(WaitBeforePlay(4f, () => PanelFlecha.SetActive(true))); //  HERE waiting 4 seconds
    }

    public IEnumerator LookDownAsync()
    {
        Debug.Log("<color=green>Inicio</color>");
        yield return StartCoroutine(WaitBeforePlay(4f, () => PanelFlecha.SetActive(true)));
        yield return StartCoroutine(WaitBeforePlay(5f, () => PanelFlecha.SetActive(false)));
    }

    public void HideMirrors()
    {
        espejos.SetActive(true);
        panelStart.gameObject.SetActive(true);
    }

    public void Retry()
    {
        panelError.gameObject.SetActive(false);
        // Retries with the current ip and remotePort.
        ConnectToServer();
    }

    public void Bsettings()
    {
        panelError.gameObject.SetActive(false);
        // Disconnects and returns to the start panel so the settings can be changed.
        DisconnectFromServer();
        panelStart.gameObject.SetActive(true);
    }

    public void HideStartPanel()
    {
        panelStart.SetActive(false);
    }

    void reorientBody()
    {
        // Copies the world position, rotation and scale of BodyDestination onto the connected
        // model.
        ConnectedModel.transform.position = BodyDestination.transform.position;
        ConnectedModel.transform.rotation = BodyDestination.transform.rotation;
        ConnectedModel.transform.localScale = BodyDestination.transform.localScale;
    }

    /// <summary>
    /// Computes the compensation for the grey value of a texture.
    /// </summary>
    /// <returns>The alpha to apply to the compensation color.</returns>
    /// <param name="texture">The 2D texture to use as parameter.</param>
    /// <param name="colorMult">Color mult.</param>
    /// <param name="enhanceLight">Enhance light.</param>
    public static float ComputeGreyValueCompensation(Texture2D texture, ref float colorMult, ref float enhanceLight)
    {
        // Generic level with an alpha of 60%
        float alpha = 0.6f;
        // Samples a 100x100 block centred on the texture; a 512x512 texture gives xQuad = yQuad =
        // 206, covering 206 to 305. Any exception while reading pixels falls through to the
        // defaults in the catch block.
        try
        {
            // Read a 100x100 texture from the middle of the provided texture.
            int quadSize = 100;
            {
                float meanLightPower     = 0;
                int   xQuad              = texture.width /2 - quadSize/2;
                int   yQuad              = texture.height/2 - quadSize/2;

                for(int y=0 ; y<quadSize ; y++)
                {
                    for(int x=0 ; x<quadSize ; x++)
                    {
                        Color pixel = texture.GetPixel(xQuad + x, yQuad + y);
                        // Weighted grey value; after division by 10000 samples, meanLightPower
                        // lies between 0 and 1.
                        meanLightPower += 0.30f*pixel.r + 0.59f*pixel.g + 0.11f*pixel.b;
                    }
                }

                // Color grey mean value from 0 to 1
                meanLightPower /= (quadSize*quadSize);
                // At a mean of 0.5: colorMult = 0.5, alpha = 0.5296 and enhanceLight = 0.8028. A
                // mean of 0.2 gives 1.25, which is clamped to 1, and any mean above 0.7 is clamped
                // to 0.
                colorMult = 2.5f * (0.7f-meanLightPower);
                if(colorMult>1f) colorMult = 1f;
                if(colorMult<0f) colorMult = 0f;

                alpha       = 0.6f  - 1.76f * (meanLightPower - 0.46f);
                enhanceLight= TEXTURE_BRIGHT - 1.18f * (meanLightPower - 0.46f);
            }
        }
        catch (Exception e)
        {
            string message = e.Message + "\n" + e.StackTrace;
            Debug.LogError(message);
            enhanceLight = TEXTURE_BRIGHT;
            // On failure alpha keeps its initial 0.6.
            colorMult   = 0.5f;
        }
        return alpha; 
    }

    IEnumerator WaitBeforePlay(float time, System.Action onEndWaiting)
    {
        Debug.Log("<color=blue>Waiting</color>");
        yield return new WaitForSeconds(time);
        // The callback may be null, in which case only the wait happens.
        if(onEndWaiting != null)
        {
            onEndWaiting();
        }
    }
}
