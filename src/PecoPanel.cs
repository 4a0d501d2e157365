/*
 * Base for the News and Advice panels that PecoNotifyUI activates and calls Show on.
 */
using UnityEngine;

public abstract class PecoPanel : MonoBehaviour
{
    public abstract void Show();
}
