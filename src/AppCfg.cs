/*
 * Holds app-wide settings: compile-time flags, naming strings, the server URL, a socket heartbeat
 * value and static JSON slots for version and config data.
 */
using UnityEngine;
using LuaInterface;
using LitJson;

public class AppCfg
{
    //develop & debug
    public const bool developMode = false;
	/// <summary>
	/// Static rather than const, so it can change at runtime.
	/// </summary>
	public static  bool packAllGames = false;
    public const string encryptKey = "ENCRYPT_KEY_PLACEHOLDER";
    
    //custom
    public const bool compressAssetBundle = true;
    public const bool encryptLua = true;

	public static JsonData JVersion;
	public static JsonData JCfg = null;

    public const string appName = "LuckySlotsCasino";

    public const string appDesc = "Lucky Slots Casino：Real Vegas Slots";

    public static string projectDesc = "g2";

	//dserver
	public static string url = "http://game-server.example:9800/G2_Game/";
    public static int socketheartbeat = 30000;

}
