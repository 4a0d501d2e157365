/*
 * Sends the game's HTTP requests to its server and hands the replies back to callers. Each REQ_
 * method puts its arguments into a dictionary and calls PostRqeust. PostRqeust adds the identity
 * fields, prefixes baseURL and starts the PostCommonResponse coroutine. That coroutine waits for
 * the network, stamps an api_key, starts the POST through GetResponseAsync, and polls each frame
 * until a reply arrives or the timeout passes. Failed attempts are retried after one second up to
 * six times, then parked in a retry-or-quit message box. Most replies go through
 * PublicReturnHandler, which reads rcode, shows error popups and calls the caller's callback with
 * the data object, while the session cookie value lives in one field that every request sends and
 * every reply can refresh.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Threading;
using System.Net;

/// <summary>
/// Requests run as coroutines started with StartCoroutine on this component. The component must
/// therefore live on an active GameObject, and destroying it stops every pending wait, poll and
/// delayed retry that it started.
/// </summary>
public class WebServer : MonoBehaviour
{
    #region session_default method
    /// <summary>
    /// Name of the session cookie. DeserializeCookies matches it in Set-Cookie text,
    /// GetResponseAsync matches it in response cookies, and both request paths send it back under
    /// this name.
    /// </summary>
    public const string PREFIX_SESSION_ID = "connect.sid";
    /// <summary>
    /// Empty until a reply supplies the session cookie, and while empty no session cookie is sent.
    /// DeserializeCookies writes it, and so does the response callback in GetResponseAsync. It is
    /// read whenever a request is built, so the latest value is reused by every later call.
    /// </summary>
    private string m_SessionId = "";
    #endregion

	/// <summary>
	/// Joined directly in front of each REQ path in PostRqeust with no separator added or removed.
	/// For example, a baseURL ending in a host name and the path "/auth" give that host followed by
	/// "/auth". PostRqeust refuses to send while this is null.
	/// </summary>
	public string baseURL;
	
	/// <summary>
	/// Static prefix for the game data file address that REQ_GameData builds; being static, it is
	/// shared by every instance of this component.
	/// </summary>
	public static string PatchURL = string.Empty;

	public static string MyUserCharID = string.Empty;

    /// <summary>
    /// Static counter appended to new api_key values. It grows only when a dictionary receives its
    /// first api_key, so retries that reuse the same dictionary keep their original key and do not
    /// advance it.
    /// </summary>
    static int nPacketCount = 0;

    #region On_Callback function
	/// <summary>
	/// REQ_GameData stores its handler here only when nothing is stored yet; the download itself
	/// replies to the handler passed to that call.
	/// </summary>
	public System.Action<string> On_LoadDataCompleted;
    /// <summary>
    /// REQ_DailyRewardCheck keeps the first non-null handler here; each request still replies to
    /// the handler passed with that call.
    /// </summary>
    public Action<int, JSONObject> On_DailyRewardCheck;
    #endregion

    private List<UserDefault> userDefaultInfoList = new List<UserDefault>();

    /// <summary>
    /// Everything needed to send a failed request again. post refers to the same dictionary the
    /// first attempt used, so the api_key, char_id, usn and auth_token already added to it travel
    /// along and are not added twice.
    /// </summary>
    struct web_retry_data
    {
        public string url;
        public Dictionary<string, object> post;
        public Action<string> callback;
        public float timeout;
    };

    /// <summary>
    /// OK handler of the retry box, receiving the list that popRetryMsgBox collected. Each queued
    /// request restarts from retry count 0 with the progress indicator on, so it again gets seven
    /// automatic attempts before a new box can appear. The list is emptied once all of them have
    /// been started.
    /// </summary>
    void OnRetry(object aData)
    {
        // The box hands back its transfer data as object; it is the list created in
        // popRetryMsgBox.
        List<web_retry_data> datas = aData as List<web_retry_data>;

        for (int i = 0; i < datas.Count; ++i)
        {
            web_retry_data retry_data = datas[i];

            try
            {
                TELSAVAN.LogError("retry : " + retry_data.url);
                StartCoroutine(PostCommonResponse(retry_data.url, retry_data.post, retry_data.callback, true, 0, retry_data.timeout));
            }
            catch (Exception e)
            {
                // When starting one request throws, the wait indicator is hidden so the screen is
                // not left blocked, and the loop goes on with the next queued request.
                TELSAVAN.LogError("OnRetry Exception  : " + retry_data.url + "  " + e.Message);

                WaitPrgs.hide();
            }

        }

        // Emptied after the loop; the requests already started hold their own copies of each
        // struct.
        datas.Clear();
    }

#region session_default method
    /// <summary>
    /// Scans Set-Cookie text for the session cookie. The text is split on ';' and each piece on
    /// '='. Only pieces with exactly two parts are checked, and the key must equal
    /// PREFIX_SESSION_ID with no trimming. Example: "connect.sid=abc; Path=/" gives
    /// "connect.sid=abc" and " Path=/"; the first matches and m_SessionId becomes "abc". A value
    /// that itself contains '=' splits into three parts and is skipped, and a key preceded by a
    /// space does not match.
    /// </summary>
    private void DeserializeCookies( string cookie )
    {
        char[] delimiterChars1 = { ';' };
        char[] delimiterChars2 = { '=' };
            
        string[] cookies = cookie.Split(delimiterChars1);
        foreach (string cookieItem in cookies)
        {
            string[] CookieInfo = cookieItem.Split(delimiterChars2);
            if ((CookieInfo != null) && (CookieInfo.Length == 2))
            {
                // 키 검사
                if (CookieInfo[0] == PREFIX_SESSION_ID)
                {
                    m_SessionId = CookieInfo[1];
                    // Stops at the first match, so a later piece with the same key is ignored;
                    // when nothing matches, the earlier session id is kept.
                    break;
                }
            }
        }
    }

#endregion  

    /// <summary>
    /// Cancel handler of the retry box; choosing it quits the application rather than leaving the
    /// queued requests unsent.
    /// </summary>
    void OnQuit(object data)
    {
        Application.Quit();
    }

    /// <summary>
    /// Gathers failed requests into a single retry-or-quit box. If a box with the same translated
    /// text is already open, the request joins that box's list unless one with the same URL is
    /// already queued. Only the URL is compared, so a second failure of the same endpoint with
    /// other arguments is not added. Otherwise a new box is opened carrying a fresh one-element
    /// list, which OnRetry or OnQuit receives later.
    /// </summary>
    private void popRetryMsgBox(web_retry_data retry_data)
    {
        popMsgBox msgBox = popMsgBox.GetMsgBox(LocalizeManager.Translate("retry_connect"));

        if (msgBox == null)
        {
            List<web_retry_data> datas = new List<web_retry_data>();
            datas.Add(retry_data);

            // The list given here becomes the box's transfer data; the else branch below reads it
            // back through _transferData, so both branches rely on it being a
            // List<web_retry_data>.
            msgBox = popMsgBox.Pop(LocalizeManager.Translate("retry_connect"), popMsgBox.MT_OK_CANCEL, OnRetry, OnQuit, datas);
            msgBox.SetOkButtonLabel(LocalizeManager.Translate("재시도"));
            msgBox.SetCancelButtonLabel(LocalizeManager.Translate("종료"));
        }
        else
        {
            List<web_retry_data> data = msgBox._transferData as List<web_retry_data>;

            for (int i = 0; i < data.Count; ++i)
            {
                // Returning leaves the already queued request in place; the one being reported is
                // not queued a second time.
                if (data[i].url == retry_data.url)
                    return;
            }

            data.Add(retry_data);
        }
    }

    /// <summary>
    /// Shows the wait indicator, then polls reachability once per frame until the network is
    /// available. The notice appears only if the first check fails, but it is hidden in every case.
    /// Both indicators are hidden before returning, so a request that wants a progress indicator
    /// must show it again afterwards, which both request coroutines do.
    /// </summary>
    IEnumerator WaitUntilConnect()
    {
        WaitPrgs.show();
        if (ClientNet.IsInternetReachability == false)
        {
            popSmallNotice.Pop(LocalizeManager.Translate("연결을 기다리고 있습니다."), 10000.0f);
        }

        // Checked again each frame after yielding; a connection that is already up leaves this
        // loop before any frame passes.
        while (ClientNet.IsInternetReachability == false)
        {
            yield return null;
        }

        popSmallNotice.Hide();
        WaitPrgs.hide();
    }

    /// <summary>
    /// Entry point used by PostRqeust, OnRetry, WaitNextTry and REQ_GameData. It returns the
    /// HttpWebRequest-based coroutine with the same arguments, including the 3-second default
    /// timeout, so every request in this file takes that path.
    /// </summary>
    IEnumerator PostCommonResponse(string url, Dictionary<string, object> post, Action<string> callback, bool showProgress, int retry_count, float fTimeOut = 3.0f)
    {
        return PostCommonResponseAsync(url, post, callback, showProgress, retry_count, fTimeOut);
    }

    // 동기 버젼.. 
    IEnumerator PostCommonResponseCo(string url, Dictionary<string, object> post, Action<string> callback, bool showProgress, int retry_count, float fTimeOut = 3.0f)
    {
        yield return StartCoroutine(WaitUntilConnect());

        TELSAVAN.LogError("url:" + url);

        if (showProgress)
        {
            WaitPrgs.show();
        }

		// Added only when missing, so a dictionary reused for a retry keeps its first key; a null
		// dictionary gets no key.
		if ( post != null && post.ContainsKey("api_key") == false )
		{
			post.Add("api_key", UI_Utill.toUnixTime(System.DateTime.Now).ToString() + (nPacketCount++).ToString());
		}

		
		WWW www = null;

        Dictionary<string, string> headers = new Dictionary<string, string>();
		
        // The Cookie header is only added once a session id has been received.
        if (!string.IsNullOrEmpty(m_SessionId))
        {
            headers.Add("Cookie", string.Format("{0}={1}", PREFIX_SESSION_ID, m_SessionId));
        }

        // Arguments are sent as form fields built from each value's ToString; with no arguments
        // the WWW is created with no body.
        if (post != null && post.Count > 0)
        {
            WWWForm form = new WWWForm();
            foreach (var post_arg in post)
            {
                form.AddField(post_arg.Key, post_arg.Value.ToString());
            }

            TELSAVAN.LogError("["+url+"] headers:"+headers.Count);

            www = new WWW(url, form.data, headers);
        }
        else
        {
            www = new WWW(url, null, headers);
        }

        // Time.deltaTime is scaled frame time, so the timeout follows game time. With the default
        // 3.0f at 60 frames per second, the loop gives up after about 180 frames.
        float fTime = 0f;
        while (www.isDone == false)
        {
            fTime += Time.deltaTime;

            if (fTime >= fTimeOut)
            {
                TELSAVAN.Log("webserver connect timeout : " + url);

				web_retry_data retry_data = new web_retry_data();
				retry_data.url = url;
				retry_data.post = post;
				retry_data.callback = callback;
				retry_data.timeout = fTimeOut;

                // Unlike the error branch below, a timeout here is not retried automatically; the
                // request goes straight into the retry box.
                popRetryMsgBox(retry_data);
                
                www = null;

                if (showProgress)
                {
                    WaitPrgs.hide();
                }

                yield break;
            }

            yield return null;
        }

        if (showProgress)
        {
            WaitPrgs.hide();
        }

        // Transport errors are retried after one second with retry_count + 1. A failure that
        // already carries retry_count 6, which is the seventh attempt, opens the retry box
        // instead.
        if (www.error != null)
        {
            web_retry_data retry_data = new web_retry_data();
            retry_data.url = url;
            retry_data.post = post;
            retry_data.callback = callback;

            retry_data.timeout = fTimeOut;

			TELSAVAN.Log("WWW Error: " + www.error + " url : "+url + " retry : " + retry_count);

            if(retry_count >= 6)
            {
                popRetryMsgBox(retry_data);
            }
            else
            {
                StartCoroutine( WaitNextTry(retry_data, retry_count + 1) );
            }
        }
        else
        {
            if (callback != null)
            {
                // Set-Cookie is read only inside the callback branch, so in this variant a request
                // without a callback never refreshes the session id.
                if (www.responseHeaders.ContainsKey("SET-COOKIE"))
                {
                    DeserializeCookies(www.responseHeaders["SET-COOKIE"]);
                }

                DEBUG_LOG(www.text, "packet.log");

                callback(www.text);
            }
        }

        // Reached on the error and success paths; the timeout path has already left with yield
        // break.
        www.Dispose();
        www = null;
    }

    /// <summary>
    /// Default request coroutine. It waits for the network, shows the indicator when asked, stamps
    /// an api_key and starts GetResponseAsync. That method's callback only stores the text and
    /// raises isRecv. This coroutine polls that flag each frame on the main thread, where it does
    /// all the UI work and calls the caller's callback. A timeout or a null reply is retried, so
    /// the caller's callback only ever receives non-null text.
    /// </summary>
    IEnumerator PostCommonResponseAsync(string url, Dictionary<string, object> post, Action<string> callback, bool showProgress, int retry_count, float fTimeOut = 3.0f)
    {
        yield return StartCoroutine(WaitUntilConnect());

        if (showProgress)
        {
            WaitPrgs.show();
        }
        // The key is the Unix time text followed by the counter text. For example, if toUnixTime
        // returns 1000 and the counter is 7, the key is "10007" and the counter becomes 8. It is
        // added once per dictionary, so retries resend the same key.
        if (post != null && post.ContainsKey("api_key") == false)
        {
            post.Add("api_key", UI_Utill.toUnixTime(System.DateTime.Now).ToString() + (nPacketCount++).ToString());
        }

        string response = null;
        bool isRecv = false;

        HttpWebRequest request = null;
        // The callback may run on a worker thread, so it only writes these two locals, which the
        // loop below reads on the main thread.
        request = GetResponseAsync(url, post, res => {
            response = res;
            isRecv = true;
        });

        float fTime = 0f;
        // A missing reply and a null reply follow the same rule. Retry counts 0 to 5 lead to
        // another attempt after one second, and a failure at count 6 opens the retry box, for
        // seven attempts in all.
        while (isRecv == false)
        {
            fTime += Time.deltaTime;
            if (fTime >= fTimeOut)
            {
                TELSAVAN.Log("webserver connect timeout : " + url);
                web_retry_data retry_data = new web_retry_data();
                retry_data.url = url;
                retry_data.post = post;
                retry_data.callback = callback;
                retry_data.timeout = fTimeOut;

                // The indicator is hidden before the retry decision; WaitNextTry later shows it
                // again for the new attempt.
                if (showProgress)
                {
                    WaitPrgs.hide();
                }

                if (request != null)
                {
                    // Aborting stops the pending HttpWebRequest; anything its callback writes to
                    // response or isRecv afterwards is no longer read, because this coroutine has
                    // ended.
                    request.Abort();
                }

                if (retry_count >= 6)
                {
                    popRetryMsgBox(retry_data);
                }
                else
                {
                    StartCoroutine(WaitNextTry(retry_data, retry_count + 1));
                }

                yield break;
            }

            yield return null;
        }

        if (showProgress)
        {
            WaitPrgs.hide();
        }

        // null means GetResponseAsync saw a status other than 200, a WebException or a failure
        // while sending. It is handled like a timeout, except that nothing needs aborting.
        if (response == null)
        {
            web_retry_data retry_data = new web_retry_data();
            retry_data.url = url;
            retry_data.post = post;
            retry_data.callback = callback;
            retry_data.timeout = fTimeOut;

            if (retry_count >= 6)
            {
                popRetryMsgBox(retry_data);
            }
            else
            {
                StartCoroutine(WaitNextTry(retry_data, retry_count + 1));
            }
        }
        else
        {
            // A reply without a callback is dropped after arriving; nothing is logged or decoded.
            if (callback != null)
            {
                DEBUG_LOG(response.ToString(), "packet.log");

                callback(response.ToString());
            }
        }
    }
	
    /// <summary>
    /// Builds and starts an asynchronous form-encoded POST and returns the request at once, so the
    /// coroutine can Abort it. Timeout is 10000 ms and ReadWriteTimeout 30000 ms, so with the
    /// coroutine's default 3-second limit the coroutine gives up first. gotResponse receives the
    /// body only for status 200 and null on every failure path.
    /// </summary>
    public HttpWebRequest GetResponseAsync(string url, Dictionary<string, object> post, Action<string> gotResponse)
    {
		var r = HttpWebRequest.Create(url) as HttpWebRequest;
		
        r.ContentType = "application/x-www-form-urlencoded";
        r.Method = "POST";

        r.Timeout = 10000;
        r.ReadWriteTimeout = 30000;

        WWWForm form = new WWWForm();

        // A null key is logged and left out of the form; a null value is sent as an empty field,
        // which is how the unfilled party slots from REQ_PartyAllyChange reach the server.
        if (post != null)
        {
            foreach (var post_arg in post)
            {
                if (post_arg.Key == null)
                    Debug.Log("Key is null");
                else if (post_arg.Value == null)
                {
                    Debug.Log("value is null key : " + post_arg.Key);
                    form.AddField(post_arg.Key, string.Empty);
                }
                else
                    form.AddField(post_arg.Key, post_arg.Value.ToString());
            }
        }
        
        // form.data is read once so the same bytes set ContentLength here and are written later
        // inside the stream callback.
        byte[] byte1 = form.data;

        r.ContentLength = byte1.Length;

        try
        {
            // 세션 복구..
            CookieContainer cookieCont = new CookieContainer();
            // Created inside the try, so a URL the Uri constructor rejects lands in the outer
            // catch below.
            Uri cookieBase = new Uri(url);
            // A fresh container is built for each request. It always carries the fixed
            // "TELSAVAN_abc" cookie, and it carries the session cookie only once a session id has
            // been received.
            cookieCont.Add(cookieBase, new Cookie("TELSAVAN_abc", "hero"));

            if (!string.IsNullOrEmpty(m_SessionId))
            {
                cookieCont.Add(cookieBase, new Cookie(PREFIX_SESSION_ID, m_SessionId));
            }

            // The container is assigned before BeginGetRequestStream so the cookies are already
            // attached when the request goes out.
            r.CookieContainer = cookieCont;
            // Two chained callbacks: the first writes the body and closes the stream, the second
            // reads the reply. They run off the Unity main thread, so apart from logging they only
            // touch m_SessionId and gotResponse, and the coroutine does the UI work.
            r.BeginGetRequestStream(ar =>
            {
                try
                {
                var s = r.EndGetRequestStream(ar);
                {
                    s.Write(byte1, 0, byte1.Length);
                    // The stream is closed before BeginGetResponse, which completes the body of
                    // length ContentLength.
                    s.Close();
                }

                r.BeginGetResponse(a =>
                {
                    try
                    {
                        using (var resp = r.EndGetResponse(a) as HttpWebResponse)
                        {
                            // 세션 복구..
                            CookieCollection cookieCol = new CookieCollection();
                            cookieCol = resp.Cookies;
                            // Any response cookie named PREFIX_SESSION_ID replaces the stored
                            // session id, even when the status turns out not to be 200; if several
                            // match, the last one wins.
                            foreach (Cookie cook in cookieCol)
                            {
                                if (cook.Name == PREFIX_SESSION_ID)
                                {
                                    m_SessionId = cook.Value;
                                }
                            }

                            var stream = resp.GetResponseStream();
                            using (var sr = new StreamReader(stream))
                            {
                                // Only exactly 200 counts as success; any other status still calls
                                // gotResponse, with null, so the coroutine retries.
                                if ((int)resp.StatusCode == 200)
                                {
                                    TELSAVAN.Log("Recv : " + url);
                                    var text = sr.ReadToEnd();

                                    if (gotResponse != null)
                                    {
                                        gotResponse(text);
                                    }
                                }
                                else
                                {
                                    TELSAVAN.LogError("HttpWebResponse StatusCode : " + r.RequestUri + "' Err: " + resp.StatusCode);

                                    if (gotResponse != null)
                                    {
                                        gotResponse(null);
                                    }
                                }
                            }
                        }
                    }
                    catch (WebException e)
                    {
                        // A timeout is only logged differently; every WebException ends in
                        // gotResponse(null).
                        if (e.Status == WebExceptionStatus.Timeout)
                        {
                            TELSAVAN.LogError("Timeout : " + url);
                        }

                        if (gotResponse != null)
                        {
                            gotResponse(null);
                        }
                    }


                }, null);
                }
                catch (Exception ex)
                {
                    TELSAVAN.LogError("Unable to send request for '" + r.RequestUri + "' Err: " + ex);

                    if (gotResponse != null)
                    {
                        gotResponse(null);
                    }
                }

            }, null);
        }
        catch (Exception e)
        {
            // Covers failures before the request starts, such as a malformed URL. gotResponse then
            // runs synchronously before this method returns, so the coroutine sees isRecv already
            // set on its first check.
            if (gotResponse != null)
            {
                gotResponse(null);
            }

            TELSAVAN.LogError("Unable to get response for '" + r.RequestUri + "' Err: " + e);
        }

        return r;
    }

    /// <summary>
    /// One-second pause between automatic attempts, measured by WaitForSeconds in scaled time. The
    /// new attempt always shows the progress indicator, whatever the first attempt asked for, and
    /// it keeps the original timeout.
    /// </summary>
    IEnumerator WaitNextTry(web_retry_data aRetryData, int retry_count)
    {
        yield return new WaitForSeconds(1.0f);

        StartCoroutine(PostCommonResponse(aRetryData.url, aRetryData.post, aRetryData.callback, true, retry_count, aRetryData.timeout));
    }

    /// <summary>
    /// Chooses the error popup from the account grade and rcode. Grade 0 shows the server message
    /// as it is. Otherwise rcode 903 shows a fixed text whose OK button logs out, and any other
    /// code shows "RCODE(n)" above the message; for example, 404 with "no item" becomes
    /// "RCODE(404)" then "no item" on the next line.
    /// </summary>
    public void popErrorMsgBox(int rcode, string message)
    {
        if (UserAccount.Grade == 0)
        {
            popMsgBox.Pop(message, "MT_OK");
		}
        else
        {
            // 중복 로그인
            if (rcode == 903)
            {
                popMsgBox.Pop("재접속 하세요.", popMsgBox.MT_OK, (obj) =>
                {
                    UI_Utill.LogOut();
                });
            }
            else
            {
                popMsgBox.Pop("RCODE(" + rcode + ")\n" + message, "MT_OK");
            }
        }

    }

    /// <summary>
    /// Common reply decoder for most REQ_ methods. The callback gets the "data" member when rcode
    /// is 0 and null otherwise. Codes 118 and 203 are only logged, so callers must react to them
    /// themselves. Other codes carrying a message go to errorCallback when one is given, otherwise
    /// to popErrorMsgBox. The callback is always called and rcode is returned, so wrappers can add
    /// effects; for example, {"rcode":203} leads to callback(203, null), no popup and a return
    /// value of 203.
    /// </summary>
    public int PublicReturnHandler(string strJson, Action<int, JSONObject> callback, Action<int, string> errorCallback = null)
    {
        TELSAVAN.Log(strJson);
        JSONObject results = null;

        JSONObject DataJson = new JSONObject(strJson);

        // rcode arrives as a JSON number and is cast to int.
        int rcode = (int)DataJson["rcode"].n;

        if (rcode == 0)
        {
            results = DataJson["data"];
        }
        else if(rcode == 118)
        {
            // 길드 탈퇴 후 가능
            TELSAVAN.Log("길드 탈퇴 후 가능");
        }
        else if (rcode == 203)
        {
            // 이미 사용중인 닉네임
            TELSAVAN.Log("이미 사용중인 닉네임");
        }
        else if (errorCallback != null && DataJson.HasField("message"))
        {
            // With an errorCallback, the popup is replaced rather than added to; an empty
            // errorCallback silences errors.
            errorCallback(rcode, DataJson["message"].str);
        }
        else if (DataJson.HasField("message"))
        {
            // A reply with a non-zero rcode but no message field shows no popup at all.
            popErrorMsgBox(rcode, DataJson["message"].str);
        }

        // Runs for every rcode, after any popup has been opened.
        if (null != callback)
        {
            callback(rcode, results);
        }

        return rcode;
    }

    /// <summary>
    /// Overload that takes showProgress before the callback and only reorders the arguments. Calls
    /// that pass a bool third and a lambda fourth bind here.
    /// </summary>
    public void PostRqeust(string path, Dictionary<string, object> Args, bool showProgress = true, Action<string> callback = null, float fTimeOut = 3.0f)
    {
        PostRqeust(path, Args, callback, showProgress, fTimeOut);
    }

    /// <summary>
    /// Adds identity fields and starts the request. char_id is added only when absent and the
    /// current player has a non-empty CHARID. usn and auth_token are added with Dictionary.Add,
    /// which throws on an existing key, so callers must not put those keys in Args themselves. A
    /// null Args receives none of these fields.
    /// </summary>
    public void PostRqeust(string path, Dictionary<string, object> Args, Action<string> callback = null, bool showProgress=true, float fTimeOut = 3.0f)
    {
        // Because the key is checked first, a REQ_ method that sets char_id itself overrides the
        // current player's id.
        if (Args != null && Args.ContainsKey("char_id") == false && PlayerHeros.Player != null && PlayerHeros.Player.Status != null && PlayerHeros.Player.Status.CHARID.Length > 0)
            Args.Add("char_id", PlayerHeros.Player.Status.CHARID);

        if (Args != null && UserAccount.USN.Length > 0)
            Args.Add("usn", UserAccount.USN);

        if (Args != null && !string.IsNullOrEmpty(UserAccount.AuthToken))
            Args.Add("auth_token", UserAccount.AuthToken);

        // The full URL is baseURL followed directly by path, for example a host ending in "/" plus
        // "client_Log" or a bare host plus "/auth".
        string method = baseURL + path;

        // The check comes after the concatenation; concatenating a null string is legal in C#, so
        // nothing throws before the request is refused here.
        if (baseURL == null)
        {
            TELSAVAN.LogError("baseURL : " + baseURL + " " + path);
            return;
        }

        if (Args != null)
        {
            // Logged after the identity fields were added, so the log shows them, with secrets
            // masked by LogArgument.
            LogArgument(method, Args);
        }
        // Every request made through PostRqeust starts at retry count 0.
        StartCoroutine(PostCommonResponse(method, Args, callback, showProgress, 0, fTimeOut) );
    }

    public static void DEBUG_LOG(string str, string path= "packet.log")
    {
    } 

	/// <summary>
	/// Switch for LogArgument; when false, no argument line is logged.
	/// </summary>
	private bool isLogArgument = true;

	/// <summary>
	/// Logs a copy of the arguments in which pwd, auth_token and sid are replaced by "***". Copying
	/// leaves the real values in Args for sending.
	/// </summary>
	public void LogArgument(string method, Dictionary<string, object> Args)
	{
		if (isLogArgument == false)
			return;

		Dictionary<string, object> logArgs = new Dictionary<string, object>(Args);
		if (logArgs.ContainsKey("pwd"))
			logArgs["pwd"] = "***";
		if (logArgs.ContainsKey("auth_token"))
			logArgs["auth_token"] = "***";
		if (logArgs.ContainsKey("sid"))
			logArgs["sid"] = "***";

		TELSAVAN.Log (method + "  " + UI_Utill.DictToString (logArgs));
	}

    #region dirty

    /// <summary>
    /// Posts a client log line. The reply callback is empty, so the result and any server error are
    /// ignored, although a failed send still goes through the automatic retries and the retry box.
    /// </summary>
    public void REQ_Log(string log)
    {
        TELSAVAN.Log("[REQ]_Log");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("client_log", log);

        string method = "/client_Log";
        PostRqeust(method, Args, true, (string strJson) =>
        {
        }, 3.0f);
    }

    /// <summary>
    /// Login request carrying account and device details. The reply string is handed to On_Auth
    /// without PublicReturnHandler, so the caller must decode rcode and show any error. Before
    /// that, the stored account id is compared for every reply, whatever its rcode.
    /// </summary>
    public void REQ_Auth(Action<string> On_Auth = null)
    {
        TELSAVAN.Log("[REQ]_Auth");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("sid", UserAccount.SessionID);
        Args.Add("account", UserAccount.AccountID);
        Args.Add("platform", UserAccount.AccountType.ToString());
        Args.Add("version", GameSetting.ApkBuildDate);
        Args.Add("build", GameSetting.ApkBuildNumber);
        Args.Add("os", UserAccount.Platform);
        Args.Add("os_full", SystemInfo.operatingSystem);
        Args.Add("device_model", SystemInfo.deviceModel);
        Args.Add("device_type", SystemInfo.deviceType.ToString());
        Args.Add("device_name", SystemInfo.deviceName);
        Args.Add("hash", PlatformServiceInst.Get().GetKeyStoreHash());
        // systemMemorySize is in megabytes. Dividing by 1024 and formatting with one decimal
        // gives, for example, 3072 as "3.0(GB)", using the current culture's decimal separator;
        // graphics memory below follows the same rule.
        Args.Add("system_memory_size", (SystemInfo.systemMemorySize / 1024.0f).ToString("N1")+"(GB)");
        Args.Add("graphics_memory_size", (SystemInfo.graphicsMemorySize / 1024.0f).ToString("N1") + "(GB)");
        Args.Add("max_texture_size", SystemInfo.maxTextureSize);
        
        // A push token of "fail" is sent as an empty push_id; any other value is sent as it is.
        if (PushServiceInst.push_device_token == "fail")
        {
            Args.Add("push_id", string.Empty);
        }
        else
        {
            Args.Add("push_id", PushServiceInst.push_device_token);
        }

        Args.Add("pwd", UserAccount.Password);

        string method = "/auth";
        PostRqeust(method, Args, true, (string str) =>
        {
			// When another account signs in on this device, the stored account id is replaced and
			// the saved "stage" entry is removed so the new account does not start from it.
			string usedAccount = ExtendPlayerPrefs.GetStringUTF8("account_id");
			if(usedAccount != UserAccount.AccountID)
			{
				ExtendPlayerPrefs.SetStringUTF8("account_id", UserAccount.AccountID);
				ExtendPlayerPrefs.DeleteKey("stage");
			}

            if (On_Auth != null)
                On_Auth(str);
        }, 3.0f);
    }

    /// <summary>
    /// Creates an account. On_Created gets the rcode for success and failure alike, after the saved
    /// "stage" entry has been deleted. Any error popup from PublicReturnHandler has already been
    /// opened by then.
    /// </summary>
    public void REQ_Create(Action<int> On_Created)
    {
        TELSAVAN.Log("[REQ]_Create");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("account", UserAccount.AccountID);
        Args.Add("platform", UserAccount.AccountType.ToString());
        Args.Add("pwd", UserAccount.Password);
        Args.Add("os", UserAccount.Platform);
        Args.Add("service_platform", "GOOGLE");
        
        string method = "/create";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject jsonObj) =>
            {
				ExtendPlayerPrefs.DeleteKey("stage");
                On_Created(rcode);

            });

        }, 3.0f);
    }

    #endregion

    /// <summary>
    /// Lists the account's characters through UserCharInfoReturnHandler instead of
    /// PublicReturnHandler, because the data is a list converted into UserDefault objects.
    /// </summary>
    public void REQ_UserCharInfo(Action<int, List<UserDefault>> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_UserCharInfo");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/user_char_info";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            UserCharInfoReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// rcode 0 converts each element of data's list with JsonToUserDefault, 201 only logs a
    /// warning, and any other code shows a popup with the message. The callback always receives a
    /// list, which is empty unless rcode was 0.
    /// </summary>
    public void UserCharInfoReturnHandler(String strJson, Action<int, List<UserDefault>> callback)
    {
        TELSAVAN.Log(strJson);
        List<UserDefault> results = new List<UserDefault>();

        JSONObject DataJson = new JSONObject(strJson);

        int rcode = (int)DataJson["rcode"].n;

        if (rcode == 0)
        {
            foreach (JSONObject userData in DataJson["data"].list)
            {
                UserDefault result = PlayerHeros.JsonToUserDefault(userData);
                results.Add(result);
            }
        }
        else if (rcode == 201)
        {
            TELSAVAN.LogWarning("rcode = " + rcode);
        }
        else
        {
            popErrorMsgBox(rcode, DataJson["message"].str);
        }

        if (null != callback)
        {
            callback(rcode, results);
        }
    }

    /// <summary>
    /// Sends char_id itself. Because the key is then present, PostRqeust does not replace it with
    /// the current player's id, so any character can be selected.
    /// </summary>
    public void REQ_UserCharSelect(string char_id, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_UserCharSelect");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("char_id", char_id);

        string method = "/user_char_select";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// The progress indicator is off, so looking up another character happens without the wait
    /// overlay. The id of that other character travels as other_char_id.
    /// </summary>
    public void REQ_OtherCharInfo(string char_id, string type, string data, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_OtherCharInfo = " + type);
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("char_id", char_id);
        Args.Add("type", type);
        Args.Add("other_char_id", data);

        string method = "/other_char_info";
        PostRqeust(method, Args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// Registers a new character from a UserDefault. Each appearance and class value reaches the
    /// form through its ToString.
    /// </summary>
    public void REQ_UserCharAdd(UserDefault userDefault, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_UserCharAdd");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("level", userDefault.Lv);
        Args.Add("char_class",  userDefault.Id);
        Args.Add("class",       userDefault.Class);
        Args.Add("gender",      userDefault.Gender);
        Args.Add("face_type",   userDefault.FaceType);
        Args.Add("hair_style",  userDefault.HairStyle);
        Args.Add("hair_color",  userDefault.HairColor);

        string method = "/user_char_add";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_UserCharNickname(string nickname, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_UserCharNickname");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("nick_name", nickname);

        string method = "/user_char_nick_name";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // Type = "Weapon" (무기)/"Armor" (방어구)/"Accessory" (보석)
    public void REQ_UserCharEquip(CActor actor, string type, string item_uid, Action<int, JSONObject> On_Recv = null)
    {
        // A null actor is logged and no request is sent, so On_Recv is not called. The hero is
        // sent with an empty monster_id and any other actor with its CHARID. On rcode 0, the equip
        // sound plays and the CharEquip quest event fires before On_Recv.
        TELSAVAN.Log("[REQ]_UserCharEquip");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        if (actor == null)
        {
            TELSAVAN.LogError("actor == null");
            return;
        }

        if (actor is CHero)
        {
            Args.Add("monster_id", string.Empty);
        }
        else
        {
            Args.Add("monster_id", actor.Status.CHARID);
        }

        Args.Add("type", type);
        Args.Add("item_id", item_uid);


        string method = "/user_char_equip";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject jsonObj) =>
            {
                if (rcode == 0)
                {
                    AudioLive.PlayClip("UI_Equip", true);
                    QuestManager.updateQuestEvent("CharEquip", 1, string.Empty, null);
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, jsonObj);
                }
            });
        }, 3.0f);
    }

    /// <summary>
    /// Account withdrawal for the given character; this char_id overrides the one PostRqeust would
    /// add.
    /// </summary>
    public void REQ_UserRetire(string char_id, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_UserRetire");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("char_id", char_id);

        string method = "/user_secede";
        PostRqeust(method, Args, true,(string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // On_LoadDataCompleted 콜백은 데이터 로드 완료 후에 호출됩니다.
    public void REQ_GameData(int nVersion, Action<string> On_LoadDataCompleted = null)
    {
        // Downloads the game data file from PatchURL and skips PostRqeust, so no char_id, usn or
        // auth_token is sent. With null arguments, no api_key is added and the POST body is empty.
        // For example, nVersion 12 gives PatchURL followed by "client_game_data_v12.json". The raw
        // text goes to the handler passed to this call.
        TELSAVAN.Log("[REQ]_GameData");

        if (this.On_LoadDataCompleted == null)
        {
            this.On_LoadDataCompleted = On_LoadDataCompleted;
        }

        string path = string.Format("{0}client_game_data_v{1}.json", PatchURL, nVersion);

        StartCoroutine(PostCommonResponse(path, null, On_LoadDataCompleted, true, 0));
    }

    //슬롯구매
    public void REQ_SlotBuy(string slot_type, Action<int, JSONObject> On_Recv = null)
    {
        // Buys a slot of the given type. A failure with a message pops up through
        // PublicReturnHandler before On_Recv receives the rcode and null data.
        TELSAVAN.Log("[REQ]_SlotBuy");
        Dictionary<string, object> Args = new Dictionary<string, object>();

		Args.Add("slot", slot_type);

		TELSAVAN.Log ("user_slot_buy:  slot_type:" + slot_type);

        string method = "/slot_buy";
        PostRqeust(method, Args, true, (string strJson) =>
        {
			PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

	/// <summary>
	/// Builds the five-slot layout of the active party and sends it. A monster slot gets its
	/// CHARID, the player hero gets "player", and anything else an empty string. Slots past the
	/// last member stay null and go out as empty strings. An index other than -1 overwrites that
	/// slot: index 2 with "m7" sets monster_three to "m7". The group must have five or fewer
	/// members to fit the array.
	/// </summary>
	public void REQ_PartyAllyChange(int index, string charID, Action<int, JSONObject> On_Recv = null)
	{
		PartyGroup group = PlayerPartyManager.GetPartyGroup ();
		string groupType = string.Empty;
		if (PlayerPartyManager.CurParty == PlayerPartyManager.PGI_STAGE) {
			groupType = "Stage";
		} else if (PlayerPartyManager.CurParty == PlayerPartyManager.PGI_LABYLINTH) {
			groupType = "Labyrinth";
		} else if (PlayerPartyManager.CurParty == PlayerPartyManager.PGI_RAID) {
			groupType = "GuildRaid";
		} else {
			// An unrecognised party is only logged; the request still goes out with an empty
			// group_type.
			TELSAVAN.LogError ( "REQ_PartyAllyChange CurParty ?? " );
        }
		string[] monsters = new string[5];

		for (int i = 0; i < group.Members.Length; ++i)
		{
			if (group.Members[i] is CMonster)
			{
				monsters[i] = group.Members[i].Status.CHARID;
			}
			else if(group.Members[i] == PlayerHeros.Player)
			{
				monsters[i] = "player";
			}
            else
            {
                monsters[i] = string.Empty;
            }
		}

		if (index != -1)
		{
			monsters[index] = charID;
		}

		// A missing formation is written back to the group as "Attack", so it stays set for later
		// calls as well.
		if (group.Formation == null)
		{
			group.Formation = "Attack";
		}
		
		REQ_PartyAllyChange(groupType, monsters[0], monsters[1], monsters[2], monsters[3], monsters[4], group.Formation, On_Recv);
	}
	
    /// <summary>
    /// Sends one party layout, each slot holding a character id, "player" or an empty string,
    /// together with the formation name.
    /// </summary>
    public void REQ_PartyAllyChange(string group_type, string monster_one, string monster_two, string monster_three, string monster_four, string monster_five, string ally_formation, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_PartyAllyChange");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("group_type", group_type);
        Args.Add("monster_one", monster_one);
        Args.Add("monster_two", monster_two);
        Args.Add("monster_three", monster_three);
        Args.Add("monster_four", monster_four);
        Args.Add("monster_five", monster_five);
        Args.Add("ally_formation", ally_formation);

        string method = "/ally_change";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// Sells one inventory entry with the given count. Weapons and armour are typed "Equip", and an
    /// item of none of the listed kinds gets no type field. The request is always sent and true
    /// returned, whatever the server answers.
    /// </summary>
    public bool REQ_UserSellOneItem(InvenItem item, int count, Action<int, JSONObject> On_SellResult = null)
    {
        JSONObject dataObj = new JSONObject();
        JSONObject DataJsonArr = new JSONObject(JSONObject.Type.ARRAY);

        Dictionary<string, JSONObject> uidMap = new Dictionary<string, JSONObject>();

        JSONObject anObj = null;

        anObj = new JSONObject(JSONObject.Type.OBJECT);

        if (item is WeaponItem || item is ArmorItem)
        {
            anObj.AddField("type", "Equip");
        }
        else if (item is AccessoryItem)
        {
            anObj.AddField("type", "Accessory");
        }
        else if (item is MaterialItem)
        {
            anObj.AddField("type", "Material");
        }

        anObj.AddField("item_id", item.UID);
        anObj.AddField("count", count);

        uidMap[item.UID] = anObj;

        foreach (var anItem in uidMap)
        {
            DataJsonArr.Add(anItem.Value);
        }

        dataObj.AddField("data", DataJsonArr);

        ClientNet.webServer.REQ_UserSell(dataObj.ToString(), true, false, On_SellResult);

        return true;
    }

    /// <summary>
    /// Sells items and monsters in one request. Items sharing a UID are merged into one entry, so
    /// UID "a" with counts 3 and 2 becomes one entry with count 5. Each monster is sent with count
    /// 1 and type "Monster", and a monster with the same UID as an item replaces that item's entry.
    /// Always returns true.
    /// </summary>
    public bool REQ_UserSellList(List<InvenItem> itemList, List<AllyMonster> monList = null, Action<int, JSONObject> On_SellResult = null)
    {
        JSONObject dataObj = new JSONObject();
        JSONObject DataJsonArr = new JSONObject(JSONObject.Type.ARRAY);

        int totalPrice = 0;

        Dictionary<string, JSONObject> uidMap = new Dictionary<string, JSONObject>();

        if (itemList != null)
        {
            for (int i = 0; i < itemList.Count; ++i)
            {
                InvenItem item = itemList[i];

                JSONObject anObj = null;

                if (uidMap.ContainsKey(item.UID))
                {
                    anObj = uidMap[item.UID];
                    // The merge adds this item's count to the count already stored for its UID.
                    anObj["count"].n = (int)anObj["count"].n + item.Count;
                }
                else
                {
                    anObj = new JSONObject(JSONObject.Type.OBJECT);

                    if (item is WeaponItem || item is ArmorItem)
                    {
                        anObj.AddField("type", "Equip");
                        anObj.AddField("item_id", item.UID);
                        anObj.AddField("count", item.Count);
                    }
                    else if (item is AccessoryItem)
                    {
                        anObj.AddField("type", "Accessory");
                        anObj.AddField("item_id", item.UID);
                        anObj.AddField("count", item.Count);
                    }
                    else if (item is MaterialItem)
                    {
                        anObj.AddField("type", "Material");
                        anObj.AddField("item_id", item.UID);
                        anObj.AddField("count", item.Count);
                    }

                    uidMap[item.UID] = anObj;
                }

                totalPrice += item.SellPrice;
            }
        }

        if (monList != null)
        {
            for (int i = 0; i < monList.Count;++i )
            {
                AllyMonster mon = monList[i];

                JSONObject anObj = null;

                anObj = new JSONObject(JSONObject.Type.OBJECT);

                anObj.AddField("type", "Monster");
                anObj.AddField("item_id", mon.UID);
                anObj.AddField("count", 1);

                uidMap[mon.UID] = anObj;

                totalPrice += 0;
            }
        }

        // The server receives the entries as one array under "data", in the order the dictionary
        // enumerates them.
        foreach (var anItem in uidMap)
        {
            DataJsonArr.Add(anItem.Value);
        }

        dataObj.AddField("data", DataJsonArr);

        // hasItem and hasMon follow whether each list is non-null, so an empty but non-null list
        // still triggers its quest event on success.
        ClientNet.webServer.REQ_UserSell(dataObj.ToString(), itemList != null, monList != null, On_SellResult);

        return true;
    }

	/// <summary>
	/// Posts prepared sell JSON. PublicReturnHandler runs first, so On_Recv sees the reply before
	/// the sell sound and the ItemSell and MonsterDisband quest events that follow on rcode 0.
	/// </summary>
	public void REQ_UserSell(string jsonStrItems, bool hasItem, bool hasMon, Action<int, JSONObject> On_Recv = null) 
	{
		TELSAVAN.Log("[REQ]_UserSell");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		Args.Add("sell_data", jsonStrItems);


		string method = "/user_sell";
		PostRqeust(method, Args, true, (string strJson) =>
		{
            int rcode = PublicReturnHandler(strJson, On_Recv);

            if (rcode == 0)
            {
                AudioLive.PlayClip("UI_Sell", true);

                if (hasItem)
                {
                    QuestManager.updateQuestEvent("ItemSell", 1, string.Empty, null);
                }

                if (hasMon)
                {
                    QuestManager.updateQuestEvent("MonsterDisband", 1, string.Empty, null);
                }
            }

		}, 3.0f);
	}

    /// <summary>
    /// Disbands items, each entry carrying type and item_id but no count. If the summed SellPrice
    /// is 0, as for an empty list, no request is sent and false is returned; otherwise true. The
    /// ItemDisband quest event fires for every reply, whatever its rcode, before On_Recv.
    /// </summary>
    public bool REQ_DisBandItemList(List<InvenItem> itemList, Action<int, JSONObject> On_Recv = null)
    {
        int totalPrice = 0;
        JSONObject dataObj = new JSONObject();
        JSONObject DataJsonArr = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < itemList.Count; ++i)
        {
            InvenItem item = itemList[i];
            JSONObject anObj = new JSONObject(JSONObject.Type.OBJECT);

            if (item is WeaponItem || item is ArmorItem)
            {
                anObj.AddField("type", "Equip");
            }
            else if (item is AccessoryItem)
            {
                anObj.AddField("type", "Accessory");
            }
            else if (item is MaterialItem)
            {
                anObj.AddField("type", "Material");
            }

            anObj.AddField("item_id", item.UID);

            DataJsonArr.Add(anObj);
            totalPrice += item.SellPrice;
        }

        if (totalPrice == 0)
        {
            return false;
        }

        dataObj.AddField("data", DataJsonArr);

        ClientNet.webServer.REQ_DisBand(dataObj.ToString(), (int rcode, JSONObject jsonObj) =>
        {
            QuestManager.updateQuestEvent("ItemDisband", 1, string.Empty, null);

            if (On_Recv != null)
            {
                On_Recv(rcode, jsonObj);
            }
        });

        return true;
    }

    /// <summary>
    /// The disassemble sound plays after PublicReturnHandler, and therefore after the caller's
    /// callback, and only for rcode 0.
    /// </summary>
    public void REQ_DisBand(string jsonStrItems, Action<int, JSONObject> On_Recv = null) 
    {
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("disband_data", jsonStrItems);

        string method = "/user_disband";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            int rcode = PublicReturnHandler(strJson, On_Recv);

            if (rcode == 0)
            {
                AudioLive.PlayClip("UI_Disassemble", true);
            }
        }, 3.0f);

    }
	
    /// <summary>
    /// Only crystal_id is placed in the arguments; usn and auth_token reach the server through
    /// PostRqeust from UserAccount.
    /// </summary>
    public void REQ_CrystalBuy(string auth, string usn, string crystal_id, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_CrystalBuy");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("crystal_id", crystal_id);

        string method = "/crystal_buy";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// Draws by product_id and sub_id. The result, including any failure popup, comes through
    /// PublicReturnHandler.
    /// </summary>
    public void REQ_GachaItem(string gacha_id, string sub_id, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_GachaItem");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("product_id", gacha_id);
        Args.Add("sub_id", sub_id);

        string method = "/gacha_item";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// Free-draw check sent without the progress indicator, with no extra arguments beyond those
    /// PostRqeust adds.
    /// </summary>
    public void REQ_GachaFreeCheck(Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_GachaFreeCheck");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/gacha_free_check";
        PostRqeust(method, Args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// Draws the product given as gacha_id from the aoa_gacha_item endpoint. A failure with a
    /// message shows a popup before On_Recv receives null data.
    /// </summary>
    public void REQ__AoaGachaItem(string gacha_id, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_AoaGachaItem");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("product_id", gacha_id);

        string method = "/aoa_gacha_item";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    /// <summary>
    /// Grows a monster using materials passed as a prepared string. On rcode 0, the MonsterGrow
    /// quest event fires before On_Recv.
    /// </summary>
    public void REQ_AllyGrow(string monster_id, string material_data, Action<int, JSONObject> On_Recv = null)
    {
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("monster_id", monster_id);
        Args.Add("material_data", material_data);
        TELSAVAN.Log("[REQ]_AllyGrow : ");

        string method = "/ally_grow";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson,
            (int rcode, JSONObject jsonObj) =>
            {
                if (rcode == 0)
                {
                    QuestManager.updateQuestEvent("MonsterGrow", 1, string.Empty, null);
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, jsonObj);
                }
            });
        }, 3.0f);
    }

    //type(선택한 몬스터 시스템값 ,Monster = 몬스터/MonItem = 몬스터 합성 아이템/ Item = 아이템)
    public void REQ_AllyEvolve(string monster_id,string type,int evol_type,Action<int, JSONObject> On_Recv = null)
    {
        // evol_type is an int and reaches the form through its ToString. On rcode 0, the
        // MonsterEvolve quest event fires before On_Recv.
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("monster_id", monster_id);
        Args.Add("type", type);
        Args.Add("evolve_type", evol_type);
        TELSAVAN.Log("[REQ]_AllyEvolve : ");

        string method = "/ally_evolve";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson,
            (int rcode, JSONObject jsonObj) =>
            {
                if (rcode == 0)
                {
                    QuestManager.updateQuestEvent("MonsterEvolve", 1, string.Empty, null);
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, jsonObj);
                }
            });
        }, 3.0f);
    }

    /// <summary>
    /// Upgrades an item. item_type is "Weapon", "Armor" or "Accessory" depending on the runtime
    /// type, and stays empty for any other kind. On rcode 0, the ItemUp quest event fires before
    /// On_Recv.
    /// </summary>
    public void REQ_UserItemUp(InvenItem itm, string type, int item_up_type, Action<int, JSONObject> On_Recv = null)
    {
        string item_id = itm.UID;
        string item_type = string.Empty;

        if (itm is WeaponItem)
        {
            item_type = "Weapon";
        }
        else if (itm is ArmorItem)
        {
            item_type = "Armor";
        }
        else if (itm is AccessoryItem)
        {
            item_type = "Accessory";
        }

        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("item_id", item_id);

        Args.Add("type", type);
        Args.Add("item_type", item_type);
        Args.Add("item_up_type", item_up_type);
        
        
        TELSAVAN.Log("[REQ]_UserItemUp : \n" + Args.ToString());

        string method = "/user_item_up";
        PostRqeust(method, Args, true, (string strJson) =>
            {
                PublicReturnHandler(strJson,
                (int rcode, JSONObject jsonObj) =>
                {
                    if (rcode == 0)
                    {
                        QuestManager.updateQuestEvent("ItemUp", 1, string.Empty, null);
                    }

                    if (On_Recv != null)
                    {
                        On_Recv(rcode, jsonObj);
                    }
                });
            }, 3.0f);
        
    }

    /// <summary>
    /// Asks the price for finishing an item action immediately, identified by item_id and type.
    /// </summary>
    public void REQ_ImmediatePrice(string item_id, string type, Action<int, JSONObject> On_Recv = null)
    {
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("item_id", item_id);
        Args.Add("type", type);
        TELSAVAN.Log("[REQ]_ImmediatePrice : \n" + Args.ToString());

        string method = "/immediate_price";

        PostRqeust(method, Args, true, (string strJson) =>
        {
        	PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }
    
    /// <summary>
    /// Buys the monster with the given id. The reply, including any failure popup, goes through
    /// PublicReturnHandler.
    /// </summary>
    public void REQ_AllyBuy(string monID, Action<int, JSONObject> On_Recv = null)
    {
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("monster_id", monID);
        TELSAVAN.Log("[REQ]_AllyBuy : \n" + Args.ToString());

        string method = "/ally_buy";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 크리스탈 조각 사용
    public void REQ_CrystalUse(string type, string target_id, Action<int, JSONObject> On_Recv = null, Action<int, string> On_Error = null)
    {
        // On_Error receives the rcode and message of any failure carrying a message, in place of
        // the popup. With On_Error null, the popup appears as usual.
        TELSAVAN.Log("[REQ]_CrystalUse");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("type", type);
        Args.Add("target_id", target_id);

        string method = "/crystal_use";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            var rcode = PublicReturnHandler(strJson, On_Recv, On_Error);
        }, 3.0f);
    }

    // 포션 사용
    public void REQ_PotionUse(Action<int, JSONObject> On_Recv = null)
    {
        // Sends no arguments of its own; the server identifies the player from the fields
        // PostRqeust adds.
        TELSAVAN.Log("[REQ]_PotionUse");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/potion_use";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 유료 포션 구매
    public void REQ_PotionBuy(Action<int, JSONObject> On_Recv = null)
    {
        // Buys a potion with no item arguments; any failure message pops up before On_Recv
        // receives the rcode.
        TELSAVAN.Log("[REQ]_PotionBuy");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/potion_buy";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 패시브 스킬 사용
    public void REQ_PassiveUse(string passive_id , Action<int, JSONObject> On_Recv = null)
    {
        // Uses the passive skill identified by passive_id. The reply passes through
        // PublicReturnHandler like the other wrappers.
        TELSAVAN.Log("[REQ]_PassiveUse");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("passive_id", passive_id);

        string method = "/passive_use";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 리더 스킬 사용
    public void REQ_LeaderSkill(string char_id, string leader_id, Action<int, JSONObject> On_Recv = null)
    {
        // Sends char_id explicitly along with leader_id, so the current player's id is not used
        // for this request.
        TELSAVAN.Log("[REQ]_LeaderSkill");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("char_id", char_id);
        Args.Add("leader_id", leader_id);

        string method = "/leader_skill";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 액티브 스킬 사용
    public void REQ_ActiveUse(string char_id, string weapon_id, string active_id, Action<int, JSONObject> On_Recv = null)
    {
        // Sends char_id, weapon_id and active_id; the explicit char_id overrides the one
        // PostRqeust would add.
        TELSAVAN.Log("[REQ]_ActiveUse");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("char_id", char_id);
        Args.Add("weapon_id", weapon_id);
        Args.Add("active_id", active_id);

        string method = "/active_use";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 완료하지 않은 퀘스트 리스트
    public void REQ_QuestList(Action<int, JSONObject> On_Recv = null)
    {
        // Fetches the quest list with the progress indicator shown during the wait.
        TELSAVAN.Log("[REQ]_QuestList");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/quest_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 퀘스트 시작
    public void REQ_QuestStart(string questID, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_QuestStart");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("quest_id", questID);

        string method = "/quest_start";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 퀘스트 진행 상환 업데이트
    public void REQ_QuestUpdate(string questData, Action<int, JSONObject> On_Recv = null)
    {
        // questData is already prepared text and is also written to the log before sending.
        TELSAVAN.Log("[REQ]_QuestUpdate : " + questData);
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("quest_data", questData);

        string method = "/quest_update";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 퀘스트 완료
    public void REQ_QuestEnd(string questID, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_QuestEnd");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("quest_id", questID);

        string method = "/quest_end";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 알림 리스트
    public void REQ_Notification(Action<int, JSONObject> On_Recv = null)
    {
		// Fetches notifications; a failure with a message pops up, and On_Recv still gets the
		// rcode.
		TELSAVAN.Log("[REQ]_Notification");
		Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/notification";

        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 게임 공지
    public void REQ_GmNotice(Action<int, JSONObject> On_Recv = null)
    {
        // Fetches the game notice list from /game_notice_list.
        TELSAVAN.Log("REQ_GmNotice");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/game_notice_list";

        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 알림 전달하기
    // FRIEND/
    public void REQ_NotificationWrite(string targetId, string msg, string type, Action<int, JSONObject> On_Recv = null)
    {
        // Sends a message of the given type to targetId; msg and type are passed unchanged as form
        // fields.
        TELSAVAN.Log("[REQ]_NotificationWrite ");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("target_id", targetId);
        Args.Add("msg", msg);
        Args.Add("type", type);

        string method = "/notification_write";

        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 알림 모두 지우기
    public void REQ_NotificationDelAll(Action<int, JSONObject> On_NotificationDel = null)
    {
        // Deletes every notification by sending the literal id "All" to the single-delete
        // endpoint.
        REQ_NotificationDel("All", On_NotificationDel);
    }

    // 알림 지우기
    public void REQ_NotificationDel(string notification_id, Action<int, JSONObject> On_Recv = null)
    {
        TELSAVAN.Log("[REQ]_NotificationDel");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("notification_id", notification_id);

        string method = "/notification_del";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);

        }, 3.0f);
    }

    // 알림 읽음 처리
    public void REQ_NotificationRead(string notification_id, Action<int, JSONObject> On_Recv = null)
    {
        // Marks a notification as read without showing the progress indicator.
        TELSAVAN.Log("[REQ]_NotificationRead");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("notification_id", notification_id);

        string method = "/notification_read";
        PostRqeust(method, Args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);

        }, 3.0f);
    }

    // 보상처리하기
    public void REQ_NotificationReward(string notification_id, Action<int, JSONObject> On_Recv = null)
    {
        // Claims the reward attached to one notification.
        TELSAVAN.Log("[REQ]_NotificationReward");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("notification_id", notification_id);

        string method = "/notification_reward";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);

        }, 3.0f);
    }

    // 친구 리스트 가져오기
    public void REQ_FriendList(Action<int, JSONObject> On_Recv = null)
    {
        // Fetches the friend list with the progress indicator on.
        TELSAVAN.Log("[REQ]_FriendList");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/friend_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 친구 요청하기
    public void REQ_FriendRequest(string target_id, Action<int, JSONObject> On_Recv = null)
    {
        // On rcode 0, the FriendRequest quest event fires before On_Recv.
        TELSAVAN.Log("[REQ]_FriendRequest");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("target_id", target_id);

        string method = "/friend_request";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject jsonObj) =>
            {
                if (rcode == 0)
                {
                    QuestManager.updateQuestEvent("FriendRequest", 1, string.Empty, null);
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, jsonObj);
                }
            });

        }, 3.0f);
    }

    // 친구 요청 수락
    public void REQ_FriendOK(string notification_id, Action<int, JSONObject> On_Recv = null)
    {
        // Accepts a friend request identified by the notification that carried it.
        TELSAVAN.Log("[REQ]_FriendOK");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("notification_id", notification_id);

        string method = "/friend_ok";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 친구 추천
    public void REQ_FriendRecommend(string type, Action<int, JSONObject> On_Recv = null)
    {
        // Asks for recommended friends of the given type.
        TELSAVAN.Log("[REQ]_FriendRecommend");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("type", type);

        string method = "/friend_recommend";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 친구 삭제
    public void REQ_FriendDel(string friend_id, Action<int, JSONObject> On_Recv = null)
    {
        // Removes the friend with the given id.
        TELSAVAN.Log("[REQ]_FriendDel");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("friend_id", friend_id);

        string method = "/friend_del";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 도감 리스트
    public void REQ_CollectList(Action<int, JSONObject> On_Recv = null) 
    {
        // Fetches the collection list without the progress indicator.
        TELSAVAN.Log("[REQ]_CollectList");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        
        string method = "/collect_list";
        PostRqeust(method, Args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
	}

	public void REQ_CollectNew(string jsonStrItems, Action<int, JSONObject> On_Recv = null)
	{
		// Posts newly collected entries, already encoded as text, without the progress indicator.
		TELSAVAN.Log("[REQ]_CollectNew");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		Args.Add("collect_data", jsonStrItems);
		string method = "/collect_new";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	// 도감 퀘스트
    public void REQ_CompleteCollectQuestList(Action<int, JSONObject> On_Recv = null) 
    {
        // Lists collection quests; the indicator is shown here, unlike the two collection calls
        // above.
        TELSAVAN.Log("[REQ]_CompleteCollectQuestList");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        
        string method = "/collect_quest_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }
    
    // 도감 완료
    public void REQ_CompleteCollectQuest(string qid, Action<int, JSONObject> On_Recv = null) 
    {
        // Completes the collection quest with the given id.
        TELSAVAN.Log("[REQ]_CompleteCollect");
        Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("collect_quest_id", qid);

        string method = "/collect_quest_end";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 코스튬 리스트
    public void REQ_CostumeList(Action<int, JSONObject> On_Recv = null)
    {
        // On rcode 0, the CharEquip quest event fires; then, when the reply has costume_list, the
        // local costume inventory is updated from it and the costume timer is created. On_Recv
        // runs last.
        TELSAVAN.Log("[REQ]_CostumeList");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/user_char_costume_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject jsonObj) =>
            {
                if (rcode == 0)
                {
                    QuestManager.updateQuestEvent("CharEquip", 1, string.Empty, null);

                    if (jsonObj.HasField("costume_list"))
                    {
                        PlayerInventory.UpdateCostumeItems(jsonObj);
                        CostumeTimer.Create();
                    }
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, jsonObj);
                }
            });
        }, 3.0f);
    }

    // 코스튬 구매
    public void REQ_CostumeBuy(string productID, string subID, Action<int, JSONObject> On_Recv = null)
    {
        // On rcode 0, the local crystal and gold values are overwritten with the totals in the
        // reply, each only when present, before On_Recv.
        TELSAVAN.Log("[REQ]_CostumeBuy");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("product_id", productID);
        Args.Add("sub_id", subID);

        string method = "/costume_buy";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject data) =>
            {
                if (rcode == 0)
                {
                    // 크리스탈 수정
                    if (data.HasField("crystal"))
                    {
                        // The reply's value is the new total, not a difference; for example, a
                        // stored 500 and a reply of 450 leave Crystal at 450.
                        int afterVal = (int)(data["crystal"].n);
                        int stat = afterVal - PlayerHeros.Crystal;
                        PlayerHeros.Crystal = afterVal;
                    }

                    // 골드 수정
                    if (data.HasField("gold"))
                    {
                        PlayerHeros.Gold = (int)data["gold"].n;
                    }
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, data);
                }
            });
        }, 3.0f);
    }

    // 코스튬 장착
    public void REQ_CostumeEquip(string costumeID, string costumeSlot, Action<int, JSONObject> On_Recv = null, bool isShowWaitAni = true)
    {
        // isShowWaitAni lets callers hide the indicator. On rcode 0, the costume sound plays and
        // the change is announced over the web socket before On_Recv.
        TELSAVAN.Log("[REQ]_CostumeEquip");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("costume_id", costumeID);
        Args.Add("type", costumeSlot);

        string method = "/user_char_costume";
        PostRqeust(method, Args, isShowWaitAni, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject data) =>
            {
                if (rcode == 0)
                {
                    AudioLive.PlayClip("UI_Costume", true);
                    ClientNet.webSocket.REQ_CharEquip();
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, data);
                }
            });
        }, 3.0f);
    }
    #region Guild

    // 길드 생성
    public void REQ_GuildCreate(string guild_name, Action<int, JSONObject> On_Recv = null)
    {
        // Here On_Recv runs before the Guild quest event, the reverse of the order used by most
        // wrappers with quest events.
        TELSAVAN.Log("[REQ]_GuildCreate");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("guild_name", guild_name);

        string method = "/guild_created";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject data) =>
            {
                if (On_Recv != null)
                {
                    On_Recv(rcode, data);
                }

                if(rcode == 0)
                {
                    QuestManager.updateQuestEvent("Guild", 1, string.Empty, null);
                }
                
            });
        }, 3.0f);
    }

    // 길드 공지사항
    public void REQ_GuildNotification(string notification, Action<int, JSONObject> On_Recv = null)
    {
        // Sets the guild notice text.
        TELSAVAN.Log("[REQ]_GuildNotification");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("notification", notification);

        string method = "/guild_notification";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 레벨업
    public void REQ_GuildLevelUp(Action<int, JSONObject> On_Recv = null)
    {
        // Levels up the guild; no arguments beyond the identity fields.
        TELSAVAN.Log("[REQ]_GuildLevelUp");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/guild_level";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 투자하기
    public void REQ_GuildBuff(string buff_id, string type, Action<int, JSONObject> On_Recv = null)
    {
        // Invests in a guild buff identified by buff_id and type.
        TELSAVAN.Log("[REQ]_GuildBuff");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("buff_id", buff_id);
        Args.Add("type", type);

        string method = "/guild_buff";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 가입요청
    public void REQ_GuildRequest(string guild_id, Action<int, JSONObject> On_Recv = null)
    {
        // As in REQ_GuildCreate, On_Recv runs before the Guild quest event fires on rcode 0.
        TELSAVAN.Log("[REQ]_GuildRequest");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("guild_id", guild_id);

        string method = "/guild_request";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject data) =>
            {
                if (null != On_Recv)
                {
                    On_Recv(rcode, data);
                }

                if (rcode == 0)
                {
                    QuestManager.updateQuestEvent("Guild", 1, string.Empty, null);
                }
            });
        }, 3.0f);
    }
    
    // 길드 가입요청 목록
    public void REQ_GuildRequestList(Action<int, JSONObject> On_Recv = null)
    {
        // Lists pending join requests for the guild.
        TELSAVAN.Log("[REQ]_GuildRequestList");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/guild_request_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 가입요청 수락
    public void REQ_GuildRequestOK(string request_id, string type, Action<int, JSONObject> On_Recv = null)
    {
        // Answers a join request; type is passed through unchanged.
        TELSAVAN.Log("[REQ]_GuildRequestOK");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("request_id", request_id);
        Args.Add("type", type);


        string method = "/guild_request_ok";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드원 목록보기
    public void REQ_GuildMemberList(Action<int, JSONObject> On_Recv = null)
    {
        // Lists guild members from /guild_people_list.
        TELSAVAN.Log("[REQ]_GuildMemberList");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/guild_people_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 떠나기
    public void REQ_GuildExit(Action<int, JSONObject> On_Recv = null)
    {
        // Leaves the current guild.
        TELSAVAN.Log("[REQ]_GuildExit");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/guild_exit";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드원 강제 탈퇴
    public void REQ_GuildForceExit(string target_id, Action<int, JSONObject> On_Recv = null)
    {
        // Removes the member given by target_id from the guild.
        TELSAVAN.Log("[REQ]_GuildForceExit");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("target_id", target_id);


        string method = "/guild_force_exit";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 소속 해제
    public void REQ_GuildGone(Action<int, JSONObject> On_Recv = null)
    {
        // Sends the guild_gone request with no arguments of its own.
        TELSAVAN.Log("[REQ]_GuildGone");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/guild_gone";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 리스트 검색
    public void REQ_GuildList(int start, int end, Action<int, JSONObject> On_Recv)
    {
        // The rank bounds are sent as strings, so 1 and 20 become "1" and "20".
        TELSAVAN.Log("[REQ]_GuildList");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("rank_min", start.ToString());
        Args.Add("rank_max", end.ToString());

        string method = "/guild_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 길드 검색
    public void REQ_GuildSearch(int page, string strJson, Action<int, JSONObject> On_Recv)
    {
        // conditions is a prepared JSON string passed through unchanged; the reply parameter is
        // named strJsonArg so it does not clash with that argument.
        TELSAVAN.Log("[REQ]_GuildSearch");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("conditions", strJson);
        Args.Add("page", page.ToString());

        string method = "/guild_search";
        PostRqeust(method, Args, true, (string strJsonArg) =>
        {
            PublicReturnHandler(strJsonArg, On_Recv);
        }, 3.0f);
    }

    public void REQ_GuildInfo(Action<int, JSONObject> On_Recv)
    {
        // Fetches the player's guild information.
        TELSAVAN.Log("[REQ]_GuildInfo");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/guild_info";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);

    }

    public void REQ_GuildMaster(string target_id, Action<int, JSONObject> On_Recv)
    {
        // Hands the master role to target_id.
        TELSAVAN.Log("REQ_GuildMaster");
        Dictionary<string, object> args = new Dictionary<string, object>();
        
        args.Add("target_id", target_id);

        string method = "/guild_master";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);

    }

    public void REQ_GuildViceMaster(string target_id, Action<int, JSONObject> On_Recv)
    {
        // Makes target_id a vice master.
        TELSAVAN.Log("REQ_GuildViceMaster");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("target_id", target_id);

        string method = "/guild_vice_master";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);

    }

    public void REQ_GuildViceMasterRemove(string target_id, Action<int, JSONObject> On_Recv)
    {
        // Takes the vice master role away from target_id.
        TELSAVAN.Log("REQ_GuildViceMasterRemove");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("target_id", target_id);

        string method = "/guild_vice_master_remove";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);

    }

    public void REQ_GuildRaidOpen(string raid_id, string type, Action<int, JSONObject> On_Recv)
    {
        // Opens the raid given by raid_id with the given type.
        TELSAVAN.Log("REQ_GuildRaidOpen");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("raid_id", raid_id);
        args.Add("type", type);

        string method = "/guild_raid_open";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);

    }

    public void REQ_GuildRaidList(Action<int, JSONObject> On_Recv)
    {
        // Lists guild raids.
        TELSAVAN.Log("REQ_GuildRaidList");
        Dictionary<string, object> args = new Dictionary<string, object>();

        string method = "/guild_raid_list";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_GuildRaidInfo(string raid_id, Action<int, JSONObject> On_Recv)
    {
        // Fetches one raid's details.
        TELSAVAN.Log("REQ_GuildRaidInfo");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("raid_id", raid_id);
        string method = "/guild_raid_info";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_GuildRaidStart(string raid_id, Action<int, JSONObject> On_Recv)
    {
        // Starts the raid given by raid_id.
        TELSAVAN.Log("REQ_GuildRaidStart");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("raid_id", raid_id);

        string method = "/guild_raid_start";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_GuildRaidEnd(string raid_id, string damage, string random_str, Action<int, JSONObject> On_Recv)
    {
        // damage and random_str are strings supplied by the caller and sent unchanged.
        TELSAVAN.Log("REQ_GuildRaidEnd");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("raid_id", raid_id);
        args.Add("damage", damage);
        args.Add("random_str", random_str);

        string method = "/guild_raid_end";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_GuildRaidReward(Action<int, JSONObject> On_Recv)
    {
        // Claims the raid reward without the progress indicator.
        TELSAVAN.Log("REQ_GuildRaidReward");
        Dictionary<string, object> args = new Dictionary<string, object>();
        
        string method = "/guild_raid_reward";
        PostRqeust(method, args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // target_id: 응원 줄 유저의 아이디
    // type = "Guild"
    public void REQ_GuildCheer(string target_id, string type, Action<int, JSONObject> On_Recv)
    {
        // Sends a cheer to target_id without the progress indicator.
        TELSAVAN.Log("REQ_GuildCheer");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("target_id", target_id);
        args.Add("type", type);

        string method = "/guild_cheer";
        PostRqeust(method, args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // 응원 보상
    public void REQ_GuildCheerReward(Action<int, JSONObject> On_Recv)
    { 
        // Claims the cheer reward without the progress indicator.
        TELSAVAN.Log("REQ_GuildCheerReward");
        Dictionary<string, object> args = new Dictionary<string, object>();

        string method = "/guild_cheer_reward";
        PostRqeust(method, args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    #endregion

    #region Labyrinth

    public void REQ_LabyrinthStart(int labyrinth_id, int group_num, Action<int, JSONObject> On_Recv)
    {
        // Both ids are ints and reach the form through ToString.
        TELSAVAN.Log("[REQ]_LabyrinthStart");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("labyrinth_id", labyrinth_id);
        args.Add("group_num", group_num);

        string method = "/labyrinth_start";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_LabyrinthEnd(int total_turn_num, string random_str, Action<int, JSONObject> On_Recv)
    {
        // total_turn_num is sent under the key turn_num.
        TELSAVAN.Log("[REQ]_LabyrinthEnd");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("turn_num", total_turn_num);
        args.Add("random_str", random_str);

        string method = "/labyrinth_end";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    //현재 미로 상태확인
    public void REQ_LabyrinthSelect(int labyrinth_id, Action<int, JSONObject> On_Recv)
    {
        // Asks for the current state of the given labyrinth.
        TELSAVAN.Log("[REQ]_LabyrinthSelect");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("labyrinth_id", labyrinth_id);

        string method = "/labyrinth_select";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_LabyrinthReward(int labyrinth_id, Action<int, JSONObject> On_Recv)
    {
        // Claims the labyrinth reward.
        TELSAVAN.Log("[REQ]_LabyrinthReward");
        Dictionary<string, object> args = new Dictionary<string, object>();

        args.Add("labyrinth_id", labyrinth_id);

        string method = "/labyrinth_reward";
        PostRqeust(method, args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }
    #endregion

    public void REQ_ProductBuy(string product_id, string sub_id, string param, Action<int, JSONObject> On_Recv = null)
    {
        // param is passed through unchanged with the product and sub ids.
        TELSAVAN.Log("[REQ]_ProductBuy");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("product_id", product_id);
        Args.Add("sub_id", sub_id);
        Args.Add("param", param);

        string method = "/product_buy";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_CouponUse(string coupon_id, Action<int, JSONObject> On_Recv = null)
    {
        // Redeems the coupon with the given id.
        TELSAVAN.Log("[REQ]_CouponUse");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("coupon_id", coupon_id);

        string method = "/coupon_use";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

	/// <summary>
	/// 이번달; 매월 마지막 체크시간 포함해서 이후의 출석 정보를 제공한다
	/// </summary>
	public void REQ_DailyRewardCheck( Action<int, JSONObject> On_Recv = null, bool showProgrs= true  ) {
		// On_DailyRewardCheck keeps the first non-null handler passed here, while the reply itself
		// always goes to this call's On_Recv.
		Debug.Log("[REQ]_DailyRewardCheck");
		
		if(On_DailyRewardCheck == null)
		{
			On_DailyRewardCheck = On_Recv;
		}
		
		var Args = new Dictionary<string, object>();

		string method = "/daily_reward_check";
		PostRqeust(method, Args, showProgrs, (string strJson) =>
		{
            PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}	
	
	/// <summary>
	/// 레벨 업
	/// </summary>
	public void REQ_CharLvUp(Action<int, JSONObject> On_Recv = null) {
		// On rcode 0, LevelUP applies the new character values before On_Recv runs.
		var Args = new Dictionary<string, object>();
		string method = "/char_lv_up";
		PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, (int rcode, JSONObject data) =>
            {
                if (rcode == 0)
                {
                    LevelUP(data);
                }

                if (On_Recv != null)
                {
                    On_Recv(rcode, data);
                }
            });
		}, 3.0f);
    }
    /// <summary>
    /// Applies char_info from a level-up reply. Every field starts at -1 and is overwritten only
    /// when present. Nothing but exp changes unless level is present. Stats are written only when 0
    /// or more. Current stamina is always shown and written, while max friend and max stamina are
    /// shown and written whenever they differ from the stored value. CalcEquipedStat runs last so
    /// equipment bonuses are rebuilt on top of the new base stats.
    /// </summary>
    void LevelUP(JSONObject data)
    {
        JSONObject charInfoJson = data["char_info"];
        int iExp = -1;

        int iLevel = -1;
        int iMaxCost = -1;
        int iMaxFriend = -1;
        int iCurStamina = -1;
        int iMaxStamina = -1;

        int iAttack = -1;
        int iDefence = -1;
        int iHp = -1;

        int iEvade = -1;
        int iCri = -1;
        int iCriDmg = -1;
        int iBattlePoint = -1;

        if (charInfoJson.HasField("exp"))
        {
            iExp = (int)charInfoJson["exp"].n;
        }

        if (charInfoJson.HasField("max_stamina"))
        {
            iMaxStamina = (int)charInfoJson["max_stamina"].n;
        }

        if (charInfoJson.HasField("stamina"))
        {
            iCurStamina = (int)charInfoJson["stamina"].n;
        }

        if (charInfoJson.HasField("level"))
        {
            iLevel = (int)charInfoJson["level"].n;
        }

        if (charInfoJson.HasField("max_cost"))
        {
            iMaxCost = (int)charInfoJson["max_cost"].n;
        }

        if (charInfoJson.HasField("max_friend"))
        {
            iMaxFriend = (int)charInfoJson["max_friend"].n;
        }

        if (charInfoJson.HasField("attack"))
        {
            iAttack = (int)charInfoJson["attack"].n;
        }

        if (charInfoJson.HasField("defence"))
        {
            iDefence = (int)charInfoJson["defence"].n;
        }

        if (charInfoJson.HasField("hp"))
        {
            iHp = (int)charInfoJson["hp"].n;
        }

        if (charInfoJson.HasField("evade"))
        {
            iEvade = (int)charInfoJson["evade"].n;
        }

        if (charInfoJson.HasField("cri"))
        {
            iCri = (int)charInfoJson["cri"].n;
        }

        if (charInfoJson.HasField("cri_dmg"))
        {
            iCriDmg = (int)charInfoJson["cri_dmg"].n;
        }

        if (charInfoJson.HasField("battle_point"))
        {
            iBattlePoint = (int)charInfoJson["battle_point"].n;
        }

        
        
        if (iLevel >= 0)
        {
            PlayerHeros.Player.Status.LV = iLevel;
            var userProperty = UI_Utill.GetComponentFromRoot<UserProperty>(false);
            if(userProperty != null)
            {
                userProperty.SetLevel(iLevel);
            }

            // One level-up popup is created per reply; each benefit found below is added to it
            // with its old and new values.
            var popLevelUp = PopLevelUp.Create();
            popLevelUp.SetLevel(iLevel);

            PlayerHeros.Player.Status.LV = iLevel;
            PopLevelUp.LevelupBenefit benfitType = PopLevelUp.LevelupBenefit.NONE;

            // 최대 친구 
            if (PlayerHeros.MaxFriend != iMaxFriend)
            {
                benfitType = PopLevelUp.LevelupBenefit.FRIEND;
                popLevelUp.SetBenfit(benfitType, PlayerHeros.MaxFriend, iMaxFriend);
                PlayerHeros.MaxFriend = iMaxFriend;
            }

            // 현재 스태미너
            {
                // Current stamina is always passed to the popup, even when it did not change.
                benfitType = PopLevelUp.LevelupBenefit.CUR_STAMINA;
                popLevelUp.SetBenfit(benfitType, PlayerHeros.CurStamina, iCurStamina);
                PlayerHeros.CurStamina = iCurStamina;
            }

            // 최대 스태미너        
            if (PlayerHeros.MaxStamina != iMaxStamina)
            {
                benfitType = PopLevelUp.LevelupBenefit.MAX_STAMINA;
                popLevelUp.SetBenfit(benfitType, PlayerHeros.MaxStamina, iMaxStamina);
                PlayerHeros.MaxStamina = iMaxStamina;
            }
            
            // 공격력
            if (iAttack >= 0)
            {
                PlayerHeros.Player.Stat.ATK = iAttack;
           }
            

            // 방어력
            if (iDefence >= 0)
            {
                PlayerHeros.Player.Stat.DEF = iDefence;
            }

            // 체력
            if (iHp >= 0)
            {
                PlayerHeros.Player.Stat.HP = iHp;
            }

            // 회피
            if (iEvade >= 0)
            {
                PlayerHeros.Player.Stat.EVADE = iEvade;
            }

            // 치명타
            if (iCri >= 0)
            {
                PlayerHeros.Player.Stat.CRI = iCri;
            }

            // 치명피해
            if (iCriDmg >= 0)
            {
                PlayerHeros.Player.Stat.CRIDG = iCriDmg;
            }
            if (iBattlePoint >= 0)
            {
                PlayerHeros.Player.Status.BattlePoint = iBattlePoint;
            }
            // Recomputes the equipped totals after the base stats above have been replaced.
            PlayerHeros.Player.CalcEquipedStat();
        }

        // 경험치
        if (iExp >= 0)
        {
            PlayerHeros.EXP = iExp;
        }
    }


	/// <summary>
	/// 이번달; 매월 마지막 체크시간 포함해서 이후의 출석 정보를 제공한다
	/// </summary>
	public void REQ_MonthData( Action<int, JSONObject> On_Recv = null , bool showProgrs = true) {
		// Fetches this month's attendance data; showProgrs controls the wait indicator.
		UnityEngine.Debug.Log("[REQ]_MonthData");
		
		var Args = new Dictionary<string, object>();

		string method = "/month_data";
		PostRqeust(method, Args, showProgrs, (string strJson) =>
		{
            PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 전달하였는지 확인하는 조건
	/// </summary>
	public void REQ_MonthReward( Action<int, JSONObject> On_Recv = null, bool showProgrs= true  ) {
		// Claims the monthly reward; showProgrs controls the wait indicator.
		UnityEngine.Debug.Log("[REQ]_MonthReward");
		
		var Args = new Dictionary<string, object>();

		string method = "/month_reward";
		PostRqeust(method, Args, showProgrs, (string strJson) =>
		{
            PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 추가적으로 입수되는 것이 있는지 확인할 수 있음
	/// </summary>
	public void REQ_MonthRewardMore( Action<int, JSONObject> On_Recv = null, bool showProgrs= true  ) {
		// Calls /month_reward_sub with no arguments of its own.
		UnityEngine.Debug.Log("[REQ]_MonthRewardMore");
		
		var Args = new Dictionary<string, object>();

		string method = "/month_reward_sub";
		PostRqeust(method, Args, showProgrs, (string strJson) =>
		{
            PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 크리스탈 구매 목록을 불러들인다
	/// </summary>
	public void REQ_CrystalDataLoad( Action<int, JSONObject> On_Recv = null ) {
		// Loads the crystal product list.
		TELSAVAN.Log("[REQ]_CrystalDataLoad");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		string method = "/crystal_data_load";
		PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);		
	}



  // =================================================================================

    // 전체 보상 받기 
    public void REQ_NotificationRewardAll(Action<int, JSONObject> On_Recv = null)
    {
        // Claims every pending notification reward at once.
        TELSAVAN.Log("[REQ]REQ_NotificationRewardAll");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/notification_reward_all";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);

        }, 3.0f);
    }


    public void REQ_AllyCompose( string type, string fmon_id, string smon_id, Action<int, JSONObject> On_Recv = null)
    {
        // Both monster ids are wrapped as {"data":[first,second]} and sent as a single string
        // under monster_id.
        TELSAVAN.Log("[REQ]_AllyCompose");

         JSONObject DataJson = new JSONObject(JSONObject.Type.ARRAY);

        DataJson.Add( fmon_id );
        DataJson.Add( smon_id );

        JSONObject objA = new JSONObject();
        objA.AddField("data", DataJson);

        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("monster_id", objA.ToString() );

        Args.Add("type", type);

        string method = "/ally_compose";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_AllyRecompose( Action<int, JSONObject> On_Recv = null)
    {
        // Sends the recompose request with no arguments of its own.
        TELSAVAN.Log("[REQ]_AllyRecompose");
        
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/ally_recompose";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_OneDayProductList(Action<int, JSONObject> On_Recv = null)
    {
        // Fetches the list of one-day products.
        TELSAVAN.Log("[REQ]_OneDayProductList");
        
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/one_day_product_list";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

	public void REQ_AllyFormation(string formation, Action<int, JSONObject> On_Recv = null)
    {
        // Sends the formation name unchanged.
        TELSAVAN.Log("[REQ]_AllyFormation");

        Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("formation", formation);

		string method = "/ally_formation";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

	public void REQ_TomorrowRewardCheck(Action<int, JSONObject> On_Recv = null)
	{
		// Calls /today_reward_check with no arguments of its own.
		TELSAVAN.Log("[REQ]_TomorrowRewardCheck");

		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/today_reward_check";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_TomorrowReward(Action<int, JSONObject> On_Recv = null)
	{
		// Calls /today_reward and logs under the same label as the check above.
		TELSAVAN.Log("[REQ]_TomorrowRewardCheck");
		
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/today_reward";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}




    public void REQ_AllyCreated( string monID, Action<int, JSONObject> On_Recv = null)
    {
        // Sends the given monster id to /ally_created.
        TELSAVAN.Log("[REQ]_AllyCreated");

        Dictionary<string, object> Args = new Dictionary<string, object>();
        
        Args.Add("monster_id", monID );

        string method = "/ally_created";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    #region 장비 조합
    public void REQ_ItemCreated(ComposeItemInfo composeItemInfo, Action<int, JSONObject> On_Recv = null)
    {
        // Looks each material's static id up in the inventory. If any is missing, it logs and
        // sends nothing, so On_Recv is not called. Each entry carries the found item's UID, the
        // required count and its type string. material_data is a JSONObject that becomes text
        // through ToString when the form is built.
        TELSAVAN.Log("REQ_ItemCreated");

        Dictionary<string, object> Args = new Dictionary<string, object>();

        JSONObject dataJsonArr = new JSONObject(JSONObject.Type.ARRAY);

        for (int i = 0; i < composeItemInfo.MaterialList.Count; ++i)
        {
            string staticItemID = composeItemInfo.MaterialList[i].Id;
            int iCnt = composeItemInfo.MaterialList[i].Count;

            InvenItem item = PlayerInventory.GetItemByID(staticItemID, true);

            if (item == null)
            {
                TELSAVAN.LogError("REQ_ItemCreated PlayerInventory.GetItemByID(id) = null " + staticItemID);
                return;
            }

            JSONObject jsonObj = new JSONObject();

            jsonObj.AddField("item_id", item.UID);
            jsonObj.AddField("count", iCnt);
            jsonObj.AddField("type", ItemBase.GetType(item.GetStaticInfo(), false));

            dataJsonArr.Add(jsonObj);
        }

        JSONObject obj = new JSONObject();

        obj.AddField("data", dataJsonArr);

        Args.Add("compose_id", composeItemInfo.Id);
        Args.Add("material_data", obj);

        string method = "/item_created";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            // The materials are taken out of the local inventory when a reply with rcode 0
            // arrives, before On_Recv is called. They are matched by UID with the counts recorded
            // when the request was built.
            JSONObject replyJson = new JSONObject(strJson);
            if ((int)replyJson["rcode"].n == 0)
            for (int i = 0; i < dataJsonArr.Count; ++i)
            {
                string uid = dataJsonArr[i]["item_id"].str;
                int iCnt = (int)dataJsonArr[i]["count"].n;
                InvenItem item = PlayerInventory.GetItemByUID(uid);

                if (item != null)
                {
                    PlayerInventory.RemoveItem(item, iCnt);
                }
            }

            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    #endregion

    public void REQ_StageTicket(int map_group, int map_sub, int grade_num, int count,  bool isCrystal, Action<int, JSONObject> On_Recv = null)
    {
        // isCrystal selects type "Crystal" or "Material"; the map, grade and count values are
        // ints.
        TELSAVAN.Log("[REQ]_StageTicke");

        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("map_group", map_group);
        Args.Add("map_sub", map_sub);
        Args.Add("grade_num", grade_num);
        Args.Add("count", count);

        if (isCrystal)
        {
            Args.Add("type", "Crystal");
        }
        else
        {
            Args.Add("type", "Material");
        }

        string method = "/stage_ticket";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }


    public void REQ_AllyEvolveCheck(string monster_id, Action<int, JSONObject> On_Recv = null)
    {
        // Checks whether the given monster can evolve.
        TELSAVAN.Log("REQ_AllyEvolveCheck");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("monster_id", monster_id);


        string method = "/ally_evolve_check";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }


    public void REQ_UserItemUpCheck(string item_id, string item_type, Action<int, JSONObject> On_Recv = null)
    {
        // Checks whether the given item can be upgraded; item_type is passed through as text.
        TELSAVAN.Log("REQ_UserItemUpCheck");

        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("item_id", item_id);
        Args.Add("item_type", item_type);

        string method = "/user_item_up_check";
        PostRqeust(method, Args, true, (string strJson) =>
        {
        	PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }
    
    public void REQ_SpecialStage(string type, Action<int, JSONObject> On_Recv = null)
    {
        // Requests the special stage of the given type.
        TELSAVAN.Log("REQ_SpecialStage");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("type", type);
        

        string method = "/special_stage";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_StageCheck(int map_group, int map_sub, int grade_num, Action<int, JSONObject> On_Recv = null)
    {
        // All three stage values are ints sent through ToString.
        TELSAVAN.Log("REQ_StageCheck");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("map_group", map_group);
        Args.Add("map_sub", map_sub);
        Args.Add("grade_num", grade_num);


        string method = "/stage_check";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    // =======================================================================================================

    public void REQ_StageStart(string type, string friendID, string map_group, string map_sub, string patch_num, string grade_num, Action<int, JSONObject> On_Recv = null)
    {
        // target_id is always present and is empty without a friend. Type "Daily" sends only
        // map_group and map_sub, while every other type also sends patch_num and grade_num.
        TELSAVAN.Log("REQ_StageStart");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        if (!string.IsNullOrEmpty(friendID))
            Args.Add("target_id", friendID);
        else
            Args.Add("target_id", string.Empty);
        Args.Add("type", type);

        if (type == "Daily")
        {
            Args.Add("map_group", map_group);
            Args.Add("map_sub", map_sub);
        }
        else
        {
            Args.Add("map_group", map_group);
            Args.Add("patch_num", patch_num);
            Args.Add("map_sub", map_sub);
            Args.Add("grade_num", grade_num);
        }

        string method = "/stage_start";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_StageEnd(string friendID, string drop_data, string random_str, int score, Action<int, JSONObject> On_Recv = null)
    {
        // Sent without the progress indicator; score is an int, while drop_data and random_str are
        // prepared strings.
        TELSAVAN.Log("REQ_StageEnd");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("target_id", friendID);
        Args.Add("drop_data", drop_data);
        Args.Add("random_str", random_str);
        Args.Add("score", score);

        string method = "/stage_end";
        PostRqeust(method, Args, false, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);

        }, 3.0f);
    }

    // =======================================================================================================
    //Hero Skill

    public void REQ_SkillOpen(CActor actor, string skill_id, Action<int, JSONObject> On_Recv = null)
    {
        // The hero is sent with an empty monster_id and any other actor with its CHARID.
        TELSAVAN.Log("REQ_SkillOpen");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        if (actor is CHero)
        {
            Args.Add("monster_id", string.Empty);
        }
        else
        {
            Args.Add("monster_id", actor.Status.CHARID);
        }
        Args.Add("skill_id", skill_id);

        string method = "/skill_open";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_SkillUp(CActor actor, string skill_id, Action<int, JSONObject> On_Recv = null)
    {
        // Same actor rule as REQ_SkillOpen: empty monster_id for the hero, CHARID otherwise.
        TELSAVAN.Log("REQ_SkillUp");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        if (actor is CHero)
        {
            Args.Add("monster_id", string.Empty);
        }
        else
        {
            Args.Add("monster_id", actor.Status.CHARID);
        }
        Args.Add("skill_id", skill_id);

        string method = "/skill_up";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson,On_Recv);
        }, 3.0f);
    }

    public void REQ_LeaderSkillOpen(string skill_id, string material_id, Action<int, JSONObject> On_Recv = null)
    {
        // Unlocks a leader skill using the given material.
        TELSAVAN.Log("REQ_LeaderSkillOpen");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("material_id", material_id);
        Args.Add("skill_id", skill_id);

        string method = "/leader_skill_open";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }

    public void REQ_LeaderSkillUp(string leader_id, string material_id, Action<int, JSONObject> On_Recv = null)
    {
        // Sends leader_id and material_id to /leader_skill_up.
        TELSAVAN.Log("REQ_SkillOpen");
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("material_id", material_id);
        Args.Add("leader_id", leader_id);

        string method = "/leader_skill_up";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }




	#region 아레나

	/// <summary>
	/// 아레나에서 랭크 검색
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaInfo(Action<int, JSONObject> On_Recv = null)
	{
		// Fetches arena information with the progress indicator shown.
		TELSAVAN.Log("REQ_ArenaInfo");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/arena_info";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 검색한 유저의 정보 확인
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaSearch(Action<int, JSONObject> On_Recv = null)
	{
		// Searches for arena opponents; no arguments beyond the identity fields.
		TELSAVAN.Log("REQ_ArenaSearch");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/arena_search";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	public void REQ_ArenaGroup(string partyinfo, Action<int, JSONObject> On_Recv = null)
	{
		// partyinfo must be JSON whose "data" object holds type, ally_formation and the five
		// monster fields as strings; each is copied into its own argument.
		TELSAVAN.Log("REQ_ArenaGroup");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		JSONObject DataJson = new JSONObject(partyinfo);
		JSONObject info = DataJson["data"];
		Args.Add("type", info["type"].str);
		Args.Add("ally_formation", info["ally_formation"].str);

		Args.Add("monster_one", info["monster_one"].str);
		Args.Add("monster_two", info["monster_two"].str);
		Args.Add("monster_three", info["monster_three"].str);
		Args.Add("monster_four", info["monster_four"].str);
		Args.Add("monster_five", info["monster_five"].str);

		string method = "/arena_group";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// target_id : 대상유저
	///  random_str : arena_search 에서 받은 데이터
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaStart(string target_id, string random_str, Action<int, JSONObject> On_Recv = null)
	{
		// Sent without the progress indicator; random_str is passed through unchanged.
		TELSAVAN.Log("REQ_ArenaStart");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		Args.Add("target_id", target_id);
		Args.Add("random_str", random_str);

		string method = "/arena_start";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	///  target_id : 대상 유저 id
	///  random_str : arena_start 서 받은 데이터
	///  history_str : 우리측 데이터
	///  battle_result : true/false
	/// </summary>
	public void REQ_ArenaEnd(bool result, Action<int, JSONObject> On_Recv = null)
	{
		// The target and random_str come from the rival at ArenaManager's SelectIndex, and the
		// history comes from ArenaManager. result is a bool, so the form carries "True" or
		// "False".
		TELSAVAN.Log("REQ_ArenaEnd");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		int selectIndex = MonoSingleton<ArenaManager>.instance.SelectIndex;

		string target_id =  MonoSingleton<ArenaManager>.instance.RivalTeamInfos[selectIndex].targetInfo.CharId;
		string random_str = MonoSingleton<ArenaManager>.instance.RivalTeamInfos[selectIndex].random_str;
		string history_str = MonoSingleton<ArenaManager>.instance.HistoryString;
        Args.Add("target_id", target_id);
		Args.Add("random_str", random_str);
		Args.Add("history_str", history_str);
		Args.Add("battle_result", result);

		string method = "/arena_end";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 아레나에서 랭크 검색
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaRank(Action<int, JSONObject> On_Recv = null)
	{
		// Fetches arena ranks without the progress indicator.
		TELSAVAN.Log("REQ_ArenaRank");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/arena_rank";
		PostRqeust(method, Args, false, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 아레나 전투 기록 검색
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaHistory(Action<int, JSONObject> On_Recv = null)
	{
		// Fetches the arena battle history without the progress indicator.
		TELSAVAN.Log("REQ_ArenaHistory");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/arena_history";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 방어 보상 받기
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaDefenceReward(string history_id, Action<int, JSONObject> On_Recv = null)
	{
		// Claims the defence reward for one history entry.
		TELSAVAN.Log("REQ_ArenaDefenceReward");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("history_id", history_id);

		string method = "/arena_defence_reward";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 보상 받기
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_ArenaReward( Action<int, JSONObject> On_Recv = null)
	{
		// Claims the arena reward with no arguments of its own.
		TELSAVAN.Log("REQ_ArenaReward");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/arena_reward";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	#endregion

	#region 레밸업 보상

	public void REQ_LevelUpRewardList( Action<int, JSONObject> On_Recv = null)
	{
		// Lists level-up rewards.
		TELSAVAN.Log("REQ_LevelUpRewardList");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/level_reward_list";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	public void REQ_LevelUpReward(string level, Action<int, JSONObject> On_Recv = null)
	{
		// level is sent as the caller's string.
		TELSAVAN.Log("REQ_LevelUpReward");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("level", level);

		string method = "/level_reward";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	#endregion

	#region 스테이지 클리어시 나오는 기간제 랭킹 스테이지 보상

	public void REQ_StageReward(string stage, string type, Action<int, JSONObject> On_Recv = null)
	{
		// Sends stage and type to /stage_reward.
		TELSAVAN.Log("REQ_StageReward");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("stage", stage);
        Args.Add("type", type);

        string method = "/stage_reward";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	#endregion

	#region VIP Start



	/// <summary>
	/// VIP 등급 확인
	/// </summary>
	public void REQ_VipCheck(Action<int, JSONObject> On_Recv = null)
	{
		// Checks the VIP grade.
		TELSAVAN.Log("REQ_VipCheck");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		string method = "/vip_check";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}


	#endregion

	public void REQ_UserCharStamina(Action<int, JSONObject> On_Recv = null)
	{
		// Fetches stamina without the progress indicator.
		TELSAVAN.Log("REQ_UserCharStamina");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/user_char_stamina";
		PostRqeust(method, Args, false, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	#region 농장

	/// <summary>
	/// 농장 확장하기
	/// </summary>
	public void REQ_FarmExpansion(string field, Action<int, JSONObject> On_Recv = null)
	{
		// Expands the farm by the given field number, without the progress indicator.
		TELSAVAN.Log("REQ_FarmExpansion");
		
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("field_num", field);

		string method = "/farm_expansion";
		PostRqeust(method, Args, false, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 농장 입장하기
	/// </summary>
	public void REQ_FarmStart(string TargetId, Action<int, JSONObject> On_Recv = null)
	{
		// Enters the farm of TargetId.
		TELSAVAN.Log("REQ_FarmStart");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("target_id", TargetId);
		string method = "/farm_start";
		PostRqeust(method, Args, false, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 수확하기 : seed_id, field_num
	/// </summary>
	public void REQ_SeedHarvest(string seed, string field, Action<int, JSONObject> On_Recv = null)
	{
		// Harvests the seed in the given field.
		TELSAVAN.Log("REQ_SeedHarvest");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		Args.Add("seed_id", seed);
		Args.Add("field_num", field);
		
		string method = "/seed_harvest";
		PostRqeust(method, Args, false, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 시드 심기 : seed_id, field_num
	/// </summary>
	public void REQ_SeedPlant(string seed, string field, Action<int, JSONObject> On_Recv = null)
	{
		// Plants the seed in the given field.
		TELSAVAN.Log("REQ_SeedPlant");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("seed_id", seed);
		Args.Add("field_num", field);
		
		string method = "/seed_plant";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 즉시 성장체크
	/// </summary>
	public void REQ_ImmediateCheck(string seed_id, string field_num, Action<int, JSONObject> On_Recv = null)
	{
		// Checks whether a field's growth can be finished immediately.
		TELSAVAN.Log("REQ_ImmediateCheck");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("seed_id", seed_id);
		Args.Add("field_num", field_num);

		string method = "/farm_immediate_check";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 즉시 성장하기
	/// </summary>
	public void REQ_ImmediateComplete(string seed_id, string field_num, string price, Action<int, JSONObject> On_Recv = null)
	{
		// price is passed as a string exactly as the caller supplies it.
		TELSAVAN.Log("REQ_ImmediateComplete");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("seed_id", seed_id);
		Args.Add("field_num", field_num);
		Args.Add("price", price);


		string method = "/farm_immediate";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 훔치기 가능 여부 확인 : field_num
	/// </summary>
	public void REQ_FarmThiefCheck(string field, Action<int, JSONObject> On_Recv = null)
	{
		// Checks whether the given field can be stolen from.
		TELSAVAN.Log("REQ_FarmThiefCheck");
		Dictionary<string, object> Args = new Dictionary<string, object>();
                Args.Add("field_num", field);
		string method = "/farm_thief_check";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 도와주기 : friend_id, friend_field_num
	/// </summary>
	public void REQ_FarmHelp(string friendID,string friendField, Action<int, JSONObject> On_Recv = null)
	{
		// Helps the given friend's field.
		TELSAVAN.Log("REQ_FarmHelp");
		Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("friend_id", friendID);
		Args.Add("friend_field_num", friendField);
		string method = "/farm_help";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 훔치기 : target_field_num, target_id
	/// </summary>
	public void REQ_FarmThief(string TargetId,string strNum, Action<int, JSONObject> On_Recv = null)
	{
		// Passes an empty error callback, so failures carrying a message show no popup; On_Recv
		// still gets the rcode with null data.
		TELSAVAN.Log("REQ_FarmThief");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("target_field_num", strNum);
        Args.Add("target_id", TargetId);
		string method = "/farm_thief";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv, (int rcode, string message) => {});
		}, 3.0f);
	}

	#endregion

	public void REQ_SpecialSelect(string special_id, Action<int, JSONObject> On_Recv = null)
	{
		// Selects the special item given by special_id.
		TELSAVAN.Log("REQ_SpecialSelect");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("special_id", special_id);
		
		string method = "/special_select";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 농장 스킬 사용 skill_id : 농장 스킬 번호
	/// </summary>
	public void REQ_FarmSkill(string skill_id, Action<int, JSONObject> On_Recv = null)
	{
		// Uses the farm skill given by skill_id.
		TELSAVAN.Log("REQ_FarmSkill");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("skill_id", skill_id);
		
		string method = "/farm_skill";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 도둑알림 target_id : 푸쉬를 보낼 사람, msg : 보낼 메세지
	/// </summary>
	public void REQ_PushSend(string TargetId, string msg, Action<int, JSONObject> On_Recv = null)
	{
		// The reply is ignored: no PublicReturnHandler runs and On_Recv is never called, though a
		// failed send is still retried.
		TELSAVAN.Log("REQ_PushSend");
		Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("target_id", TargetId);
		Args.Add("msg", msg);
		
		string method = "/push_send";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			// 푸쉬가 실패해도 무시한다.
        }, 3.0f);
	}

	/// <summary>
	/// 부비 트랩 설치
	/// </summary>
	public void REQ_FarmSpecial(string friend_id, Action<int, JSONObject> On_Recv = null)
	{
		// Sends friend_id to /farm_special without the progress indicator.
		TELSAVAN.Log("REQ_FarmSpecial");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("friend_id", friend_id);
		
		string method = "/farm_special";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	/// <summary>
	/// 주사위 농장에 들어갈 수 있는 유저 정보 가져오기
	/// </summary>
	public void REQ_FarmThiefRandom(Action<int, JSONObject> On_Recv = null)
	{
		// Empty error callback, so an error message produces no popup and only On_Recv sees the
		// rcode.
		TELSAVAN.Log("REQ_FarmThiefRandom");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/farm_thief_random";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv, (int rcode, string message) => {});
		}, 3.0f);
	}

	/// <summary>
	/// 현재 훔쳐보기 총 획득 골드
	/// </summary>
	/// <param name="On_Recv"></param>
	public void REQ_FarmGold(Action<int, JSONObject> On_Recv = null)
	{
		// Empty error callback as well; failures reach On_Recv silently with null data.
		TELSAVAN.Log("REQ_FarmGold");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/farm_gold";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv, (int rcode, string message) => {});
		}, 3.0f);
	}

	#region TimeReward

	public void REQ_TimeRewardCheck(Action<int, JSONObject> On_Recv = null)
	{
		// Checks timed rewards without the progress indicator.
		TELSAVAN.Log("REQ_TimeRewardCheck");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		string method = "/time_reward_check";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_TimeReward(string id, Action<int, JSONObject> On_Recv = null)
	{
		// Claims the timed reward given by id.
		TELSAVAN.Log("REQ_TimeReward");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("time_reward_id", id);

		string method = "/time_reward";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	#endregion

	#region 신비의 상점

	public void REQ_StoreDataLoad(string store_type, Action<int, JSONObject> On_Recv = null)
	{
		// Loads the store of the given type.
		TELSAVAN.Log("REQ_StoreDataLoad");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("store_type", store_type);
		
		string method = "/store_data_load";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

    public void REQ_StoreBuy(string store_type, int slot_num, string product_id, Action<int, JSONObject> On_Recv = null)
    {
        // slot_num is an int sent through ToString.
        TELSAVAN.Log("REQ_StoreBuy");
        
        Dictionary<string, object> Args = new Dictionary<string, object>();
        Args.Add("store_type", store_type);
        Args.Add("slot_num", slot_num);
        Args.Add("product_id", product_id);

        string method = "/store_buy";
        PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
    public void REQ_StoreReset(string store_type, string sub_id, Action<int, JSONObject> On_Recv = null)
	{
        // product_id is fixed to "ProductResetStore"; only store_type and sub_id vary between
        // calls.
        TELSAVAN.Log("REQ_StoreReset");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
        Args.Add("store_type", store_type);
		Args.Add("product_id", "ProductResetStore");
		Args.Add("sub_id", sub_id);

        string method = "/store_reset";
		PostRqeust(method, Args, false, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	#endregion

	#region 원정대
    
	public void REQ_Crusade( Action<int, JSONObject> On_Recv = null)
	{
		// Fetches crusade status with the progress indicator shown.
		TELSAVAN.Log("REQ_Crusade");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		string method = "/crusade";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_CrusadeSearch(int crusade_id, Action<int, JSONObject> On_Recv = null)
	{
		// The only request here with a 10-second timeout instead of 3, so each attempt may wait up
		// to 10 seconds before it counts as failed.
		TELSAVAN.Log("REQ_CrusadeSearch");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("crusade_id", crusade_id);

		string method = "/crusade_search";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 10.0f);
	}
	
	public void REQ_CrusadeStart(string monster_list, Action<int, JSONObject> On_Recv = null)
	{
		// monster_list is a prepared string sent unchanged.
		TELSAVAN.Log("REQ_CrusadeEnd");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		Args.Add("monster_list", monster_list);
		
		string method = "/crusade_start";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_CrusadeEnd(int crusade_id, string battle_result, string ally_info, string rival_info, Action<int, JSONObject> On_Recv = null)
	{
		// ally_info goes under monster_list and rival_info under target_monster_list.
		TELSAVAN.Log("REQ_CrusadeEnd");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		Args.Add("crusade_id", crusade_id);
		Args.Add("battle_result", battle_result);
		Args.Add("monster_list", ally_info);
		Args.Add("target_monster_list", rival_info);
		
		string method = "/crusade_end";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_CrusadeReset(Action<int, JSONObject> On_Recv = null)
	{
		// Resets the crusade.
		TELSAVAN.Log("REQ_CrusadeReset");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/crusade_reset";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_CrusadeReward(int crusade_id, Action<int, JSONObject> On_Recv = null)
	{
		// Claims the reward for the given crusade id.
		TELSAVAN.Log("REQ_CrusadeReward");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("crusade_id", crusade_id);
		
		string method = "/crusade_reward";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	#endregion

	public void REQ_SetHelmet(string type, Action<int, JSONObject> On_Recv = null)
	{
		// Sends the chosen head option type to /user_char_head.
		TELSAVAN.Log("REQ_SetHelmet");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("type", type);
		
		string method = "/user_char_head";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	#region - 룰렛

	public void REQ_RouletteStart( Action<int, JSONObject> On_Recv = null)
	{
		// Starts a roulette spin with no arguments of its own.
		TELSAVAN.Log("REQ_RouletteStart");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		string method = "/roulette_start";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}
	
	public void REQ_RouletteReward(string random_str, Action<int, JSONObject> On_Recv = null)
	{
		// Claims the roulette reward; random_str is passed through unchanged.
		TELSAVAN.Log("REQ_RouletteStart");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("random_str", random_str);
		
		string method = "/roulette_reward";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	public void REQ_MegaRouletteReward(string random_str, Action<int, JSONObject> On_Recv = null)
	{
		// Claims the mega roulette reward with the given random_str.
		TELSAVAN.Log("REQ_RouletteStart");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		Args.Add("random_str", random_str);
		
		string method = "/mega_roulette_reward";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	#endregion

	//튜토리얼용 소환
	public void REQ_TutorialGachaMonster(Action<int, JSONObject> On_Recv = null)
	{
		// Sends the tutorial monster draw request.
		TELSAVAN.Log("[REQ]_TutorialGachaMonster");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/tutorial_monster";
		PostRqeust(method, Args, true, (string strJson) =>
		{
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

	public void REQ_TutorialGachaItem(Action<int, JSONObject> On_Recv = null)
	{
		// Sends the tutorial item draw request.
		TELSAVAN.Log("[REQ]_TutorialGachaItem");
		Dictionary<string, object> Args = new Dictionary<string, object>();
		
		string method = "/tutorial_item";
		PostRqeust(method, Args, true, (string strJson) =>
		           {
			PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}


    #region VIP
    public void REQ_VIPSLogin(Action<int, JSONObject> On_Recv = null)
    {
        // Sends the vip_slogin request with no arguments of its own.
        TELSAVAN.Log("REQ_VIPSLogin");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        string method = "/vip_slogin";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }
    #endregion

    #region BIlling 
    public void REQ_BillingTest(ProductPriceInfo pinfo, Action<int, JSONObject> On_Recv = null)
    {
        // Sends only the product and sub id to /billing_test.
        TELSAVAN.Log("REQ_Billing");
        Dictionary<string, object> Args = new Dictionary<string, object>();

        Args.Add("product_id", pinfo.productID);
        Args.Add("sub_id", pinfo.SubId);

        string method = "/billing_test";
        PostRqeust(method, Args, true, (string strJson) =>
        {
            PublicReturnHandler(strJson, On_Recv);
        }, 3.0f);
    }
	public void REQ_Billing(ProductPriceInfo info, string orderID, string signature, string jsonData, string store , Action<int, JSONObject> On_Recv = null)
	{
		// Sends the store's order id, signature and receipt text with the product and sub id; the
		// reply goes through PublicReturnHandler like any other request.
		TELSAVAN.Log("REQ_Billing");
		Dictionary<string, object> Args = new Dictionary<string, object>();

		Args.Add("product_id", info.productID);
		Args.Add("sub_id", info.SubId);
		Args.Add("order_id", orderID);
		Args.Add("store", store);
		Args.Add("signature", signature);
		Args.Add("receipt", jsonData);

		string method = "/Billing";
		PostRqeust(method, Args, true, (string strJson) =>
		{
            PublicReturnHandler(strJson, On_Recv);
		}, 3.0f);
	}

    #endregion
}
