/*
 * Declares dialog outcome codes 0 to 5 and activity result codes, where OK is -1.
 */
using UnityEngine;

public enum AndroidDialogResult {
	YES = 0,
	NO = 1,
	RATED = 2, 
	REMIND = 3, 
	DECLINED = 4,
	CLOSED = 5
}

public enum AdroidActivityResultCodes {
	RESULT_OK = -1,
	RESULT_CANCELED = 0,
	RESULT_FIRST_USER = 1
}
