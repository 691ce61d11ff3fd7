/*
 * Converts meshes, vector arrays, int arrays and textures to and from byte arrays. Values are
 * packed as consecutive 4-byte fields in BitConverter's machine byte order, so both ends must
 * share that order. A mesh becomes four length-prefixed blocks (vertices, normals, uv, triangles)
 * that the deserializer reads back in the same order. Textures travel as JPG and are rebuilt with
 * LoadImage.
 */
using UnityEngine;
using System.Text;


using System;

using UnityEngine.UI;

public class SerializationHelpers : MonoBehaviour
{
    /// <summary>
    /// Writes x, y, z for each vector, 12 bytes per vector, so vector i starts at byte i*12. Two
    /// vectors give 24 bytes; an empty array gives an empty buffer.
    /// </summary>
    public static byte[] GetSerializedVector3s(Vector3[] vector3s)
    {
        int vectorLen = vector3s.Length;
        int floatLen = sizeof (float);
        byte[] data = new byte[vectorLen * floatLen * 3];

        int ind = 0;
        for (int i = 0; i < vectorLen; i++)
        {
            Vector3 v = vector3s[i];
            byte[] x = BitConverter.GetBytes(v.x);
            byte[] y = BitConverter.GetBytes(v.y);
            byte[] z = BitConverter.GetBytes(v.z);

            Buffer.BlockCopy(x, 0, data, ind, floatLen);
            ind += floatLen;
            Buffer.BlockCopy(y, 0, data, ind, floatLen);
            ind += floatLen;
            Buffer.BlockCopy(z, 0, data, ind, floatLen);
            ind += floatLen;
        }

        return data;
    }

    public static byte[] GetSerializedMeshVertices(Mesh mesh)
    {
        return GetSerializedVector3s(mesh.vertices);
    }

    public static Vector3[] GetDeserializedVector3s(byte[] bytes)
    {
        int floatLen = sizeof (float);
        // Integer division drops trailing partial bytes: 26 bytes yield 2 vectors and the last 2
        // bytes are ignored.
        int num = bytes.Length / floatLen / 3;

        Vector3[] vec = new Vector3[num];

        int ind = 0;
        for (int i = 0; i < num; i++)
        {
            float x = BitConverter.ToSingle(bytes, ind);
            ind += floatLen;
            float y = BitConverter.ToSingle(bytes, ind);
            ind += floatLen;
            float z = BitConverter.ToSingle(bytes, ind);
            ind += floatLen;

            vec[i] = new Vector3(x, y, z);
        }

        return vec;
    }

    /// <summary>
    /// 8 bytes per vector, x then y.
    /// </summary>
    public static byte[] GetSerializedVector2s(Vector2[] vector2s)
    {
        int floatLen = sizeof(float);
        int vectorLen = vector2s.Length;
        byte[] data = new byte[vectorLen * floatLen * 2];

        int ind = 0; 
        for (int i = 0; i < vectorLen; i++)
        {
            Vector2 v = vector2s[i];
            byte[] x = BitConverter.GetBytes(v.x);
            byte[] y = BitConverter.GetBytes(v.y);

            Buffer.BlockCopy(x, 0, data, ind, floatLen);
            ind += floatLen;
            Buffer.BlockCopy(y, 0, data, ind, floatLen);
            ind += floatLen;
        }

        return data;
    }

    public static Vector2[] GetDeserializedVector2s(byte[] bytes)
    {
        //each float is 4, each vertex has 2
        int floatLen = sizeof(float);
        // Trailing bytes that don't fill a whole vector are ignored.
        int num = bytes.Length / floatLen / 2;

        Vector2[] vec = new Vector2[num];

        int ind = 0; 
        for (int i = 0; i < num; i++)
        {
            float x = BitConverter.ToSingle(bytes, ind);
            ind += floatLen;
            float y = BitConverter.ToSingle(bytes, ind);
            ind += floatLen;

            vec[i] = new Vector2(x, y);
        }

        return vec;
    }

    /// <summary>
    /// 4 bytes per int, in array order.
    /// </summary>
    public static byte[] GetSerializedInts(int[] ints)
    {
        int intLen = sizeof(int);
        int len = ints.Length;
        byte[] data = new byte[len * intLen];

        int ind = 0;
        for (int i = 0; i < len; i++)
        {
            byte[] d = BitConverter.GetBytes(ints[i]);
            Buffer.BlockCopy(d, 0, data, ind, intLen);
            ind += intLen;
        }

        return data;
    }

    public static int[] GetDeserializedInts(byte[] bytes)
    {

        int intLen = sizeof(int);
        int num = bytes.Length / intLen;

        int[] ints = new int[num];

        int ind = 0;
        for (int i = 0; i < num; i++)
        {
            ints[i] = BitConverter.ToInt32(bytes, ind);
            ind += intLen;
        }

        return ints;
    }
    /// <summary>
    /// Each block is preceded by a 4-byte int holding its byte length, and the extra 16 bytes are
    /// those four prefixes. A mesh with 3 vertices, 3 normals, 3 uvs and 3 triangle indices takes
    /// 36+36+24+12+16 = 124 bytes. The timing serves only the log line.
    /// </summary>
    public static byte[] GetSerializedMesh(Mesh mesh)
    {
        float time = Time.realtimeSinceStartup;

        byte[] vBytes = GetSerializedVector3s(mesh.vertices);
        byte[] nBytes = GetSerializedVector3s(mesh.normals);
        byte[] uBytes = GetSerializedVector2s(mesh.uv);
        byte[] tBytes = GetSerializedInts(mesh.triangles);

        int bytesLen = vBytes.Length + nBytes.Length + uBytes.Length + tBytes.Length;
        bytesLen += 16;

        byte[] bytes = new byte[bytesLen];

        int ind = 0;

        Buffer.BlockCopy(BitConverter.GetBytes(vBytes.Length), 0, bytes, ind, 4);
        ind += 4;
        Buffer.BlockCopy(vBytes, 0, bytes, ind, vBytes.Length);
        ind += vBytes.Length;

        Buffer.BlockCopy(BitConverter.GetBytes(nBytes.Length), 0, bytes, ind, 4);
        ind += 4;
        Buffer.BlockCopy(nBytes, 0, bytes, ind, nBytes.Length);
        ind += nBytes.Length;

        Buffer.BlockCopy(BitConverter.GetBytes(uBytes.Length), 0, bytes, ind, 4);
        ind += 4;
        Buffer.BlockCopy(uBytes, 0, bytes, ind, uBytes.Length);
        ind += uBytes.Length;

        Buffer.BlockCopy(BitConverter.GetBytes(tBytes.Length), 0, bytes, ind, 4);
        ind += 4;
        Buffer.BlockCopy(tBytes, 0, bytes, ind, tBytes.Length);
        ind += tBytes.Length;

        Debug.Log("Time to serialize mesh: " + (Time.realtimeSinceStartup - time).ToString("N4"));

        return bytes;
    }

    /// <summary>
    /// Reads the four blocks in the order GetSerializedMesh wrote them. Each length is checked
    /// before copying, so a bad prefix throws ArgumentOutOfRangeException instead of reading past
    /// the data.
    /// </summary>
    public static Mesh GetDeserializedMesh(byte[] data)
    {
        float time = Time.realtimeSinceStartup;
        //get num in bytes
        int ind = 0;
        int num = BitConverter.ToInt32(data, ind);
        ind += 4;
        CheckBlockLength(data, ind, num);
        byte[] vBytes = new byte[num];
        Buffer.BlockCopy(data, ind, vBytes, 0, num);
        ind += num;

        num = BitConverter.ToInt32(data, ind);
        ind += 4;
        CheckBlockLength(data, ind, num);
        byte[] nBytes = new byte[num];
        Buffer.BlockCopy(data, ind, nBytes, 0, num);
        ind += num;

        num = BitConverter.ToInt32(data, ind);
        ind += 4;
        CheckBlockLength(data, ind, num);
        byte[] uBytes = new byte[num];
        Buffer.BlockCopy(data, ind, uBytes, 0, num);
        ind += num;

        num = BitConverter.ToInt32(data, ind);
        ind += 4;
        CheckBlockLength(data, ind, num);
        byte[] tBytes = new byte[num];
        Buffer.BlockCopy(data, ind, tBytes, 0, num);
        ind += num;

        // The initializer assigns vertices before triangles, which Unity needs because triangle
        // indices must refer to existing vertices.
        Mesh msh = new Mesh
        {
            vertices = GetDeserializedVector3s(vBytes),
            normals = GetDeserializedVector3s(nBytes),
            uv = GetDeserializedVector2s(uBytes),
            triangles = GetDeserializedInts(tBytes)
        };

        // Bounds come from the received vertices, so culling matches the new shape.
        msh.RecalculateBounds();
        Debug.Log("Time to desearialize and create mesh: " + (Time.realtimeSinceStartup - time).ToString("N4"));

        return msh;
    }
    /// <summary>
    /// Rejects negative lengths and lengths longer than the bytes after ind: with 100 bytes of
    /// data, ind 44 and num 60, 60 exceeds 56 and the method throws.
    /// </summary>
    private static void CheckBlockLength(byte[] data, int ind, int num)
    {
        if (num < 0 || num > data.Length - ind)
        {
            throw new ArgumentOutOfRangeException("data", "Block length " + num + " exceeds the remaining mesh data.");
        }
    }

    public static Texture2D GetDeserializedTexture2D(byte[] data)
    {
        // The 1x1 size is only a start; LoadImage resizes the texture to the decoded image.
        Texture2D tex = new Texture2D(1, 1);
        tex.LoadImage(data);
        tex.Apply();

        return tex;
    }

    public static byte[] GetSerializedTexture2DAsJPG(Texture2D image, int quality)
    {
        // quality is JPG quality in Unity's 1 to 100 range.
        return image.EncodeToJPG(quality);
    }
}
