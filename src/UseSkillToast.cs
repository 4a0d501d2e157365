/*
 * Shows a skill name as a toast that slides in from one side of the screen, pauses in the centre
 * and slides out the opposite side. SetDirection must run before Show, because it computes the
 * off-screen start position. Show restarts the Appear, Disappear, Complete chain, where each step
 * is named as the previous iTween's completion callback, and Complete hides the panel.
 */
using UnityEngine;
using System.Collections;

public class UseSkillToast : Panel {

    /// <summary>
    /// Off-screen start position computed by SetDirection, keeping originPosition's y and z.
    /// </summary>
    private Vector3 dirPosition;
    private float start_x, end_x;
    private string showDir;

    //=====================================================================
    // Pulbic Methods
	
    public void SetSkillName( string skillName )
    {
        // Writes to the first UILabel found among the children.
        GetComponentInChildren<UILabel>().text = skillName;
    }

    // 방향을 정해줌.
    public void SetDirection( IFFType iffType )
    {
        // Allies enter from the left; every other IFF type enters from the right.
        if ( iffType == IFFType.Ally ) {
            SetDirection( "LeftToRight" );
        }
        else {
            SetDirection( "RightToLeft" );
        }
    }

    public void SetDirection ( string dir )
    {
        showDir = dir;
    
        // Any other string keeps the previous start_x and end_x, which start at 0.
        switch ( showDir ) {
            case "LeftToRight" :
                start_x = -1200;
                end_x = 1200;
                break;
            case "RightToLeft" :
                start_x = 1200;
                end_x = -1200;
                break;
        }

        dirPosition = new Vector3 ( start_x, originPosition.y, originPosition.z );
    }
    //=====================================================================
	

    //=====================================================================
    // Override Methods
    public override void Show ()
    {
        transform.localPosition = dirPosition;

        // Stops a running slide and pending coroutines so a toast shown again restarts from the
        // edge instead of finishing the old run.
        iTweenExtension.iStop( gameObject );
        StopAllCoroutines();
        StartCoroutine( Appear() );
    }

    protected override IEnumerator Appear ()
    {
        if ( onShow_Start != null )
            StartCoroutine(onShow_Start());
        
        // After 0.2 s the toast moves to local x 0 in 0.3 s, and completion names Disappear.
        yield return new WaitForSeconds ( 0.2f );
        iTweenExtension.iMoveTo ( gameObject ).IgnoreTimesSale(true)
                                                                         .Islocal ( true )
                                                                         .X ( 0 )
                                                                         .Time ( 0.3f )
                                                                         .EaseType ( iTween.EaseType.easeOutExpo )
                                                                         .OnComplete ( "Disappear" )
                                                                         .Start (); 

    }

    protected override IEnumerator Disappear ()
    {
        if ( onShow_Complete != null )
            StartCoroutine(onShow_Complete());
        
        // Stays in the centre for 0.6 s, then leaves toward end_x, the off-screen edge opposite
        // the entry side.
        yield return new WaitForSeconds (0.6f);
        
        iTweenExtension.iMoveTo ( gameObject ).IgnoreTimesSale(true)
                                                                         .Islocal ( true )
                                                                         .X ( end_x )
                                                                         .Time ( 0.3f )
                                                                         .EaseType ( iTween.EaseType.easeOutExpo )
                                                                         .OnComplete ( "Complete" )
                                                                         .Start (); 
    }

    protected override IEnumerator Complete()
    {
        if ( onHide_Complete != null )
            StartCoroutine(onHide_Complete());
        
        // Hides one frame after starting the hide callback.
        yield return null;
        Hide ();        
    }
    
    //=====================================================================
}
