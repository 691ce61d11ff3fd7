/*
 * Sends meshes, vertex arrays, text and JPEG-encoded textures to every other peer through Unity's
 * legacy NetworkView RPCs, and raises the matching event when such a call arrives. Each Send
 * method serializes with SerializationHelpers and calls the RPC by name; the receiving method
 * deserializes the bytes and raises its event. The GameObject needs a NetworkView component.
 */
using System;
using UnityEngine;

public class RPCFunctions : MonoBehaviour
{	
  public event Action<string> OnGotMessage;
  public event Action<Texture2D> OnGotTexture2D;
  
  public event Action<Mesh> OnGotMesh;
  public event Action<Vector3[]> OnGotMeshVertices;
  
  
  public void SendMesh(Mesh mesh)
  {
    byte[] data = SerializationHelpers.GetSerializedMesh(mesh);
    
    Debug.Log("SendMesh: "+data.Length+" bytes");
    // RPCMode.Others skips the sender itself, and the name string must match the receiving method
    // exactly.
    GetComponent<NetworkView>().RPC("RPCGetMesh",RPCMode.Others,data);    
  }
  
  [RPC]
  void RPCGetMesh(byte[] data)
  {
    Debug.Log("RPCGetMesh: "+data.Length+" bytes");         
    
    // With no subscriber, the bytes are not deserialized at all.
    if(OnGotMesh!=null) {
      OnGotMesh(SerializationHelpers.GetDeserializedMesh(data));
    }
  }
  

  
  public void SendMeshVertices(Mesh mesh)
  {
    byte[] data = SerializationHelpers.GetSerializedMeshVertices(mesh);
    
    Debug.Log("SendMeshVertices: "+data.Length+" bytes");
    GetComponent<NetworkView>().RPC("RPCGetMeshVertices",RPCMode.Others,data);    
  }
  
  [RPC]
  void RPCGetMeshVertices(byte[] data)
  {
    Debug.Log("RPCGetMeshVertices: "+data.Length+" bytes");         
    
    if(OnGotMeshVertices!=null) {
      // Receivers get bare vertex positions, not a Mesh.
      OnGotMeshVertices(SerializationHelpers.GetDeserializedVector3s(data));
    }
  }
  
  
  
	public void SendText(string msg)
	{
		GetComponent<NetworkView>().RPC("RPCGetMessage",RPCMode.Others,msg);
	}
	
	[RPC]
	public void RPCGetMessage(string message)
	{
		Debug.Log("RPCGetMessage: "+message);				
				
		if(OnGotMessage!=null) {
			OnGotMessage(message);
		}
	}
	

	public void SendTexture2D( Texture2D image)
	{
    // Quality 75 makes the image lossy.
    byte[] data = SerializationHelpers.GetSerializedTexture2DAsJPG(image,75);
    
    Debug.Log("SendTexture2D: "+data.Length+" bytes");
    GetComponent<NetworkView>().RPC("RPCGetTexture2D",RPCMode.Others,data);
	}
	
	[RPC]
	public void RPCGetTexture2D(byte[] data)
	{		
    Debug.Log("RPCGetTexture2D: "+data.Length+" bytes"); 
    
		if(OnGotTexture2D!=null) {			
			OnGotTexture2D(SerializationHelpers.GetDeserializedTexture2D(data));
		}
	}
}
