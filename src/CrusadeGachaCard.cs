/*
 * Shows three reward cards and lets the player pick one, but the outcome is fixed in advance.
 * Whichever card is clicked, the card whose CardId equals CrusadeManager.RewardCardId is moved
 * into the clicked spot and marked selected. Create builds the popup, and InitData fills the cards
 * and unlocks input after 3.5 seconds. A click hands the cards to RewardCard.Selected, whose
 * callback fades the panel out. When the fade ends, the panel closes and On_EndSelectCard receives
 * the chosen card once.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class CrusadeGachaCard : Panel
{    
    /// <summary>
    /// The three card slots, bound in the prefab; InitData fills them with the indices 0, 1 and 2.
    /// </summary>
    public RewardCard m_RewardCard01;
    public RewardCard m_RewardCard02;
    public RewardCard m_RewardCard03;

    /// <summary>
    /// Invoked with the selected card after the fade-out finishes; On_Finished clears it after one
    /// call, so a caller must set it again for each popup.
    /// </summary>
    public Action<RewardCard> On_EndSelectCard;

    /// <summary>
    /// Gates the click handlers: false until InitEnd runs, and set back to false by the first
    /// accepted click, so later clicks are ignored.
    /// </summary>
    private bool isSelect = false;

    /// <summary>
    /// Reused buffer for the two cards not picked; it is cleared at the start of each click and
    /// passed to RewardCard.Selected.
    /// </summary>
    private List<RewardCard> UnSelectCards = new List<RewardCard>();
    private RewardCard seletedCard;

	/// <summary>
	/// Tracks the live popup so Create can destroy an earlier one first, keeping at most one on
	/// screen.
	/// </summary>
	static CrusadeGachaCard pop = null;
	public static CrusadeGachaCard Create()
	{
		if (pop != null)
			NGUITools.Destroy( pop.gameObject );;
		GameObject o = NGUIScene.AddChild("Prefabs/Crusade/Crusade_GachaCard");
		o.transform.localScale = new Vector3( 180, 180, 1 );
		pop = o.GetComponent<CrusadeGachaCard>();
		pop.Open();
		return pop;
	}

    /// <summary>
    /// Call after Create; card choice stays locked until the coroutine below finishes.
    /// </summary>
    public void InitData()
    {
        m_RewardCard01.SetReward( 0 );
        m_RewardCard02.SetReward( 1 );
        m_RewardCard03.SetReward( 2 );

        StartCoroutine(InitEnd());
    }

    private IEnumerator InitEnd()
    {
        // Clicks during this 3.5 second wait are dropped because isSelect is still false.
        yield return new WaitForSeconds( 3.5f );

        isSelect = true;
        ShuffleCard();
    }

    /// <summary>
    /// Lays the cards out left to right at x = -1.5, 0 and 1.5, then dispatches
    /// OnOpenCrusadeGachaCard with no payload.
    /// </summary>
    private void ShuffleCard()
    {
        ResetCardPosition( m_RewardCard01, m_RewardCard02, m_RewardCard03 );

        EventManager.dispatchEvent( "OnOpenCrusadeGachaCard", null );
    }

    private void ResetCardPosition( RewardCard card1, RewardCard card2, RewardCard card3 )
    {
        card1.transform.localPosition = new Vector3( -1.5f, 0f, 0f );
        card2.transform.localPosition = new Vector3( 0f, 0f, 0f );
        card3.transform.localPosition = new Vector3( 1.5f, 0f, 0f );
    }

    /// <summary>
    /// All three click handlers follow one pattern. If the clicked card is not the reward card, its
    /// local position is swapped with the card holding RewardCardId, so the reward appears where
    /// the player clicked. Example: card 01 is clicked at x = -1.5 while card 03 at x = 1.5 holds
    /// the reward. Card 01 moves to 1.5, card 03 moves to -1.5, and card 03 is selected with cards
    /// 01 and 02 as the rest.
    /// </summary>
    public void OnClick_Card01()
    {
        if (!isSelect) return;

        UnSelectCards.Clear();

        if (m_RewardCard01.CardId != CrusadeManager.RewardCardId)
        {
            RewardCard tempCard = m_RewardCard01;
            Vector3 tempPos = m_RewardCard01.transform.localPosition;

            if (m_RewardCard02.CardId == CrusadeManager.RewardCardId)
            {
                m_RewardCard01.transform.localPosition = m_RewardCard02.transform.localPosition;
                m_RewardCard02.transform.localPosition = tempPos;

                UnSelectCards.Add( m_RewardCard01 );
                UnSelectCards.Add( m_RewardCard03 );

                m_RewardCard02.Selected( UnSelectCards, On_CardSelectEnd );
            }
            else if (m_RewardCard03.CardId == CrusadeManager.RewardCardId)
            {
                m_RewardCard01.transform.localPosition = m_RewardCard03.transform.localPosition;
                m_RewardCard03.transform.localPosition = tempPos;

                UnSelectCards.Add( m_RewardCard01 );
                UnSelectCards.Add( m_RewardCard02 );

                m_RewardCard03.Selected( UnSelectCards, On_CardSelectEnd );
            }
        }
        else
        {
            UnSelectCards.Add( m_RewardCard02 );
            UnSelectCards.Add( m_RewardCard03 );

            m_RewardCard01.Selected( UnSelectCards, On_CardSelectEnd );
        }

        // Locks further clicks so only one card is picked per popup.
        isSelect = false;
    }

    /// <summary>
    /// Same steps as OnClick_Card01, with card 02 as the clicked card.
    /// </summary>
    public void OnClick_Card02()
    {
        if (!isSelect) return;

        UnSelectCards.Clear();

        if (m_RewardCard02.CardId != CrusadeManager.RewardCardId)
        {
            RewardCard tempCard = m_RewardCard02;
            Vector3 tempPos = m_RewardCard02.transform.localPosition;

            if (m_RewardCard01.CardId == CrusadeManager.RewardCardId)
            {
                m_RewardCard02.transform.localPosition = m_RewardCard01.transform.localPosition;
                m_RewardCard01.transform.localPosition = tempPos;

                UnSelectCards.Add( m_RewardCard02 );
                UnSelectCards.Add( m_RewardCard03 );

                m_RewardCard01.Selected( UnSelectCards, On_CardSelectEnd );
            }
            else if (m_RewardCard03.CardId == CrusadeManager.RewardCardId)
            {
                m_RewardCard02.transform.localPosition = m_RewardCard03.transform.localPosition;
                m_RewardCard03.transform.localPosition = tempPos;

                UnSelectCards.Add( m_RewardCard01 );
                UnSelectCards.Add( m_RewardCard02 );

                m_RewardCard03.Selected( UnSelectCards, On_CardSelectEnd );
            }
        }
        else
        {
            UnSelectCards.Add( m_RewardCard01 );
            UnSelectCards.Add( m_RewardCard03 );

            m_RewardCard02.Selected( UnSelectCards, On_CardSelectEnd );
        }

        isSelect = false;
    }

    /// <summary>
    /// Same steps as OnClick_Card01, with card 03 as the clicked card.
    /// </summary>
    public void OnClick_Card03()
    {
        if (!isSelect) return;

        UnSelectCards.Clear();

        if (m_RewardCard03.CardId != CrusadeManager.RewardCardId)
        {
            RewardCard tempCard = m_RewardCard03;
            Vector3 tempPos = m_RewardCard03.transform.localPosition;

            if (m_RewardCard01.CardId == CrusadeManager.RewardCardId)
            {
                m_RewardCard03.transform.localPosition = m_RewardCard01.transform.localPosition;
                m_RewardCard01.transform.localPosition = tempPos;

                UnSelectCards.Add( m_RewardCard02 );
                UnSelectCards.Add( m_RewardCard03 );

                m_RewardCard01.Selected( UnSelectCards, On_CardSelectEnd );
            }
            else if (m_RewardCard02.CardId == CrusadeManager.RewardCardId)
            {
                m_RewardCard03.transform.localPosition = m_RewardCard02.transform.localPosition;
                m_RewardCard02.transform.localPosition = tempPos;

                UnSelectCards.Add( m_RewardCard01 );
                UnSelectCards.Add( m_RewardCard03 );

                m_RewardCard02.Selected( UnSelectCards, On_CardSelectEnd );
            }
        }
        else
        {
            UnSelectCards.Add( m_RewardCard01 );
            UnSelectCards.Add( m_RewardCard02 );

            m_RewardCard03.Selected( UnSelectCards, On_CardSelectEnd );
        }

        isSelect = false;
    }

    /// <summary>
    /// Callback passed to RewardCard.Selected. It stores the chosen card and starts this object's
    /// TweenAlpha with On_Finished as its finish message. It then makes all three cards disappear
    /// while the fade runs.
    /// </summary>
    private void On_CardSelectEnd(RewardCard selected)
    {
        seletedCard = selected;

        TweenAlpha tween = gameObject.GetComponent<TweenAlpha>();
        tween.enabled = true;
        tween.eventReceiver = gameObject;
        tween.callWhenFinished = "On_Finished";

        m_RewardCard01.Disappear();
        m_RewardCard02.Disappear();
        m_RewardCard03.Disappear();
    }

    /// <summary>
    /// Closes the panel before notifying the listener; the handler is cleared after its call so a
    /// second finish does not repeat it.
    /// </summary>
    private void On_Finished()
    {
        Close();

        if (On_EndSelectCard != null)
        {
            On_EndSelectCard( seletedCard );
            On_EndSelectCard = null;
        }
    }
}
