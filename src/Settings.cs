/// <summary>
/// Addresses of the LAN-settings web service and the key that signs each lookup. Both bases point at
/// this machine, each on its own port.
/// </summary>
public static class Settings
{
	public const string kCalvotroProduction = "http://127.0.0.1:8080";
	public const string kCalvotroSandbox = "http://127.0.0.1:8081";
	public const string kApiPathUnityLanProperties = "/api/unity/lan_properties";
	public const string kUnity3DKey = "unity3d-lan-settings-key";
}
