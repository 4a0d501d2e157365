/*
 * Two request states: Pending is 0 and Deleted is 1.
 */
using UnityEngine;

public enum FBAppRequestState {
	Pending = 0,
	Deleted = 1
}
