/*
 * Lowercase size names, implicitly numbered 0 to 3, so ToString returns them lowercase.
 */
using UnityEngine;

public enum FacebookProfileImageSize
{
	large,
	normal,
	small,
	square,
}
