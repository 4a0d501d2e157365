/*
 * Four app request action kinds, numbered 0 to 3 with Undefined last.
 */
using UnityEngine;

public enum FBAppRequestActionType {
	Send = 0,
	AskFor = 1,
	Turn = 2,
	Undefined = 3
}
