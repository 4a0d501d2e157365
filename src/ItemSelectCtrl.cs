/*
 * Keeps exactly one of two buttons visible, swapping them on each click and resetting to the open
 * button whenever enabled.
 */
using UnityEngine;

public class ItemSelectCtrl : MonoBehaviour {

	public GameObject btn_Open ;
	public GameObject btn_Close ;
	public UILabel lbl_SelectedItem ;

	void OnEnable () {

		btn_Open.SetActive(true) ;
		btn_Close.SetActive(false) ;
	}

	void OnDisable () {
	}

	public void OnClick_Open()
	{
		btn_Open.SetActive(false) ;
		btn_Close.SetActive(true) ;
	}

	public void OnClick_Close()
	{
		btn_Open.SetActive(true) ;
		btn_Close.SetActive(false) ;
	}
}
