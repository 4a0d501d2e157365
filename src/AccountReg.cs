/*
 * Collects a phone number in one reusable panel, checks its format and passes it to a callback
 * registered through OnEvent_BtnOK. Create builds the panel only on its first call and reopens
 * that same panel afterwards. OnEvent_BtnOK writes to that stored panel, so Create must run first.
 */
using System;
using UnityEngine;
using System.Text.RegularExpressions;


public class AccountReg : Panel
{
	public UIInput input;
	private string phoneNumber;
	private Action<string> OnClick;

	/// <summary>
	/// Because this static reference is kept, the panel and its last stored number persist between
	/// opens.
	/// </summary>
	static AccountReg pnlAccountReg = null;
	public static AccountReg Create()
	{
		if (pnlAccountReg == null) {

			GameObject go = NGUIScene.AddChild("Prefabs/_Panels/panelAccountReg");
			pnlAccountReg = go.GetComponent<AccountReg> ();
		}
		
		pnlAccountReg.Open ();
		return pnlAccountReg;
	}
	public static void OnEvent_BtnOK(Action<string> OnClick = null)
	{
		pnlAccountReg.OnClick = OnClick;
	}


	/// <summary>
	/// 번호로 대체 수정.
	/// </summary>
	void SubmitInputText() {
		string text = NGUIText.StripSymbols(input.value);
		// If the stripped input is empty, the previously stored number is kept.
		if (!string.IsNullOrEmpty(text)) {
			phoneNumber = text;
			
			TELSAVAN.Log ("input submit : " + phoneNumber);
		}
	}
	/// <summary>
	/// 번호형식 체크.
	/// </summary>
	/// <returns><c>true</c>, if valid number was checked, <c>false</c> otherwise.</returns>
	bool CheckValidNumber()
	{
		if (string.IsNullOrEmpty(phoneNumber))
		{
			popMsgBox.Pop(LocalizeManager.Translate("폰번호를 입력하세요."), "MT_OK", null, null, null);
			return false;
		}
		// Accepts 10 or 11 digits that begin with 01 followed by one of 0, 1, 6, 7, 8 or 9; for
		// example, 01012345678 matches and 0201234567 does not.
		string chk_num = "^01[016789]\\d{3,4}\\d{4}$";
		
		if (!Regex.IsMatch(phoneNumber, chk_num))
		{
			popMsgBox.Pop(LocalizeManager.Translate("올바른 번호"), "MT_OK", null, null, null);
			return false;
		}
		
		return true;

	}

	public void OnSubmit_InputText()
	{
		SubmitInputText();
	}

	public void OnClick_OK()
	{
		SubmitInputText();		
		
		if (!CheckValidNumber())
		{
			return;
		}
		if (OnClick != null) { 
			OnClick (phoneNumber);
			// The callback is cleared after it fires, so it runs only once for each registration.
			OnClick = null;
		}
		Close();
	}
	
}
