/*
 * Slot marker holding the shown info object and its index.
 */
using UnityEngine;

public class LimitDragSlot : MonoBehaviour
{
	public delegate void setData(object info, int index);

	public int _index;
	public object _info = null;
}
