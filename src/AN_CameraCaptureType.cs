/*
 * Lists the camera capture kinds; Thumbnail is 0 and FullSizePhoto is 1 by implicit numbering.
 */
using UnityEngine;

public enum AN_CameraCaptureType  {
	Thumbnail,
	FullSizePhoto
}
