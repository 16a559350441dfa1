/*
 * Saves and loads map data over HTTP. Each call wraps one command in a JSON array, AES-encrypts
 * that text under a fixed key, Base64-encodes it and posts it as plain text. Both coroutines must
 * run through StartCoroutine; they yield until the reply arrives, log it and read the first entry
 * of its cmdsRes array. Start stores the component so other code can reach it through getInstance.
 */
using System.Collections;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography;
using System;
using UnityEngine;
using SimpleJSON;

public class LanrazoComm : MonoBehaviour
{
	/// <summary>
	/// Stays null until Start runs, so getInstance returns null before then.
	/// </summary>
	private static LanrazoComm Instance;
	public string url = "http://map-service.example/api";
	public LanrazoComm()
    {

    }
	
	public static LanrazoComm getInstance()
    {
		return Instance;
	}
	// Use this for initialization
	void Start () {
		Instance = GetComponent<LanrazoComm>();
	}

	/// <summary>
	/// The reply is only logged and nothing goes back to the caller, so a failure shows only as a
	/// logged error.
	/// </summary>
	public IEnumerator saveMap(string key, string data)
    {
		JSONArray payload = new JSONArray ();
		JSONClass json = new JSONClass ();
		json["cmd"] = "mapData_save";
		json["mapKey"] = key;
		json ["mapData"] = data;
		payload.Add (json);
		// Base64 output is ASCII, so its UTF-8 bytes match the characters one to one, which suits
		// the text/plain header.
		string encrypted = Encrypt (payload.ToString ());
		byte[] pData = Encoding.UTF8.GetBytes(encrypted.ToCharArray ());
		Dictionary<string,string> headers = new Dictionary<string,string>();
		headers["content-type"]="text/plain";

		WWW request = new WWW (url, pData, headers);
		yield return request;
		if(request.error != null){
			print ("request error: " + request.error);
		}
		else {
			print ("request success");
			print ("returned data" + request.text);
			var reqJson = JSON.Parse(request.text);
			var rstatus = reqJson ["cmdsRes"][0]["status"];
			var rmessage = reqJson ["cmdsRes"][0]["message"];
			var rpayload = reqJson ["cmdsRes"][0]["payload"];
		}
		request.Dispose();
	}


	/// <summary>
	/// Calls result with null on a network error, otherwise with the mapData string from the first
	/// reply's payload.
	/// </summary>
	public IEnumerator loadMap(string key, System.Action<string> result)
    {
		JSONArray payload = new JSONArray ();
		JSONClass json = new JSONClass ();
		json["cmd"] = "mapData_load";
		json["mapKey"] = key;
		
		payload.Add (json);

		string encrypted = Encrypt (payload.ToString ());
		byte[] pData = Encoding.UTF8.GetBytes(encrypted.ToCharArray ());
		Dictionary<string,string> headers = new Dictionary<string,string>();
		headers["content-type"]="text/plain";
		
		WWW request = new WWW (url, pData, headers);
		yield return request;
		if(request.error != null){
			print ("request error: " + request.error);
			result(null);
		}
		else {
			print ("request success");
			print ("returned data" + request.text);
			var reqJson = JSON.Parse(request.text);
			var rstatus = reqJson ["cmdsRes"][0]["status"];
			var rmessage = reqJson ["cmdsRes"][0]["message"];
			var rpayload = reqJson ["cmdsRes"][0]["payload"];

			print(rpayload["mapData"].Value);
			result(rpayload["mapData"].Value);
		}
		request.Dispose();
	}
	/// <summary>
	/// A 32-byte UTF-8 key selects AES-256, and ECB encrypts each 16-byte block on its own without
	/// using the IV. PKCS7 pads, so 20 input bytes become 32 before Base64.
	/// </summary>
	public static string Encrypt(string toEncrypt)
	{
		byte[] keyArray = Encoding.UTF8.GetBytes("YOUR_32_CHARACTER_AES_KEY_HERE__");
		byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);
		RijndaelManaged rDel = new RijndaelManaged();
		rDel.Key = keyArray;
		rDel.Mode = CipherMode.ECB;
		rDel.IV = new byte[16];
		rDel.Padding = PaddingMode.PKCS7;
		ICryptoTransform cTransform = rDel.CreateEncryptor();
		byte[] resultArray = cTransform.TransformFinalBlock(toEncryptArray,0,toEncryptArray.Length);
		return Convert.ToBase64String(resultArray, 0, resultArray.Length);
	}
	
	/// <summary>
	/// Reverses Encrypt with the same key, mode and padding; input must be valid Base64 of whole
	/// 16-byte blocks, or the call throws.
	/// </summary>
	public static string Decrypt(string toDecrypt)
	{
		byte[] keyArray = Encoding.UTF8.GetBytes("YOUR_32_CHARACTER_AES_KEY_HERE__");
		byte[] toDecryptArray = Convert.FromBase64String(toDecrypt);
		RijndaelManaged rDel = new RijndaelManaged();
		rDel.Key = keyArray;
		rDel.Mode = System.Security.Cryptography.CipherMode.ECB;
		rDel.IV = new byte[16];
		rDel.Padding = System.Security.Cryptography.PaddingMode.PKCS7;
		ICryptoTransform cTransform = rDel.CreateDecryptor();
		byte[] resultArray = cTransform.TransformFinalBlock(toDecryptArray,0,toDecryptArray.Length);
		return Encoding.UTF8.GetString(resultArray);
	}

}
