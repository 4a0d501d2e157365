/*
 * Asks the player for a store review and reports the choice to /review_event. Cancel posts type
 * false at once, while OK opens the store page and sends type true when the app resumes. The two
 * flags block a second request while one is pending. OnDoReview closes the popup once any response
 * arrives.
 */
using UnityEngine;
using System.Collections.Generic;

public class ReviewPopup : MonoBehaviour {
    private bool bWaitforReview = false;
    private bool bWaitNetwork = false;

    public static void Pop() {
        NGUIScene.AddChild("Prefabs/UI/ReviewPopup", true);
    }

    public void OnBtnCancel() {
        if(bWaitforReview || bWaitNetwork)
            return;

        bWaitNetwork = true;
        Dictionary<string,object> send = new Dictionary<string, object>();
        send.Add("type", "false");

        ClientNet.webServer.PostRqeust("/review_event", send, true, OnDoReview, 3f);
    }
    
    public void OnBtnOk() {
        bWaitforReview = true;
        Application.OpenURL(ServerValueListData.PlayStoreLink);
    }

    /// <summary>
    /// Resuming the app after OK triggers the true report; bWaitforReview is cleared so that a
    /// later resume does not post again.
    /// </summary>
    void OnApplicationPause(bool paused) {
        if(false == paused) {
            if(bWaitforReview && !bWaitNetwork) {
                bWaitforReview = false;
                bWaitNetwork = true;
                Dictionary<string, object> send = new Dictionary<string, object>();
                send.Add("type", "true");

                ClientNet.webServer.PostRqeust("/review_event", send, true, OnDoReview, 3f);
            }
        }
    }

    /// <summary>
    /// DoReview is set whatever the rcode is. A nonzero rcode is also passed to the shared return
    /// handler before the popup is destroyed.
    /// </summary>
    private void OnDoReview(string strData) {
        bWaitNetwork = false;
        UserAccount.DoReview = true;

        JSONObject jsonNode = new JSONObject(strData);
        int rCode = (int)jsonNode["rcode"].n;

        if(0 != rCode) {
            ClientNet.webServer.PublicReturnHandler(strData, null);
        }

        Destroy(this.gameObject);
    }
}
