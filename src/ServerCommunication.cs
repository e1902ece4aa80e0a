/*
 * Sends numbered commands to one PHP endpoint as form posts and turns each reply into a typed
 * result. Each public request method packs its arguments into a string dictionary and starts the
 * SendRequest coroutine, so requests need an active component to run on. SendRequest waits for the
 * response, flags transport errors or any body containing "Error", and hands the text to
 * OnRequestDone. OnRequestDone picks the result type from the command and deserializes the JSON
 * with LitJson. The caller's Callback then receives either that result or null with the error flag
 * set.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ServerCommunication : MonoBehaviour
{
    public static string URL = "http://203.0.113.10/greedcorp/commands.php";

    /// <summary>
    /// Receives the parsed result, or null when hasError is true; for SaveMatchStats the result is
    /// a fresh object built without reading the reply.
    /// </summary>
    public delegate void Callback(SCResult result, bool hasError);

    public ServerCommunication()
    { }

    private IEnumerator SendRequest(eCommand cmd, Dictionary<string, string> _params, Callback callback)
    {
        // The command is sent as its integer enum value in the "cmd" field alongside the other
        // fields, so renumbering eCommand changes what the server receives.
        _params.Add("cmd", ((int)cmd).ToString());

        WWW www;
        if (_params != null && _params.Count > 0) {
            WWWForm form = new WWWForm();
            foreach (var p in _params)
                form.AddField(p.Key, p.Value);
            www = new WWW(URL, form);
        } else {
            www = new WWW(URL);
        }

        // Suspends the coroutine until the WWW request finishes; everything below runs on a later
        // frame.
        yield return www;

        // A reply counts as failed when the transport reports an error, or when the body contains
        // the substring "Error" anywhere, even inside otherwise valid JSON. A failed reply's text
        // is replaced with an empty string before it is logged.
        bool hasError = (www.error != null && www.error.Length > 0) || (www.text.Contains("Error"));
        string text = hasError ? string.Empty : www.text;
		if (hasError)
			Debug.LogError(string.Format("Error in server communication: {0} text: {1} ",
				www.error, text));

        OnRequestDone(cmd, text, callback, hasError);
        // Released only after OnRequestDone and the callback have run.
        www.Dispose();
    }

    public static string Serialize(object obj)
    {
        return LitJson.JsonMapper.ToJson(obj);
    }

    public static T Deserialize<T>(string json)
    {
        return LitJson.JsonMapper.ToObject<T>(json);
    }

    private void OnRequestDone(eCommand cmd, string text, Callback callback, bool hasError)
    {
        // With no callback nothing is parsed, so the response of such a request is discarded
        // entirely.
        if (callback == null)
            return;

        // Feldolgozzuk a rest-kozben esetlegesen keletkezett hibat
        if (hasError)
        {
            callback(null, hasError);
            return;
        }

        SCResult result = null;
        try
        {
            // SaveMatchStats gets an empty result object because its reply is not parsed; every
            // other command deserializes the JSON body into its own result class.
            switch (cmd)
            {
                case eCommand.SaveMatchStats:
                    result = new SCR_SaveMatchStats();
                    break;
                case eCommand.ListMatchStats:
                    result = ServerCommunication.Deserialize<SCR_ListMatchStats>(text);
                    break;
                case eCommand.GetStat:
                    result = ServerCommunication.Deserialize<SCR_SingleStat>(text);
                    break;
                case eCommand.CheckName:
                    result = ServerCommunication.Deserialize<SCR_CheckNameResult>(text);
                    break;
                case eCommand.GetPos:
                    result = ServerCommunication.Deserialize<SCR_Position>(text);
                    break;
                case eCommand.GetVideoUrl:
                    result = ServerCommunication.Deserialize<SCR_VideoUrl>(text);
                    break;
            }
        }
        catch (System.Exception e)
        {
            Debug.Log(string.Format("Error while processing ServerCommunication's OnRequestDone. Cmd: {0} Error: {1} answer: {2} hasError: {3}",
										cmd, e.Message, text, hasError));
            hasError = true;
        }
        callback(result, hasError);
    }

    public void SaveMatchStats(string deviceId, string name, PlayerRatingType matchType, int elo, int confidence, Callback callback)
    {
        // The checksum hashes a single number built from the submitted values. For example,
        // matchType 2, elo 1500 and confidence 30 give 2 * 100000 + 1500 + 30 = 201530; the MD5
        // hex string of "201530" is then cut to its characters 10 through 19.
        string checkSum = GetMD5Hash((((int)matchType) * 100000 + elo + confidence).ToString()).Substring(10, 10);

        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("devID", deviceId);
        _params.Add("name", name);
        _params.Add("mt", ((int)matchType).ToString());
        _params.Add("elo", elo.ToString());
        _params.Add("conf", confidence.ToString());
        _params.Add("cs", checkSum);

        // Runs the request as a coroutine on this component, so the request stops if the
        // component's GameObject is disabled or destroyed before the reply arrives.
        StartCoroutine(SendRequest(eCommand.SaveMatchStats, _params, callback));
    }

    public void ListMatchStats(string deviceId, PlayerRatingType matchType, int page, Callback callback)
    {
        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("devID", deviceId);
        _params.Add("mt", ((int)matchType).ToString());
        _params.Add("page", page.ToString());

        StartCoroutine(SendRequest(eCommand.ListMatchStats, _params, callback));
    }

    public void GetStat(string deviceId, PlayerRatingType matchType, Callback callback)
    {
        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("devID", deviceId);
        _params.Add("mt", ((int)matchType).ToString());

        StartCoroutine(SendRequest(eCommand.GetStat, _params, callback));
    }

    public void CheckName(string deviceId, string name, Callback callback)
    {
        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("devID", deviceId);
        _params.Add("name", name);

        StartCoroutine(SendRequest(eCommand.CheckName, _params, callback));
    }

    public void GetPosition(string deviceId, PlayerRatingType matchType, int maxPos, int matches, Callback callback)
    {
        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("devID", deviceId);
        _params.Add("mt", ((int)matchType).ToString());
        _params.Add("mp", maxPos.ToString());
        _params.Add("m", matches.ToString());

        StartCoroutine(SendRequest(eCommand.GetPos, _params, callback));
    }

    public void GetVideoUrl(string deviceId, Callback callback)
    {
        Dictionary<string, string> _params = new Dictionary<string, string>();
        _params.Add("devID", deviceId);

        StartCoroutine(SendRequest(eCommand.GetVideoUrl, _params, callback));
    }

    /// <summary>
    /// Returns the 16-byte MD5 digest of the input's UTF-8 bytes as 32 lowercase hex characters,
    /// two per byte.
    /// </summary>
    private string GetMD5Hash(string input)
    {
        System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
        bytes = md5.ComputeHash(bytes);

        System.Text.StringBuilder sb = new System.Text.StringBuilder();
        foreach (byte b in bytes)
        {
            sb.Append(b.ToString("x2").ToLower());
        }
        
        return sb.ToString();
    }

    /// <summary>
    /// These numbers are the codes sent in the cmd field, and they also select the result type in
    /// OnRequestDone.
    /// </summary>
    private enum eCommand
    {
       SaveMatchStats = 1,
       ListMatchStats = 2,
       GetStat        = 3,
       CheckName      = 4,
       GetPos         = 5,
       GetVideoUrl    = 6,
    }
}
