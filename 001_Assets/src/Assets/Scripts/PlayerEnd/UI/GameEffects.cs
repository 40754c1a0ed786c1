/*
 * Drives the scene's screen fader and letterbox: fades the screen around scene transitions, blocks
 * and unblocks input, and shows the bad-connection and foreground overlays. The fader and
 * letterbox are found on first use, and each property hooks its object's change event to
 * updateMode, so onModeChanged listeners hear when blocking or letterboxing flips. Input blocking
 * is counted per sender in _blockSenders, and the fader is unblocked only when no sender is left.
 * When scenes finish loading, the fader is hidden.
 */
using System;
using System.Collections.Generic;
using Common;
using Data;
using static Game.SceneObjects;
using GameGUI;
using Platform;
using UnityEngine;
using UnityEngine.UI;
using Core;
using TMPro;
using Game;

public class GameEffects: IGameEffects
{
    private const string LogTag = "GameEffects";

    private const float FaderDuration = 0.4f;

    private readonly ILog _log;
    private readonly IEventDispatcher _eventDispatcher;
    private FadePanel _fader;
    private LetterBox _letterBox;

    public event Action onModeChanged;

    /// <summary>
    /// True while the fader's blocking object is active; unblockInput returns early when this is
    /// false.
    /// </summary>
    public bool inputBlocked => fader != null && fader.faderBlock.gameObject.activeSelf;
    public bool letterboxed => letterBox != null && letterBox.appearing;

    /// <summary>
    /// The lookup runs again whenever the cached object compares equal to null, which for a Unity
    /// object also covers a destroyed one. A fader in a newly loaded scene is therefore found and
    /// hooked once.
    /// </summary>
    private FadePanel fader {
        get {
            if( _fader == null ) {
                _fader = SceneUtils.objectOfType<FadePanel>();
                if( _fader != null ) {
                    _fader.faderBlock.onEnabledOrDisabled += updateMode;
                }
            }
            return _fader;
        }
    }
    private LetterBox letterBox {
        get {
            if( _letterBox == null ) {
                _letterBox = SceneObjectInstance<GUICanvasGlobalContainer>.instance.letterBox;
                if( _letterBox != null) {
                    _letterBox.onLetterboxChanged += updateMode;
                }
            }
            return _letterBox;
        }
    }

    /// <summary>
    /// Holds one entry per blockInput call that names a sender. Duplicates are kept, but
    /// unblockInput removes every copy of a sender at once.
    /// </summary>
    private readonly List<BlockSender> _blockSenders = new List<BlockSender>();

    public GameEffects(ILog log, IEventDispatcher eventDispatcher) {
        _log = log;
        _eventDispatcher = eventDispatcher;
        // Lifts a fade started by showFader before a scene load and releases its ScreenTransition
        // block once loading ends.
        _eventDispatcher.addEventListener( "SceneMapper.ScenesLoaded", x => hideFaders() );
    }

    public void showFader(bool simple, float? duration = null, Action onFadeIn = null, bool useLoadIcon = true) {
        // The block comes first so input stays blocked through the fade; hideFaders releases the
        // same sender.
        blockInput( true, sender: BlockSender.ScreenTransition );
        if( !exists( fader ) ) {
            // Without a fader the callback still runs at once, so callers waiting on the fade-in
            // are not left hanging.
            onFadeIn?.Invoke();
            return;
        }
        fader.faderScreen.fadeIn(simple ? FadeMode.Simple : FadeMode.Complex, duration ?? FaderDuration, onFadeIn, useLoadIcon);
    }
    public void hideFaders(float? duration = null, Action onFadeOut = null) {
        // An inactive fade screen has nothing to fade out, so the block is released and the
        // callback runs immediately.
        if( !exists( fader ) || !fader.faderScreen.gameObject.activeSelf) {
            unblockInput( sender: BlockSender.ScreenTransition );
            onFadeOut?.Invoke();
            return;
        }
        fader.faderScreen.fadeOut( time: duration ?? FaderDuration, onComplete: () => {
            unblockInput( sender: BlockSender.ScreenTransition );
            onFadeOut?.Invoke();
        } );
    }

    public void setFaderValue(float value) {
        // A value at or below Mathf.Epsilon releases the screen-transition block, even when no
        // fader exists.
        if( value <= Mathf.Epsilon) {
            unblockInput( sender: BlockSender.ScreenTransition );
        }
        if (!exists(fader)) {
            return;
        }
        fader.faderScreen.fadeMode = FadeMode.Simple;
        fader.faderScreen.setFade(value, false);
    }

    public void letterboxing( float time = 0.5f, bool showText = true, Action onComplete = null){
        if( !exists( letterBox ) ) {
            return;
        }
        letterBox.letterboxing( time, showText, onComplete );
    }
    public void unLetterboxing( float time = 0.5f, Action onComplete = null){
        if( !exists( letterBox ) ) {
            return;
        }
        letterBox.unLetterboxing( time, onComplete );
    }

    public void setLetterboxValue(float value) {
        if( !exists( letterBox ) ) {
            return;
        }
        letterBox.setLetterboxValue( value );
    }

    public void blockInput(bool silent = false, bool? activityIcon = null, BlockSender? sender = null) {
        _log.Log( LogTag, $"blocking input from: {sender}", true );

        // When the fader is missing nothing is recorded, so a later unblockInput for this sender
        // has nothing to remove.
        if( !exists( fader ) ) {
            return;
        }
        if( sender != null ) {
            _blockSenders.Add( sender.Value );
        }
        fader.blockInput( silent, activityIcon );
    }
    public void unblockInput(BlockSender? sender = null) {
        if( !inputBlocked ) {
            return;
        }

        if( sender != null ) {
            // Removes every copy: blocking twice as ScreenTransition and unblocking once frees
            // that sender entirely.
            _blockSenders.RemoveAll( item => item == sender.Value );
        }

        // Example: with blocks from senders A and B, unblocking A leaves B, so the fader stays
        // blocked until B is released. A null sender removes nothing and unblocks only if the list
        // is already empty.
        if( _blockSenders.Count == 0 ) {
            _log.Log( LogTag, $"unblocking input from: {sender}", true );
            fader.unblockInput();
        }else {
            _log.Log( LogTag, $"keeping block for: {_blockSenders.enumerableToString()}", true );
        }
    }
    public void unblockInputFromAll() {
        _blockSenders.Clear();
        unblockInput();
    }

    public void badConnection(bool show, string sender = null) {
        _log.LogFormat( LogTag, "{1} 'badConnection' for '{0}'", sender, show ? "Showing" : "Hiding" );

        // Checks for null directly rather than through exists, so a missing fader is not logged as
        // an error here.
        if( fader == null ) {
            return;
        }
        if( show ) {
            // Hides the activity indicator and moves the bad-connection indicator to the last
            // sibling so it draws above its sibling UI objects.
            fader.activityIndicator.SetActive( false );
            fader.badConnectionIndicator.transform.SetAsLastSibling();
        }
        fader.badConnectionIndicator.SetActive( show );
    }
    public void raiseForeground( Action onBackgroundClicked ){
        if( !exists( fader ) ) {
            return;
        }
        // Replaces any background click handler stored by an earlier call.
        fader.onBackgroundFaderClick = onBackgroundClicked;
        fader.faderBackground.SetActive( true );
    }
    public void unraiseForeground() {
        if( !exists( fader ) ) {
            return;
        }
        fader.faderBackground.SetActive( false );
    }

    /// <summary>
    /// Logs an error for a missing target unless silent is set; every caller here leaves silent
    /// false.
    /// </summary>
    private bool exists( UnityEngine.Object target, bool silent = false ) {
        bool res = target != null;
        if( !res && !silent ) {
            _log.LogError( LogTag, "target for effect not found" );
        }
        return res;
    }

    private void updateMode() {
        onModeChanged?.Invoke();
    }
}
