/*
 * Empty MonoBehaviour whose only member is a constructor that does nothing.
 */
using UnityEngine;

public class CharListOld : MonoBehaviour
{
    public CharListOld ()
    {
    }
}
