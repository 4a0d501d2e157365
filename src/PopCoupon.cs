/*
 * Coupon entry popup that shows the code split across several labels, edits it through the touch
 * keyboard and sends the joined text to the server on OK.
 */
using UnityEngine;

public class PopCoupon : MonoBehaviour{
	TouchScreenKeyboard keyboard;
	public UILabel[] labels;
	
	void Awake(){
		BackKeyManager.Subscribe( BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose );
	}
	
	void Start(){
		PlayerControlManager.ActivateJoystick(false);
	}
	
	void OnDestroy()
	{
		PlayerControlManager.ActivateJoystick(true);
		BackKeyManager.Unsubscribe( BackKeyManager.BackKeyAction.ClosePopup, On_BtnClose );
	}
	
	void Update(){
		// The keyboard is polled each frame. Once it reports done, its text is split into the
		// labels and the reference is dropped, so parsing happens once.
		if( keyboard != null && keyboard.done ){
			ParseString( keyboard.text );
			keyboard = null;
		}
	}
	
	public void On_ClickInput(){
		keyboard = TouchScreenKeyboard.Open( GetTotalString() );
	}
	
	string GetTotalString(){
		string str = string.Empty;
		foreach( UILabel label in labels){
			str += label.text;
		}
		return str;
	}
	/// <summary>
	/// Splits the text into chunks of at most four characters, one per label. With dashes,
	/// "AB-CDEF-GH" over three labels gives "AB", "CDEF" and "GH", and any labels after the last
	/// chunk are cleared. Without dashes, "ABCDEFGHIJ" gives "ABCD", "EFGH" and "IJ", and any
	/// remaining labels are emptied.
	/// </summary>
	void ParseString( string text ){
		
		int startPos = 0;
		for( int i = 0;i<labels.Length;i++)
		{
			// The dash test looks at the whole text, not just the part after startPos.
			if( text.Contains("-") )
			{
				////--이면 
				int pos = text.IndexOf("-", startPos);
				int length = 4;
				if( pos != -1 && pos- startPos < 4)
				{	
					length = pos - startPos;	
				}
				else if( text.Length - startPos < 4)
				{
					length = text.Length - startPos;	
				}
				labels[i].text = text.Substring( startPos , length );
				startPos = pos +1;
				// With no dash left, the last chunk has been written and the labels after it are
				// cleared.
				if( pos == -1)
				{
					for( int j = i + 1; j < labels.Length; j++ )
						labels[j].text = string.Empty;
					break;
				}
			}
			else
			{
				
				//위 라인이 충족할 수 없는 --가 없으면..
				//0자리나 4자리여도 처리되도록
				int length2 = 4;
				if( text.Length <= startPos)
				{
					//글자수가 0이면.
					labels[i].text = string.Empty;
				}
				else 
				{				
					if( text.Length - startPos < 4)
					{
						length2 = text.Length - startPos;	
					}
					labels[i].text = text.Substring( startPos , length2 );
					startPos += 4;
				}
			}
		}
	}
	
	public void On_BtnClose()
	{
		Destroy(this.gameObject);
	}
	
	public void On_BtnOK(){
		string couponkey = GetTotalString();
		ClientNet.webServer.REQ_CouponUse(couponkey, Res_CouponUse );
	}
	
	public void Res_CouponUse(int rcode, JSONObject data ){
		if( rcode == 0 ){
			popMsgBox.Pop( LocalizeManager.Translate("쿠폰등록성공"), "MT_OK", null, null, null );
		}
		// The popup closes after any reply; only a zero code shows the success message.
		On_BtnClose();
	}
	
}
