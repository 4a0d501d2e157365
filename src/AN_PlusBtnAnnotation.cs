using UnityEngine;

//Determines the position of the +1 string in relation to the button.
public enum AN_PlusBtnAnnotation {
	/// <summary>
	/// Zero, the default value of this type, means no annotation.
	/// </summary>
	ANNOTATION_NONE = 0,
	ANNOTATION_BUBBLE = 1,
	ANNOTATION_INLINE = 2
}
