/*
 * Tutorial speech bubbles that sit on an entity's bubble node, follow the camera and slide
 * sideways to stay on screen. Show reuses or creates the dialog, then calls Init to bind it to a
 * tutorial stage, its text and its onNext callback. Close plays the Hide animation, and
 * AnimatorFinish then hides the bubble group. The static Opened list holds every enabled dialog so
 * that Hide can close them all by owner. OnDisable undoes the subscriptions made in Init.
 */
using System;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using Mimenia.SDK.Entities;
using Mimenia.SDK.GUI;
using TutorialStage = ITutorialStageController;


public class BubbleDialog : Bubble, IPointerClickHandler
{
    public Text Text;
    public Animation Anims;
    public Button NextButton;
    public GraphicRaycaster Raycaster;
    public Transform CameraTarget;
    public RectTransform MoveableBubble;

    public TutorialStage OwnerTutorial{ get; private set; }

    /// <summary>
    /// Each pending callback runs once: when Init replaces it, on Close, or on disable. It is
    /// cleared afterwards.
    /// </summary>
    private Action onNext;
    private bool isClosing;
    private float currentPos = 0;

    /// <summary>
    /// OnEnable adds to this list and OnDisable removes from it.
    /// </summary>
    protected static List<BubbleDialog> Opened = new List<BubbleDialog>();

    /// <summary>
    /// When a speaker prefab is given and the target is missing or built from a different prefab,
    /// this looks up the first active entity made from that prefab. Otherwise the target comes back
    /// unchanged.
    /// </summary>
    public static EntityBase GetTarget( EntityBase _target, GameObject _speakerPrefab )
    {
        if( _speakerPrefab != null )
        {
            if( _target == null || _target.EntityData.prefab != _speakerPrefab )
            {
                _target = Mimenia.SDK.Player.Active.Entities.GetEntity( _e => _e.EntityData.prefab == _speakerPrefab );
            }
        }

        return _target;
    }
    public static BubbleDialog Show( EntityBase _target, TutorialStage _owner, string _text, bool _closeOnAnyClick, bool _showButton, Action _onNext )
    {
        if( _target == null )
            return null;

        if( _target.ViewObject == null )
            _target.ViewObjectCreate( );

        BubbleDialog dialog = null;

        // Reuses the dialog already shown in the target's "dlg" group, so repeated calls update
        // one bubble instead of stacking new ones.
        BubbleGroup igrp = Bubbles.Get( _target.BubbleNode, "dlg" );
        if( igrp != null )
        {
            dialog = igrp.bubbles.First( null ) as BubbleDialog;
        }

        if( dialog == null )
        {
            dialog = Bubbles.BPrefab( UITutorialInterface.DialogBubblePrefab.gameObject ).GetComponent<BubbleDialog>( );
            Bubbles.ShowCustom( _target.BubbleNode, "dlg", dialog );
        }

        dialog.Init(_owner, _text, _closeOnAnyClick, _showButton, _onNext );

        // The camera does not follow while the map is in drag mode, so it won't pull the view away
        // from the player's drag.
        if( dialog.CameraTarget != null && Map.instance.currentMode != Map.MapControlMode.Drag )
            GameCamera.instance.Follow( dialog.CameraTarget );

        return dialog;
    }

    public static void Hide( TutorialStage _owner )
    {
        // Iterating from the end keeps the indexes valid if a dialog leaves Opened during the
        // loop.
        for( int i = Opened.Count - 1; i >= 0; i-- )
        {
            if( Opened[i].OwnerTutorial == _owner )
            {
                Opened[i].Close( );
            }
        }
    }

    public void Init( TutorialStage _owner, string _text, bool _closeOnAnyClick, bool _showButton, Action _onNext )
    {
        // Detaches from the previous stage so that its stop event can no longer close this reused
        // dialog.
        if( OwnerTutorial != null )
            OwnerTutorial.OnStopEvent -= Close;

        OwnerTutorial = _owner;
        OwnerTutorial.OnStopEvent += Close;

        // A dialog reused while it is still closing plays Show again, which keeps the Hide
        // animation from finishing and removing it.
        if( isClosing )
        {
            isClosing = false;
            Anims.Stop( );
            Anims.Play( "Show" );
        }
        NextButton.gameObject.SetActive( _showButton );
        Raycaster.enabled = _showButton;

        // Always unsubscribes first so the handler is never added twice when Init runs again.
        GameCamera.OnClick -= CloseOnAnyClick;
        if( _closeOnAnyClick )
            GameCamera.OnClick += CloseOnAnyClick;

        isClosing = false;

        Text.text = _text;
        SetPosition(GetDesiredPos());

        // The callback from the previous text runs before it is replaced, so a skipped step still
        // reports once.
        Extensions.Execute( onNext );
        onNext = _onNext;
    }

    /// <summary>
    /// The input is clamped to -0.5 to 0.5. With a parent 1000 wide, 0 gives x = -500, 0.5 gives
    /// -1000 and -0.5 gives 0.
    /// </summary>
    public void SetPosition(float _percentage)
    {
        _percentage = Mathf.Clamp(_percentage, -0.5f, 0.5f);
        currentPos = _percentage;
        Vector2 anchoredPosition = MoveableBubble.anchoredPosition;
        anchoredPosition.x = ((RectTransform)MoveableBubble.parent).rect.width * (-_percentage - 0.5f);
        MoveableBubble.anchoredPosition = anchoredPosition;
    }

    float GetDesiredPos()
    {
        // Measures the screen offset from the center and scales it by the space the bubble can
        // move. With screen width 1000 and bubble width 400, a point at x 800 gives 300 / 600 * 2
        // = 1, which SetPosition clamps to 0.5.
        float x = GameCamera.instance.camera.WorldToScreenPoint(transform.position).x - Screen.width * 0.5f;
        return x / (Screen.width - MoveableBubble.rect.width) * 2;
    }

    void Update()
    {
        float desiredPos = GetDesiredPos();

        // This is a dead zone that grows with aspect ratio. At 1920x1080 it is 0.15 + 0.178 ≈
        // 0.33.
        float treshold = 0.15f + 0.1f * Screen.width / Screen.height;
        // The bubble moves only when the gap exceeds the threshold. A gap of 0.58 gives an excess
        // of 0.25, so t = 0.5, and the lerp then uses 5 × deltaTime.
        float t = Mathf.Min(Mathf.Pow(Mathf.Max(0, Mathf.Abs(desiredPos - currentPos) - treshold), 0.5f), 1);
        if(t > 0)
            SetPosition(Mathf.Lerp(currentPos, desiredPos, t * 10 * Time.deltaTime ) );
    }

    /// <summary>
    /// Reacts only when the stage that stopped is the one currently owning this dialog.
    /// </summary>
    private void Close(TutorialStage _tutorialStageController)
    {
        if(OwnerTutorial == _tutorialStageController)
        {
            Close( );
        }
    }

    public void Close( )
    {

        // Guards against repeat calls, so onNext runs and Hide plays only once per close.
        if( isClosing )
            return;

        // Releases the camera only when it is following this dialog's target.
        if( GameCamera.CurrentZoomTargets.Contains( CameraTarget ) )
            GameCamera.instance.StopFollow( );

        Extensions.Execute( onNext );
        onNext = null;
        isClosing = true;
        Anims.Play( "Hide" );
    }

    /// <summary>
    /// Finishes the close after the Hide animation by hiding the owning bubble group.
    /// </summary>
    public void AnimatorFinish()
    {
        Bubbles.Hide( Owner, 0.01f );
    }

    void OnEnable( ) 
    {
        Opened.Add( this );
        Anims.Play( "Show" ); 
    }
    void OnDisable( )  
    {
        if( OwnerTutorial != null )
            OwnerTutorial.OnStopEvent -= Close;
        OwnerTutorial = null;

        // A dialog disabled without Close still delivers its pending callback.
        Extensions.Execute( onNext );
        onNext = null;
        Opened.Remove( this );

        GameCamera.OnClick -= CloseOnAnyClick;
    }

    void CloseOnAnyClick( Transform _transform )
    {
        Close( );
    }

    public void OnPointerClick(PointerEventData eventData)
    {
        // Clicks that are not eligible, such as the end of a drag, leave the dialog open.
        if( eventData.eligibleForClick )
        {
            Close( );
        }
    }


}
