/*
 * Announces the crusade screen through EventManager, dispatching OnOpenCrusade when the object
 * wakes and OnCloseCrusade when it is destroyed.
 */
using UnityEngine;

public class CrusadePanel : MonoBehaviour
{
    public UISprite _sprDimmed;

    private void Awake()
    {
        EventManager.dispatchEvent( "OnOpenCrusade", null );
    }

    private void Destroy()
    {
        EventManager.dispatchEvent( "OnCloseCrusade", null );
    }

    private void OnDestroy()
    {
        Destroy();
    }

    public static void SetDimmed( bool active )
    {
    }
}
