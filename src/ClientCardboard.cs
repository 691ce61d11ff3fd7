/*
 * Drives a Cardboard VR client that looks up a server address for a surgeon ID, connects with
 * Unity's legacy networking, and shows a model that the server streams to it. RPCFunctions raises
 * events for a whole mesh, for per-update vertex arrays, for textures and for text messages. A
 * simulation_type message picks face or mammo mode, which sets the shader, the model pose and
 * whether the mirrors show. In mammo mode each change briefly turns on render-to-texture cameras
 * so the mirrors refresh. Demo buttons show canned face and body models instead, and Escape or the
 * Cardboard back button returns to the non-VR GUI.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

using System.Security.Cryptography;
using System.Net.Sockets;
using System.Text;

using UnityEngine.UI;

using System;

using System.Linq;

public class ClientCardboard : MonoBehaviour
{

    // camaras
    public GameObject ConnectedModel;
    public GameObject DummyDemo;
    public GameObject CamGUI;
    public GameObject CamVR;

    // vars de cosas varias de la gui para identificar surgeonID y mostrar errores
    public InputField inputFieldDoctorId;
    public Text textError;

    // Espejos
    public GameObject espejos;

    // cuerpos
    public GameObject Cuerpos;

    public GameObject Caras;
    public GameObject FaceTarget;
    public GameObject FaceTargetDemo;
    public GameObject FacesDemo;
    public GameObject BodyDestination;
    public GameObject Rotman;
    /// <summary>
    /// RotationManager on Rotman, cached in Start and kept inactive until a face view turns it on.
    /// </summary>
    RotationManager rotscript;
    public GameObject nullemp;
    /// <summary>
    /// True until the first DMamoAdd call, which hides DummySujetador once; only Start sets it back
    /// to true.
    /// </summary>
    private bool FirstMammo = true;
    public GameObject Sujetador;
    public GameObject DummySujetador;
    public GameObject triggerBody;
    public GameObject triggerFace;
    public MeshRenderer mrReticle;
    /// <summary>
    /// ToggleGameObjectsActive components on Cuerpos and Caras. DMamoAdd and BfaceSwipe step them,
    /// and the back handlers reset them.
    /// </summary>
    private ToggleGameObjectsActive DemoMammo;
    ToggleGameObjectsActive DemoFace;

    // enciende y apaga camaras que actualizan los espejos segun sea necesario
    public Camera[] RenderToTextureCameras;

    /// <summary>
    /// Baseline for enhanceLight in ComputeGreyValueCompensation, and its value when the grey
    /// measurement throws.
    /// </summary>
    private const float TEXTURE_BRIGHT = 0.85f;
    public GameObject CardboardContainer;

    // ip del servidor
    public string ip = "192.168.1.50";

    // puerto del servidor
    public int remotePort = 25000;

    // diferenciadores de identidad
    private const string PLAYER_KEY_IP = "ip";

    /// <summary>
    /// PlayerPrefs key for the port, written only after a successful connect, like the ip key.
    /// </summary>
    private const string PLAYER_KEY_REMOTE_PORT = "remotePort";

    /// <summary>
    /// Key for the surgeon ID, which RequestSurgeonLanSettings saves only after a successful
    /// lookup.
    /// </summary>
    public const string PLAYER_KEY_DOCTOR_ID = "surgeonId";

    // Client variables
    private bool _clientInitialized = false;

    /// <summary>
    /// Set by ConnectToServer and cleared by OnConnectedToServer or OnFailedToConnect; exposed
    /// through WaitingToConnect.
    /// </summary>
    private bool _waitingToConnect = false;

    /// <summary>
    /// Latest server text. CleanUp clears it after a delay, and each new message restarts that
    /// timer.
    /// </summary>
    private string _messageFromServer = string.Empty;

    private Coroutine _cleanUpMessage = null;
    private Coroutine _cleanUpMessageError = null;

    /// <summary>
    /// Texture currently on ConnectedModel's material; ImageFromServer destroys it before it takes
    /// the next one.
    /// </summary>
    private Texture2D _image = null;

    private RPCFunctions _rpcFunctions;

    // diferenciadores de identidad
    private string _surgeonId = string.Empty;

    // Detecta el server autonomamente
    private bool _serverIpKnown = false;

    /// <summary>
    /// Like _serverIpKnown, this is written only by ServerIpDiscovered.
    /// </summary>
    private bool _discovering = false;

    // usado para calcular el multiplicador de color
    bool _needToCalculateColormult = false;

    /// <summary>
    /// Last failure from the surgeon settings lookup; it stays None until a lookup fails.
    /// </summary>
    Request.eError requestIpPortError = Request.eError.None;

    // variables para actualizar el espejo
    private Coroutine _updateMirrorsCoroutine = null;

    public bool inProduction = true;

    /// <summary>
    /// Set by the simulation_type message. It decides whether incoming data refreshes the mirrors
    /// (mammo) or resets the face vertex colors.
    /// </summary>
    private bool _isMammo = false;

    /// <summary>
    /// Awake runs before Start, so the back button handler is in place early; CardboardContainer
    /// must carry a Cardboard component.
    /// </summary>
    void Awake(){
        CardboardContainer.GetComponent<Cardboard>().OnBackButton += HandleOnBackButton;
    }



    /// <summary>
    /// Starts in GUI mode with VR off. Because the current field values serve as the PlayerPrefs
    /// defaults, the inspector ip and port stay in use until a connect has saved others.
    /// </summary>
    void Start()
    {

        CamGUI.GetComponent<Camera>().enabled = true;
        CamVR.GetComponent<Camera>().enabled = false;
        Cardboard.SDK.VRModeEnabled = false;

        FirstMammo = true;

        // Para seguir pudiendo conectar cuando estamos viendo la app
        Application.runInBackground = true;

        // Iniciamos los campos de texto
        ip = PlayerPrefs.GetString(PLAYER_KEY_IP, ip);
        remotePort = PlayerPrefs.GetInt(PLAYER_KEY_REMOTE_PORT, remotePort);
        _surgeonId = PlayerPrefs.GetString(PLAYER_KEY_DOCTOR_ID, string.Empty);

        // RPCFunctions must sit on this same GameObject, or the subscriptions below fail.
        _rpcFunctions = gameObject.GetComponent<RPCFunctions>();
        _rpcFunctions.OnGotMessage += MessageFromServer;
        _rpcFunctions.OnGotMeshVertices += MeshVerticesFromServer;
        _rpcFunctions.OnGotTexture2D += ImageFromServer;
        _rpcFunctions.OnGotMesh += MeshFromServer;
        rotscript = Rotman.GetComponent<RotationManager>();
        DemoMammo = Cuerpos.GetComponent<ToggleGameObjectsActive>();
        DemoFace = Caras.GetComponent<ToggleGameObjectsActive>();
        // setNull followed by deactivation leaves the rotation manager idle until FaceSetup,
        // FaceSetupDemo or Demofaces turns it on.
        rotscript.setNull();
        rotscript.gameObject.SetActive(false);


        // Shows the stored ID so the user can connect without typing it again.
        inputFieldDoctorId.text = _surgeonId;
    }


    void Update()
    {
        // Unity reports the Android back key as Escape; this resets the same demo state as
        // HandleOnBackButton.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            VrMode(false);
            FacesDemo.SetActive(false);
            Cuerpos.SetActive(false);
            DemoFace.ResetIndext();
            resetDemoMammo();
        }
    }


    /// <summary>
    /// Records a discovered server address and marks discovery finished; it doesn't start a
    /// connection.
    /// </summary>
    private void ServerIpDiscovered(string ipAddress)
    {
        ip = ipAddress;
        _discovering = false; // We discovered the IP, so we are DONE DISCOVERING (completed)
        _serverIpKnown = true;
    }

    /// <summary>
    /// Looks up the ip and port for the current _surgeonId, and the callback connects on success.
    /// Request.eError.Request means the lookup itself failed; any other error is shown as a wrong
    /// ID.
    /// </summary>
    public void RequestSurgeonLanSettings()
    {

        StartCoroutine( Request.GetSurgeonLanSettingsAsync(inProduction, _surgeonId, (Request.eError the_error, string the_ip_address, int the_remote_port) =>
        {
            if (the_error == Request.eError.None)
            {
                remotePort = the_remote_port;
                ip = the_ip_address;
                // The ID is saved before the connect attempt, so it persists even if that
                // connection then fails.
                PlayerPrefs.SetString(PLAYER_KEY_DOCTOR_ID, _surgeonId);
                textError.text = "Connecting , please wait...";
                ConnectToServer();
            }
            else
            {
                requestIpPortError = the_error;
                if (the_error == Request.eError.Request)
                {
                    textError.text = "Colud not retrieve ip and port";
                }
                else
                {
                    textError.text = "Wrong doctor id";
                }
            }
        }));
    }

    /// <summary>
    /// Per-update vertex positions for the mesh already on ConnectedModel. Arrays of any other
    /// length are logged and dropped, so a new topology must first arrive through MeshFromServer.
    /// Mammo updates refresh the mirrors; face updates reapply the transparent white vertex colors.
    /// </summary>
    private void MeshVerticesFromServer(Vector3[] vertices){
        Mesh mesh = ConnectedModel.GetComponent<MeshFilter>().mesh;

        if (mesh.vertexCount == vertices.Length)
        {
            mesh.vertices = vertices;

            if (_isMammo)
            {
                UpdateMirrors();
            }
            
            if (!_isMammo)
            {
                SetColorsForFace(mesh);
            }

        }
        else
        {
            Debug.LogError("Wrong vertices count: " + mesh.vertexCount + " / " + vertices.Length);
        }
    }

    /// <summary>
    /// Replaces the whole mesh and makes the model visible. In face mode vertex colors are set on
    /// the new mesh, while in mammo mode the mirrors wait for the next vertex or image update.
    /// </summary>
    private void MeshFromServer(Mesh mesh)
    {
        ConnectedModel.GetComponent<MeshFilter>().mesh = mesh;

        if (!_isMammo)
        {
            SetColorsForFace(ConnectedModel.GetComponent<MeshFilter>().mesh);       
        }
        else
        { }

        if (!ConnectedModel.activeSelf)
        {
            ConnectedModel.SetActive(true);
        }
    }

    /// <summary>
    /// Restarts the error timer so that only the delay from the latest call counts.
    /// </summary>
    private void CleanUpError(float time)
    {
        if (_cleanUpMessageError != null)
        {
            StopCoroutine(_cleanUpMessageError);
        }
        _cleanUpMessageError = StartCoroutine(CleanUpMessageError(time));
    }


    /// <summary>
    /// Same restart pattern for _messageFromServer: CleanUp(1) at t=0 and again at t=0.6 clears the
    /// message at t=1.6, not at t=1.
    /// </summary>
    private void CleanUp(float time)
    {
        if (_cleanUpMessage != null)
        {
            StopCoroutine(_cleanUpMessage);
        }
        _cleanUpMessage = StartCoroutine(CleanUpMessage(time));
    }

    private IEnumerator CleanUpMessage(float time)
    {
        yield return new WaitForSeconds(time);
        _messageFromServer = string.Empty;
    }

    private IEnumerator CleanUpMessageError(float time)
    {
        yield return new WaitForSeconds(time);
    }

    /// <summary>
    /// Unity's legacy networking calls this on the client once Network.Connect succeeds. It
    /// switches to VR, hides the demo objects, and saves the ip and port only when they differ from
    /// the stored values. _needToCalculateColormult makes the first image after each connect set
    /// the material's ColorMult.
    /// </summary>
    private void OnConnectedToServer()
    {
        Debug.Log("Connected to server");

        VrMode(true);
        DummyDemo.SetActive(false);
        Cuerpos.SetActive(false);
        triggerBody.SetActive(false);
        triggerFace.SetActive(false);

        Cardboard.SDK.VRModeEnabled = true;
        _clientInitialized = true;
        _waitingToConnect = false;
        // Guardamos ip y puerto si puede conectar
        if (ip != PlayerPrefs.GetString(PLAYER_KEY_IP))
            PlayerPrefs.SetString(PLAYER_KEY_IP, ip);
        if (remotePort != PlayerPrefs.GetInt(PLAYER_KEY_REMOTE_PORT))
            PlayerPrefs.SetInt(PLAYER_KEY_REMOTE_PORT, remotePort);

        _needToCalculateColormult = true;
    }

    /// <summary>
    /// Unity calls this on any disconnect, lost or requested. It returns to the GUI, and in mammo
    /// mode it refreshes the mirrors once more.
    /// </summary>
    private void OnDisconnectedFromServer(NetworkDisconnection info)
    {
        if (info == NetworkDisconnection.LostConnection)
        {
            textError.text = "Lost connection to the server";
        }
        else
        {
            textError.text = "Successfully diconnected from the server";
        }
        _clientInitialized = false;
        VrMode(false);
        if (_isMammo)
        {
            UpdateMirrors();
        }
    }

    public void recentrar()
    {
        Cardboard.SDK.Recenter();
    }

    /// <summary>
    /// Shows the mapped error in red and clears the waiting flag, so WaitingToConnect reports false
    /// again.
    /// </summary>
    private void OnFailedToConnect(NetworkConnectionError error)
    {
        Debug.LogError("Could not connect to server: " + error);
        textError.color = Color.red;
        textError.text = Request.GetError(error);
        Debug.Log("error");
        _waitingToConnect = false;
    }

    // Call this method to connect this client to a server
    public void ConnectToServer(){
        // Uses whatever ip and remotePort hold at the time; the result arrives later through
        // OnConnectedToServer or OnFailedToConnect.
        _waitingToConnect = true;
        Network.Connect(ip, remotePort);
    }

    // Call this to disconnect from the server this client is connected to
    public void DisconnectFromServer()
    {
        // 500 is the timeout in milliseconds for notifying the server; OnDisconnectedFromServer
        // then restores the GUI.
        Network.Disconnect(500);
        MasterServer.UnregisterHost();
        _clientInitialized = false;
    }

    /// <summary>
    /// Shows the message and schedules the error timer for 5 seconds.
    /// </summary>
    private void MessageError(string message)
    {
        textError.text = message;
        CleanUpError(5f);
    }


    /// <summary>
    /// A message starting with simulation_type picks the mode from its second colon-separated
    /// field. "simulation_type:mammo" sets mammo mode with the Skin Shader, the body pose and the
    /// mirrors; any other value, for example "simulation_type:face", sets face mode through
    /// FaceSetup. Shaders are looked up by name.
    /// </summary>
    private void MessageFromServer(string message)
    {
        Debug.Log("Server says: " + message);
        _messageFromServer = message;

        if (message.StartsWith("simulation_type"))
        {
            string[] mssg = message.Split(':');
            Debug.Log("<color=red>Tienes un: </color>" + mssg[1]);
            CleanUp(1f);
            if (mssg[1] != "mammo")
            {
                _isMammo = false;
                ConnectedModel.GetComponent<MeshRenderer>().material.shader = Shader.Find("EditorDeformationShader");
                FaceSetup();
            }
            else {
                _isMammo = true;
                rotscript.setNull();
                ConnectedModel.GetComponent<MeshRenderer>().material.shader = Shader.Find("Skin Shader");
                reorientBody();
                espejos.SetActive(true);
            }
        }
    }

    /// <summary>
    /// Built once and reused for every face mesh, and built again for a mesh with a different
    /// vertex count.
    /// </summary>
    private Color[] _faceColors = null;
    /// <summary>
    /// Runs each time a face mesh is set or its vertices change, giving every vertex white with
    /// zero alpha.
    /// </summary>
    private void SetColorsForFace(Mesh mesh){
        if (_faceColors == null || _faceColors.Length != mesh.vertexCount)
        {
            _faceColors = new Color[mesh.vertexCount];
            for (int i = _faceColors.Length - 1; i >= 0; i--)
            {
                _faceColors[i] = new Color(1f, 1f, 1f, 0f);
            }
        }
        mesh.colors = _faceColors;
    }

    /// <summary>
    /// Each texture from the server replaces the last one, which is destroyed first. ColorMult is
    /// computed only from the first image after a connect; enhanceLight and the return value aren't
    /// applied here. The method ends by scheduling the message cleanup.
    /// </summary>
    private void ImageFromServer(Texture2D image)
    {
        if (_image != null)
        {
            Destroy(_image);
            _image = null;
        }

        _image = image;

        ConnectedModel.GetComponent<MeshRenderer>().material.mainTexture = _image;

        if (_needToCalculateColormult)
        {
            _needToCalculateColormult = false;


            float colorMult = 0;
            float enhanceLight = 0;
            ComputeGreyValueCompensation(_image, ref colorMult, ref enhanceLight);
            ConnectedModel.GetComponent<MeshRenderer>().material.SetFloat("ColorMult", colorMult);
        }
        if (_isMammo)
        {
            UpdateMirrors();
        }
        CleanUp(1f);

    }

    /// <summary>
    /// true turns the VR camera on, hides the GUI camera object and enables Cardboard VR; false
    /// reverses all three.
    /// </summary>
    public void VrMode(bool Vrstate)
    {
        CamGUI.SetActive(!Vrstate);
        CamVR.GetComponent<Camera>().enabled = Vrstate;
        Cardboard.SDK.VRModeEnabled = Vrstate;

    }

    /// <summary>
    /// Steps the body demo and refreshes the mirrors. Each call hides Sujetador and makes the
    /// reticle opaque white, and ReticleExit turns it transparent again.
    /// </summary>
    public void DMamoAdd()
    {

        if (FirstMammo)
        {
            DummySujetador.SetActive(false);
            FirstMammo = false;
        }

        DemoMammo.ClickButton();
        UpdateMirrors();
        mrReticle.material.color = Color.white; 
        Sujetador.SetActive(false);
      
    }

    /// <summary>
    /// Steps the face demo and shows the reticle.
    /// </summary>
    public void BfaceSwipe()
    {
        DemoFace.ClickButton();
        mrReticle.material.color = Color.white;
    }

    /// <summary>
    /// White with zero alpha; DMamoAdd and BfaceSwipe restore opaque white.
    /// </summary>
    public void ReticleExit(){
        mrReticle.material.color = new Color(1f, 1f, 1f, 0f);
    }
/// <summary>
/// Face mode for the live model: turns on the rotation manager, hides the mirrors and copies
/// FaceTarget's position, rotation and scale. FaceSetupDemo does the same with FaceTargetDemo.
/// </summary>
public void FaceSetup() {
        rotscript.gameObject.SetActive(true);
        rotscript.setFaces();
        espejos.SetActive(false);
        ConnectedModel.transform.position = FaceTarget.transform.position;
        ConnectedModel.transform.rotation = FaceTarget.transform.rotation;
        ConnectedModel.transform.localScale = FaceTarget.transform.localScale;
    }

    public void FaceSetupDemo()
    {
        rotscript.gameObject.SetActive(true);
        rotscript.setFaces();
        espejos.SetActive(false);
        ConnectedModel.transform.position = FaceTargetDemo.transform.position;
        ConnectedModel.transform.rotation = FaceTargetDemo.transform.rotation;
        ConnectedModel.transform.localScale = FaceTargetDemo.transform.localScale;
    }
    /// <summary>
    /// Face demo: shows FacesDemo at FaceTargetDemo's pose, hides the live model and the body
    /// objects, and enables only the face trigger.
    /// </summary>
    public void Demofaces(){
        VrMode(true);
        FacesDemo.SetActive(true);
        triggerFace.SetActive(true);
        FacesDemo.transform.position = FaceTargetDemo.transform.position;
        FacesDemo.transform.rotation = FaceTargetDemo.transform.rotation;
        FacesDemo.transform.localScale = FaceTargetDemo.transform.localScale;
        espejos.SetActive(false);
        rotscript.gameObject.SetActive(true);
        rotscript.setDemos();
        ConnectedModel.SetActive(false);
        Cuerpos.SetActive(false);
        triggerFace.SetActive(true);
        triggerBody.SetActive(false);
    }

    /// <summary>
    /// Copies BodyDestination's pose onto the live model for mammo mode.
    /// </summary>
    private void reorientBody() {
        ConnectedModel.transform.position = BodyDestination.transform.position;
        ConnectedModel.transform.rotation = BodyDestination.transform.rotation;
        ConnectedModel.transform.localScale = BodyDestination.transform.localScale;
    }

    /// <summary>
    /// Cardboard back button handler. Update does the same on Escape, so both exits leave the same
    /// state.
    /// </summary>
    private void HandleOnBackButton() {
        VrMode(false);
        FacesDemo.SetActive(false);
        Cuerpos.SetActive(false);
        resetDemoMammo();
        DemoFace.ResetIndext();
    }
    /// <summary>
    /// Restores the body demo's start state and shows Sujetador again. FirstMammo isn't reset, so
    /// DummySujetador stays hidden.
    /// </summary>
    private void resetDemoMammo() {
        DemoMammo.setDemoMammo();
        Sujetador.SetActive(true);
    }


    // Given a texture, calculates the grey value of it in the center square
    // Also outputs a color value multiplier, as well as a colorMult to equalize/enhance grey scale
    public static float ComputeGreyValueCompensation(Texture2D texture, ref float colorMult, ref float enhanceLight)
    {
        // Returned unchanged if the loop throws, since overBlack is recomputed only after the
        // loop.
        float overBlack = 0.6f;
        try
        {
            // Samples a 100x100 square centred on the texture; a 640x480 image starts at (270,
            // 190).
            int numPixels = 100;
            float greySum = 0.0f;
            int startX = texture.width / 2 - numPixels / 2;
            int startY = texture.height / 2 - numPixels / 2;
            //iterate through all the pixels in the center square
            for (int y = 0; y < numPixels; y++)
            {
                for (int x = 0; x < numPixels; x++)
                {
                    Color pixel = texture.GetPixel(startX + x, startY + y);
                    // Weighted sum of red, green and blue with the usual luma weights 0.30, 0.59
                    // and 0.11.
                    greySum += 0.30f * pixel.r + 0.59f * pixel.g + 0.11f * pixel.b;
                }
            }

            greySum /= (numPixels * numPixels);
            // Darker images get a larger multiplier, clamped to 0 to 1. A mean grey of 0.46 gives
            // 2.5 x 0.24 = 0.6, a mean of 0.2 gives 1.25 clamped to 1, and 0.7 or more gives 0.
            colorMult = 2.5f * (0.7f - greySum);
            if (colorMult > 1f)
                colorMult = 1f;
            if (colorMult < 0.0f)
                colorMult = 0f;

            // At a grey of 0.46 both offsets vanish, so overBlack is 0.6 and enhanceLight is
            // TEXTURE_BRIGHT; brighter images lower both values.
            overBlack = 0.6f - 1.76f * (greySum - 0.46f);

            enhanceLight = TEXTURE_BRIGHT - 1.18f * (greySum - 0.46f);

        }
        catch (Exception e)
        {
            // Any failure falls back to colorMult 0.5 and enhanceLight TEXTURE_BRIGHT.
            string msg = e.Message + "\n" + e.StackTrace;
            Debug.LogError(msg);
            enhanceLight = TEXTURE_BRIGHT;
            colorMult = 0.5f;
        }
        return overBlack;

    }
    /// <summary>
    /// Body demo: enables the mirrors and the body trigger, swaps the live model for DummyDemo and
    /// Cuerpos, and refreshes the mirrors.
    /// </summary>
    public void DemoMode()
    {
        triggerBody.SetActive(true);
        espejos.SetActive(true);
        VrMode(true);
        ConnectedModel.SetActive(false);
        DummyDemo.SetActive(true);
        Cuerpos.SetActive(true);
        UpdateMirrors();
        FacesDemo.gameObject.SetActive(false);
        triggerBody.SetActive(true);
        triggerFace.SetActive(false);
    }

    public bool ClientInitialized
    {
        get { return _clientInitialized; }
    }

    public void OnSurgeonIdChanged()
    {
        // Only copies the text; PlayerPrefs receives it after a successful lookup.
        _surgeonId = inputFieldDoctorId.text;
    }

    public bool WaitingToConnect
    {
        get { return _waitingToConnect; }
    }

    public void ClientIDset()
    {
    }



    /// <summary>
    /// Restarts the refresh, so overlapping requests form one window that ends 0.5 s after the last
    /// call.
    /// </summary>
    private void UpdateMirrors()
    {
        if (_updateMirrorsCoroutine != null)
        {
            StopCoroutine(_updateMirrorsCoroutine);
        }

        _updateMirrorsCoroutine = StartCoroutine(UpdateMirrorsAsync());
    }

    /// <summary>
    /// The mirror cameras render only during this window, so the mirrors update shortly after a
    /// change and stay still otherwise. Clearing the handle at the end lets UpdateMirrors tell
    /// whether a window is running.
    /// </summary>
    private IEnumerator UpdateMirrorsAsync()
    {
        foreach (Camera cam in RenderToTextureCameras)
        {
            cam.enabled = true;
        }

        yield return new WaitForSeconds(0.5f);

        foreach (Camera cam in RenderToTextureCameras)
        {
            cam.enabled = false;
        }

        _updateMirrorsCoroutine = null;
    }

}
