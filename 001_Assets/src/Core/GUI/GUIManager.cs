/*
 * Tracks which UI screens and dialogs are open and keeps rendering, time scale and HUD panels in
 * step with the topmost one. Screens form a stack of ScreenRef entries, and each entry owns its
 * own stack of dialogs, so dialogs opened over a screen belong to that screen. A screen change
 * runs in stages: it shows a fader, registers a per-name handler in _handlersMap, waits two frames
 * after unloading assets, and then asks the screen manager to push, replace or go back. The new
 * screen later calls registerScreen, which runs the waiting handlers to push and show it. Each
 * show, close or ready event of a window or screen calls checkUIMode, which works out the active
 * UIMode flags and applies blur, camera, pause, panels and labels.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Common;
using Core;
using GameGUI.Panels.Transition;
using static Game.SceneObjects;
using UnityEngine;

namespace GameGUI
{
    public class GUIManager : IGUIManager
    {
        /// <summary>
        /// Stack entry for one open screen, holding its dialogs, a one-shot callback for when the
        /// screen is shown again, and the time scale to restore after a pause.
        /// </summary>
        private class ScreenRef
        {
            /// <summary>
            /// Dialogs opened while this screen is on top, with the topmost at the list's end, as
            /// the onShow handler and screenPopped both read it.
            /// </summary>
            public LinkedList<IGUIDialog> dialogsStack = new LinkedList<IGUIDialog>();
            /// <summary>
            /// Held weakly, so instance can become null while the entry stays on the stack;
            /// toPreviousScreen then reloads the screen by name.
            /// </summary>
            private Platform.WeakReference<IGUIScreen> _screen;
            /// <summary>
            /// Set by onBeforeScreenLoad to show the hidden dialog again, and run once then cleared
            /// by invokeOnScreenLoaded.
            /// </summary>
            public Action onScreenLoaded;
            /// <summary>
            /// Null unless togglePause has paused this screen; holds the Time.timeScale in effect
            /// before the first pause so that repeated pauses don't overwrite it.
            /// </summary>
            public float? timeScaleSaved;

            public ScreenRef(IGUIScreen guiScreen)
            {
                screenName = guiScreen.name;
                instance = guiScreen;
            }

            public string screenName { get; private set; }

            public IGUIScreen instance
            {
                get { return _screen == null ? null : _screen.instance; }
                set { _screen = new Platform.WeakReference<IGUIScreen>(value); }
            }
        }

        #region IGUIManager

        /// <summary>
        /// Topmost dialog of the current stack. Entries that are no longer loaded are popped, and
        /// the getter calls itself until it finds a loaded dialog or the stack is empty, so reading
        /// this property changes the stack.
        /// </summary>
        public IGUIDialog currentWindow
        {
            get
            {
                var consideredStack = _currentWindowStack;

                if (consideredStack.Count > 0)
                {
                    var window = consideredStack.Peek();
                    if (window.isLoaded())
                        return window;

                    consideredStack.Pop();
                    return currentWindow;
                }
                return null;
            }
        }

        private ScreenRef getCurrentScreenRef()
        {
            return _screensStack.Count > 0 ? _screensStack.Peek() : null;
        }

        /// <summary>
        /// Can be null even while the stack is not empty, because the entry's instance is a weak
        /// reference.
        /// </summary>
        public IGUIScreen currentScreen
        {
            get { return _screensStack.Count > 0 ? _screensStack.Peek().instance : null; }
        }

        /// <summary>
        /// Names in the order of the screens stack, with null for any null entry.
        /// </summary>
        public List<string> screenNamesStack
        {
            get
            {
                return _screensStack
                    .Select(e => e == null ? null : e.screenName)
                    .ToList();
            }
        }

        public int screenStackSize
        {
            get { return _screensStack.Count; }
        }

        public int currentWindowStackSize
        {
            get { return _currentWindowStack.Count; }
        }

        /// <summary>
        /// While true, closing a dialog neither shows the dialog beneath it nor starts a queued
        /// one. registerScreen sets it back to false.
        /// </summary>
        public bool blockWindowQueue
        {
            get { return _blockWindowQueue; }
            set
            {
                if (_blockWindowQueue == value)
                    return;

                _blockWindowQueue = value;

                _log.LogFormat(LogTag, "blockWindowQueue changed to '{0}'", value);
            }
        }

        #endregion

        #region privateProps

        private const string LogTag = "GUIManager";

        private bool _blockWindowQueue;
        /// <summary>
        /// Open actions postponed by enqueueDialog because a dialog was already open. The onClosing
        /// handler runs them one at a time.
        /// </summary>
        private Queue<Action> _windowQueue = new Queue<Action>();

        private readonly IGUILoader _guiLoader;

        /// <summary>
        /// Dialog stack used when no screen is on the screens stack, for example before the first
        /// screen registers.
        /// </summary>
        private readonly LinkedList<IGUIDialog> _noScreenWindowStack = new LinkedList<IGUIDialog>();

        private LinkedList<ScreenRef> _screensStack = new LinkedList<ScreenRef>();
        /// <summary>
        /// Resolved on each read, so after a screen push or pop the same code works on the stack of
        /// the new top screen.
        /// </summary>
        private LinkedList<IGUIDialog> _currentWindowStack
        {
            get
            {
                var currentScreen = getCurrentScreenRef();
                return currentScreen == null ? _noScreenWindowStack : currentScreen.dialogsStack;
            }
        }

        private readonly ScreenManagement.IScreenManager _screenManager;

        private readonly Platform.IPlatformStuff _platform;
        private readonly IGameEffects _gameEffects;

        private readonly Core.IEventDispatcher _eventDispatcher;
        private readonly IHomeThreadHelper _homeThread;

        private readonly ILog _log;
        /// <summary>
        /// Set when a screen change starts, to drop further open or back requests. It is cleared
        /// once the load request has been scheduled, not when the new screen registers.
        /// </summary>
        private bool _waitForScreenChanged;
        /// <summary>
        /// Updated from the "one_element_interactive_lock" event, and only when that event carries
        /// a bool. While true, the back button is ignored.
        /// </summary>
        private bool _oneElementInteractiveLock;

        /// <summary>
        /// Last mode that checkUIMode applied. checkUIMode compares against it to skip repeated
        /// work.
        /// </summary>
        private UIMode _currentUIMode = UIMode.None;

        #endregion

        #region constructor

        public GUIManager(Platform.IPlatformStuff platform, IGUILoader guiLoader, IGameEffects gameEffects,
            Core.IEventDispatcher eventDispatcher, ILog log, IHomeThreadHelper homeThread,
            ScreenManagement.IScreenManager screenManager)
        {
            _platform = platform;
            _guiLoader = guiLoader;
            _gameEffects = gameEffects;
            _eventDispatcher = eventDispatcher;
            _log = log;
            _homeThread = homeThread;
            _screenManager = screenManager;

            // The refresh handlers re-apply the labels and panels for the current mode, or hide
            // them while letterboxed.
            _gameEffects.onModeChanged += onInterfaceRefresh;

            _eventDispatcher.addEventListener("interface_refresh", onInterfaceRefresh);

            _eventDispatcher.addEventListener("interface_uimodechanged", onInterfaceUIModeChanged);

            _eventDispatcher.addEventListener("one_element_interactive_lock", onOneElementInteractiveLock);
            _eventDispatcher.addEventListener("back_button_pressed", onBackButtonPressed);
        }

        #endregion

        public event Action onBeforeScreenOpening;
        public event Action onAfterScreenOpened;

        #region Public

        /// <summary>
        /// Closes all dialogs, those without a screen first and then each screen's, from top to
        /// bottom, and then drops all stacks, queued dialogs and pending screen handlers. Screens
        /// themselves are not closed.
        /// </summary>
        public void reset()
        {
            // The arrays are copies, because closing a dialog fires onClosing, which removes it
            // from the live stack during the loop.
            var currentScreenNoWindowsStack = _noScreenWindowStack.ToArray();

            for (int i = currentScreenNoWindowsStack.Length - 1; i >= 0; i--)
            {
                if (currentScreenNoWindowsStack[i].isLoaded())
                    currentScreenNoWindowsStack[i].close(true, true);
            }

            foreach (var screen in _screensStack)
            {
                if (screen == null || screen.dialogsStack == null)
                    continue;

                var currentScreenWindowsStack = screen.dialogsStack.ToArray();

                for (int i = currentScreenWindowsStack.Length - 1; i >= 0; i--)
                {
                    if (currentScreenWindowsStack[i] == null)
                        continue;

                    if (currentScreenWindowsStack[i].isLoaded())
                        currentScreenWindowsStack[i].close(true, true);
                }
            }

            // Clearing happens after the closes, because those closes can still run queued actions
            // through the onClosing handler.
            _windowQueue.Clear();
            _screensStack.Clear();
            _noScreenWindowStack.Clear();
            _handlersMap.Clear();
            _currentUIMode = UIMode.None;

            _waitForScreenChanged = false;
            blockWindowQueue = false;

            logCurrentWindow();
        }

        public bool isGameOnPause()
        {
            return ((UIMode) _currentUIMode).checkFlag(UIMode.Pause);
        }

        /// <summary>
        /// With no dialog open the action runs at once. Otherwise it waits until closing the last
        /// dialog leaves the stack empty and the queue is not blocked.
        /// </summary>
        public void enqueueDialog(Action openAction)
        {
            if (currentWindow == null)
            {
                openAction();
                return;
            }

            _windowQueue.Enqueue(openAction);
        }

        /// <summary>
        /// Loads a dialog, puts it on the current stack before it is shown, and wires its show,
        /// ready and close events to the stack, the queue and the UI mode.
        /// </summary>
        public T loadWindow<T>() where T : class, IGUIDialog
        {
            T window = _guiLoader.loadDialog<T>();

            _currentWindowStack.Push(window);

            window.onShow += thisWindow =>
            {
                if (thisWindow.hidePrevious)
                {
                    // The dialog below the newest one is the node before Last. With hidePrevious
                    // it is hidden, not closed, so it stays on the stack and can be shown again by
                    // checkShowStack.
                    var prevWindow =
                        (this._currentWindowStack.Last == null || this._currentWindowStack.Last.Previous == null)
                            ? null
                            : this._currentWindowStack.Last.Previous.Value;

                    if (prevWindow != null && prevWindow.isLoaded())
                        prevWindow.hide();

                    checkUIMode();
                }

                _eventDispatcher.executeEventImmediately("dialog_showed", thisWindow.name);
                logCurrentWindow();
            };

            window.onReady += thisWindow => 
            {
                _eventDispatcher.executeEventImmediately("dialog_ready", thisWindow.name);
            };

            // Removes the dialog from the stack, then moves on in order: nothing if the queue is
            // blocked, else show the dialog that is now on top, else start one queued dialog, else
            // raise "no_dialogs_opened".
            window.onClosing += thisWindow =>
            {
                if (_currentWindowStack.Count == 0)
                {
                    _log.LogErrorFormat(LogTag,
                        "no windows on stack when closing '{0}', this is unexpected...",
                        window.name);
                    return;
                }

                _log.LogFormat(LogTag, "closing window '{0}'", window.name);

                _eventDispatcher.executeEvent("dialog_closed", window.name);

                // A dialog can already be gone from the current stack, for example after a screen
                // change switched which stack is current or after reset cleared it. Then the stack
                // and the queue are left alone.
                if (!_currentWindowStack.Contains(window))
                {
                    _log.LogFormat(LogTag,
                        "current stack doesn't contain '{0}' window. I ain't do nothing then'",
                        window.name);
                    return;
                }

                _currentWindowStack.Remove(thisWindow);

                if (blockWindowQueue || checkShowStack() || checkShowQueue())
                    return;

                _eventDispatcher.executeEvent("no_dialogs_opened", null);
            };

            // The mode is checked again after the close finishes, so it follows whichever dialog
            // or screen is now on top.
            window.onClosed += _ => { checkUIMode(); };

            // Dialogs marked for cleanup also unload unused assets once they are closed.
            if (window.isCleanup)
                window.onClosed += _ => _platform.unloadUnusedAssets(false);

            return window;
        }

        /// <summary>
        /// Only dialogs from the current stack that are still loaded, matched by runtime type.
        /// </summary>
        public List<T> getAllWindows<T>() where T : class, IGUIDialog
        {
            var res = new List<T>();

            _currentWindowStack.ForEach(e =>
            {
                if (e is T && e.isLoaded())
                    res.Add(e as T);
            });
            return res;
        }

        /// <summary>
        /// Passed to raiseForeground for dialogs in Background mode. It closes the top dialog only
        /// if it is loaded, its safe timer allows it, and it is not modal.
        /// </summary>
        private void closingQueue()
        {
            IGUIDialog currentDialog = currentWindow;

            if (currentDialog != null && 
                currentDialog.isLoaded() && 
                currentDialog.safeTimer.isSafe && 
                !currentDialog.isModal)
            {
                currentDialog.close();
            }
        }

        /// <summary>
        /// Shows the dialog that is now on top, which may have been hidden by hidePrevious, and
        /// reports whether one existed.
        /// </summary>
        private bool checkShowStack()
        {
            var currentDialog = currentWindow;
            if (currentDialog != null)
            {
                currentDialog.show();
                _eventDispatcher.executeEventImmediately("dialog_showed", currentDialog.name);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Runs exactly one queued open action. The rest wait for the next close.
        /// </summary>
        private bool checkShowQueue()
        {
            if (_windowQueue.Count > 0)
            {
                _windowQueue.Dequeue()();
                return true;
            }

            return false;
        }

        /// <summary>
        /// Reading currentWindow here also prunes unloaded dialogs from the current stack, even
        /// though it runs as logging.
        /// </summary>
        private void logCurrentWindow()
        {
            if (_log.mute)
                return;

            if (_noScreenWindowStack.Count > 0)
                _log.LogFormat(LogTag,
                    "[ATTENTION] _noScreenWindowStack is not empty and contains: '{0}'. Be sure this is neccessary.",
                    _noScreenWindowStack.enumerableToString(item => item.isLoaded() ? item.name : "-destroyed-"));

            IGUIDialog currentWindow = this.currentWindow;

            _log.LogFormat(LogTag, "current window changed to '{0}', current stack: '{1}' on '{2}'",
                currentWindow == null ? "none" : currentWindow.name,
                _currentWindowStack.enumerableToString(
                    item => item.isLoaded() ? item.name : "-destroyed-"),
                _screensStack.Count > 0 ? _screensStack.Peek().screenName : "_noScreenWindowStack");
        }

        /// <summary>
        /// Opens the screen named after T, behind a fader. If that screen is already on top, it is
        /// replaced instead of pushed, so the stack does not gain a duplicate.
        /// </summary>
        public void openScreen<T>(string condition = "", Action<T> onCreated = null) where T : class, IGUIScreen
        {
            if (_waitForScreenChanged)
                return;

            var screenName = typeof (T).Name;
            _waitForScreenChanged = true;

            // The last argument is true when the screen manager reports the target's environment
            // is not loaded yet.
            _gameEffects.showFader(isSimpleFader(screenName), null, () =>
                {
                    // Checked inside the fader callback, so it compares against the screen on top
                    // at that later moment.
                    if (currentScreen != null && currentScreen.name == screenName)
                    {
                        alterCurrentScreen(screenName, condition, onCreated);
                    }
                    else if (onCreated != null)
                    {
                        openNewScreen(screenName, condition, result => onCreated(result as T));
                    }
                    else
                    {
                        openNewScreen(screenName, condition, null);
                    }
                },
                noBleak: !_screenManager.checkScreenEnvironmentLoaded(screenName));
        }

        /// <summary>
        /// With ignoreWaitForScreenChanged the call goes ahead even during a screen change, and it
        /// always pushes, even when the same screen is already on top.
        /// </summary>
        public void openScreen(string screenName, string condition = "", bool ignoreWaitForScreenChanged = false)
        {
            if (!ignoreWaitForScreenChanged && _waitForScreenChanged)
                return;

            _waitForScreenChanged = true;

            _gameEffects.showFader(isSimpleFader(screenName), null, () =>
            {
                openNewScreen(screenName, condition, null);
            }, noBleak:!_screenManager.checkScreenEnvironmentLoaded(screenName));
        }

        /// <summary>
        /// The "open_prev_screen" event is sent right away, whether or not the overload below
        /// returned early.
        /// </summary>
        public void openPreviousScreen()
        {
            openPreviousScreen(null);

            _eventDispatcher.executeEvent("open_prev_screen", null);
        }

        /// <summary>
        /// Goes back at least one screen, and further past any screens whose names are in
        /// skipScreens, behind a fader.
        /// </summary>
        public void openPreviousScreen(string[] skipScreens)
        {
            if (_waitForScreenChanged)
                return;

            _log.Log(LogTag, "openPreviousScreen");

            // With one screen left there is nothing to go back to, so the call is refused with an
            // error log.
            if (_screensStack.Count == 1)
            {
                _log.LogError(LogTag, "You are trying to close the last screen in stack!");
                return;
            }

            _waitForScreenChanged = true;

            _gameEffects.showFader(true, null, () => { toPreviousScreen(skipScreens); },
                noBleak: !_screenManager.checkScreenEnvironmentLoaded(getPreviousScreenName()));
        }

        /// <summary>
        /// Name of the screen below the top one. A copy is popped so that the real stack is
        /// untouched.
        /// </summary>
        private string getPreviousScreenName()
        {
            if (_screensStack.Count == 1)
                return null;

            var screenStack = new LinkedList<ScreenRef>(_screensStack);
            screenStack.Pop();
            var screen = screenStack.Peek();
            var res = screen.screenName;
            screenStack.Clear();
            screenStack = null;

            return res;
        }

        /// <summary>
        /// Called when a screen instance is ready. If a screen change is waiting for this name, its
        /// handlers push and show the screen. Otherwise the screen is taken as a new root.
        /// </summary>
        public void registerScreen(IGUIScreen guiScreen)
        {
            blockWindowQueue = false;
            List<Action<IGUIScreen>> list;

            // Handlers are removed after they run, so a later registration with the same name
            // becomes a root screen unless a new change registered again.
            if (_handlersMap.TryGetValue(guiScreen.name, out list))
            {
                foreach (var action in list)
                    action(guiScreen);

                _handlersMap.Remove(guiScreen.name);

                if (onAfterScreenOpened != null)
                    onAfterScreenOpened();

                return;
            }

            // A root screen clears the screens stack before it is pushed, so it becomes the only
            // entry.
            onRootScreenLoadedHandler(guiScreen);
        }

        /// <summary>
        /// Only screen entries are removed. Their dialog stacks go with them, and _handlersMap and
        /// the no-screen stack are kept.
        /// </summary>
        public void clearScreenStack()
        {
            _screensStack.Clear();
        }

        #endregion

        #region Private

        /// <summary>
        /// Pops screens, then shows the new top screen directly if its instance is still alive, or
        /// asks the screen manager to go back and reloads it.
        /// </summary>
        private void toPreviousScreen(string[] skipScreens)
        {
            if (onBeforeScreenOpening != null)
                onBeforeScreenOpening();

            // The count is passed to goBack so the screen manager steps back as many screens as
            // this stack lost.
            var poppedCount = popScreens(skipScreens);

            var scr = getCurrentScreenRef();

            // If no entry is left, the flag and faders are reset and nothing is shown.
            if (scr == null)
            {
                _waitForScreenChanged = false;
                _gameEffects.hideFaders();
                return;
            }

            _platform.unloadUnusedAssets(false);

            var scrInstance = scr.instance;

            _waitForScreenChanged = false;

            // A live instance is shown at once. A collected one is rebuilt after two frames of
            // cleanup, and either way onScreenLoaded runs afterward to restore a dialog hidden by
            // onBeforeScreenLoad.
            if (scrInstance != null)
            {
                scrInstance.show();
                invokeOnScreenLoaded(scr);
            }
            else
                continueAfterCleanup(() =>
                {
                    reloadScreen(scr, poppedCount, () => { invokeOnScreenLoaded(scr); });
                });
        }

        /// <summary>
        /// One-shot, so the restore only happens on the first return to this screen.
        /// </summary>
        private static void invokeOnScreenLoaded(ScreenRef screen)
        {
            if (screen.onScreenLoaded == null)
                return;

            screen.onScreenLoaded();
            screen.onScreenLoaded = null;
        }

        /// <summary>
        /// The handler is registered before the request is made, so registerScreen finds it when
        /// the screen manager brings the screen in.
        /// </summary>
        private void openNewScreen(string screenName, string condition, Action<IGUIScreen> onCreated)
        {
            _log.Log(LogTag, "Open screen: " + screenName);

            waitForScreen(screenName, screen =>
            {
                onScreenLoadedHandler(screen);
                if (onCreated != null)
                    onCreated(screen);
            });
            // Closes the outgoing screen and hides its top dialog while its entry stays on the
            // stack for a later return.
            onBeforeScreenLoad();

            continueAfterCleanup(() =>
            {
                _screenManager.pushScreen(screenName, condition);
            });

            // Runs right away, before the deferred pushScreen, so a new open request can be
            // accepted while the screen is still loading.
            _waitForScreenChanged = false;
        }

        /// <summary>
        /// Used when the target is already on top. The current entry is popped and the screen
        /// manager replaces the screen in place, so the stack size stays the same once the new
        /// instance registers.
        /// </summary>
        private void alterCurrentScreen<T>(string screenName, string condition, Action<T> onCreated) where T : class, IGUIScreen
        {
            _log.Log(LogTag, "alter current screen with " + screenName);

            if (onBeforeScreenOpening != null)
                onBeforeScreenOpening();

            screenPopped();

            waitForScreen(screenName,
                screen =>
                {
                    onScreenLoadedHandler(screen);
                    if (onCreated != null)
                        onCreated(screen as T);
                });

            continueAfterCleanup(() => { _screenManager.replaceScreen(screenName, condition); });

            _waitForScreenChanged = false;
        }

        /// <summary>
        /// Pops the top screen, then keeps popping while the new top's name matches one in
        /// skipScreens. With a stack A, B, C (C on top) and skip list B, it pops C, then B, stops
        /// at A and returns 2.
        /// </summary>
        private int popScreens(string[] skipScreens)
        {
            var numScreensPopped = 0;
            bool screenSkipped;
            do
            {
                var res = screenPopped();
                if (res)
                    numScreensPopped++;

                var currentScreen = getCurrentScreenRef();

                screenSkipped = res && skipScreens != null && currentScreen != null && skipScreens.has(name => currentScreen.screenName == name);
            } while (screenSkipped);

            return numScreensPopped;
        }

        /// <summary>
        /// Returns false only when the stack is empty. Otherwise it force-closes the screen's
        /// dialogs, closes the screen and removes its entry.
        /// </summary>
        private bool screenPopped()
        {
            var currentScreen = getCurrentScreenRef();

            if (currentScreen == null)
                return false;

            // Each close fires onClosing, which removes the node while this screen is still
            // current. Nodes that are null or unloaded are removed here, so the loop keeps making
            // progress.
            while (currentScreen.dialogsStack.Count > 0)
            {
                var dialogsNode = currentScreen.dialogsStack.Last;
                if (dialogsNode.Value != null && dialogsNode.Value.isLoaded())
                    dialogsNode.Value.close(force: true, withAnimation: false);
                else
                    currentScreen.dialogsStack.RemoveLast();
            }

            var screenName = currentScreen.screenName;

            // Reads the instance through the weak reference, so a collected screen is just dropped
            // from the stack.
            if (this.currentScreen != null)
                this.currentScreen.close();

            _screensStack.Pop();

            _log.LogFormat(LogTag, "Screen {0} popped. Stack size: {1}", screenName, _screensStack.Count);

            return true;
        }

        private void screenPush(IGUIScreen guiScreen)
        {
            var scr = new ScreenRef(guiScreen);
            _screensStack.Push(scr);

            _log.LogFormat(LogTag, "Screen {0} pushed. Stack size: {1}", guiScreen.name, _screensStack.Count);
        }

        /// <summary>
        /// The handler assigns the new instance to the existing entry instead of pushing one, so
        /// the entry keeps its dialogs and saved time scale.
        /// </summary>
        private void reloadScreen(ScreenRef screen, int poppedCount, Action onDone)
        {
            waitForScreen(screen.screenName, guiScreen =>
            {
                screen.instance = guiScreen;
                initScreen(guiScreen);
                guiScreen.show();

                if (onDone != null)
                    onDone();
            });

            _screenManager.goBack(poppedCount);
        }

        private void onRootScreenLoadedHandler(IGUIScreen guiScreen)
        {
            _screensStack.Clear();
            onScreenLoadedHandler(guiScreen);
        }

        /// <summary>
        /// Wires ready and close events first, then pushes the entry and shows the screen, so the
        /// onReady mode check sees the new screen on top.
        /// </summary>
        private void onScreenLoadedHandler(IGUIScreen guiScreen)
        {
            initScreen(guiScreen);

            screenPush(guiScreen);

            guiScreen.show();
        }

        /// <summary>
        /// Runs before a new screen is pushed. If the old screen is alive, it is closed and its top
        /// dialog is hidden, with a callback to set the mode to Pause and show the dialog again
        /// when this screen becomes current.
        /// </summary>
        private void onBeforeScreenLoad()
        {
            if (onBeforeScreenOpening != null)
                onBeforeScreenOpening();

            if (_screensStack.Count == 0)
                return;

            var currentScreen = _screensStack.Peek();
            if (currentScreen.instance != null)
            {
                currentScreen.instance.close();

                IGUIDialog window = currentWindow;

                if (window.isLoaded())
                {
                    window.hide();
                    currentScreen.onScreenLoaded = () =>
                    {
                        _currentUIMode = UIMode.Pause;
                        if (window.isLoaded())
                            window.show();
                    };
                }
            }
        }

        /// <summary>
        /// Runs onDone on the home thread after unloading unused assets and waiting two frames.
        /// </summary>
        private void continueAfterCleanup(Action onDone)
        {
            _homeThread.executeCoroutine(continueAfterCleanupCoroutine(onDone));
        }

        private IEnumerator continueAfterCleanupCoroutine(Action onDone)
        {
            _platform.unloadUnusedAssets(false);
            yield return null;
            yield return null;

            onDone();
        }

        /// <summary>
        /// Callbacks waiting for a screen to register, keyed by screen name. Several callbacks for
        /// one name run in the order they were added.
        /// </summary>
        private Dictionary<string, List<Action<IGUIScreen>>> _handlersMap = new Dictionary<string, List<Action<IGUIScreen>>>();

        private void waitForScreen(string screenName, Action<IGUIScreen> onDone)
        {
            List<Action<IGUIScreen>> list;
            if (_handlersMap.TryGetValue(screenName, out list))
            {
                list.Add(onDone);
            }
            else
            {
                _handlersMap.Add(screenName, new List<Action<IGUIScreen>> { onDone });
            }
        }

        /// <summary>
        /// When the screen reports ready, faders are hidden and the UI mode is taken from it.
        /// </summary>
        private void initScreen(IGUIScreen guiScreen)
        {
            guiScreen.onReady += scr =>
            {
                _gameEffects.hideFaders();

                _eventDispatcher.executeEventImmediately("screen_ready", scr.name);
                checkUIMode();
            };

            guiScreen.onClose += scr =>
            {
                _eventDispatcher.executeEventImmediately("screen_closed", scr.name);
            };
        }

        /// <summary>
        /// Missions and the global map get a false first argument to showFader, and every other
        /// screen gets true.
        /// </summary>
        private bool isSimpleFader(string screenName)
        {
            return !screenName.isMission() && screenName != "GlobalMapScreen";
        }

        private void onOneElementInteractiveLock(object isLocked)
        {
            if (isLocked is bool)
                _oneElementInteractiveLock = (bool) isLocked;
        }

        /// <summary>
        /// Ignored during a screen change, while input is blocked, or while the single-element lock
        /// is on. Otherwise the top dialog, or the screen if none is open, handles it.
        /// </summary>
        private void onBackButtonPressed(object a)
        {
            if (_waitForScreenChanged)
                return;

            if (_gameEffects.inputBlocked)
                return;

            if (_oneElementInteractiveLock)
                return;

            if (currentWindow != null)
            {
                currentWindow.onBackButton();
            }
            else if (currentScreen != null)
            {
                currentScreen.onBackButton();
            }
        }

        #endregion

        #region UIMode and other stuff

        private void onInterfaceRefresh(object obj)
        {
            onInterfaceRefresh();
        }

        private void onInterfaceUIModeChanged(object obj)
        {
            checkUIMode();
        }

        /// <summary>
        /// While letterboxed, labels and all panels are hidden whatever the mode. Otherwise both
        /// follow the current mode.
        /// </summary>
        private void onInterfaceRefresh()
        {
            if (_gameEffects.letterboxed)
            {
                toggleLabels(false);
                togglePanels(UIMode.None);
            }
            else
            {
                toggleLabels(((UIMode) _currentUIMode).checkFlag(UIMode.Ship));
                togglePanels(_currentUIMode);
            }
        }

        /// <summary>
        /// The mode comes from the top dialog, or the top screen if no dialog is open, or None.
        /// Foreground raising follows the dialog's Background flag even with no screen, and the
        /// effects are applied only when a screen exists and the mode changed.
        /// </summary>
        private void checkUIMode()
        {
            UIMode mode = UIMode.None;
            string viewName = string.Empty;

            var currentDialog = currentWindow;
            var currentScr = currentScreen;

            if (currentDialog != null)
            {
                mode = currentDialog.uiMode;
                viewName = currentDialog.name;
            }
            else if (currentScr != null)
            {
                mode = currentScr.uiMode;
                viewName = currentScr.name;
            }


            // A Background dialog raises the foreground with closingQueue as the callback, so that
            // action can close the dialog.
            var inBackMode = currentDialog != null && ((UIMode) currentDialog.uiMode).checkFlag(UIMode.Background);

            if (inBackMode)
                _gameEffects.raiseForeground(closingQueue);
            else _gameEffects.unraiseForeground();

            if (_screensStack.Count == 0)
            {
                _log.Log(LogTag, "checkUIMode(): no screen available, aborting");
                return;
            }

            // Because of this check, togglePanels and the On/Off effects run only when the mode
            // changes.
            if (_currentUIMode == mode)
            {
                _log.LogFormat(LogLevels.Debug, LogTag, "UIMode type '{0}' not changed, skipping...", mode);
                return;
            }

            _currentUIMode = mode;

            togglePanels(mode);

            var currentScreenRef = _screensStack.Peek();
            if (_currentUIMode == UIMode.None)
            {
                UIModeOff(currentScreenRef);

                _log.Log(LogTag, "UIMode [Off]");
            }
            else
            {
                UIModeOn(currentScreenRef, currentDialog, mode);

                _log.LogFormat(LogTag, "UIMode [On]: '{0}' for '{1}'", mode, viewName);
            }
        }

        /// <summary>
        /// Applies each flag of the mode on its own: blur with the dialog's settings, main camera,
        /// pause and ship labels.
        /// </summary>
        private void UIModeOn(ScreenRef currentScreenRef, IGUIDialog currentDialog, UIMode mode)
        {
            if (_screensStack.Count == 0)
            {
                _log.Log(LogTag, "UIModeOn: no current screen known");
                return;
            }

            var imageEffects = SceneObjectInstance<ImageEffects>.instance;

            BlurSettings blurSettings = currentDialog != null ? currentDialog.blurSettings : null;

            toggleBlur(imageEffects, blurSettings, mode.checkFlag(UIMode.Blur));
            toggleMainCamera(imageEffects, !mode.checkFlag(UIMode.CameraOff));
            // A screen whose own mode has Not_Pause_On_Screen is never paused by a dialog's Pause
            // flag.
            togglePause(currentScreenRef, mode.checkFlag(UIMode.Pause) &&
                                          currentScreenRef.instance != null &&
                                          !currentScreenRef.instance.uiMode.checkFlag(UIMode.Not_Pause_On_Screen));
            toggleLabels(!_gameEffects.letterboxed && mode.checkFlag(UIMode.Ship));
        }

        /// <summary>
        /// Returns to the base state: no blur override, camera on, time scale restored, labels
        /// shown unless letterboxed.
        /// </summary>
        private void UIModeOff(ScreenRef currentScreenRef)
        {
            if (_screensStack.Count == 0)
            {
                _log.Log(LogTag, "UIModeOff: no current screen known");
                return;
            }

            var imageEffects = SceneObjectInstance<ImageEffects>.instance;

            toggleBlur(imageEffects, null, false);
            toggleMainCamera(imageEffects, true);
            togglePause(currentScreenRef, false);
            toggleLabels(!_gameEffects.letterboxed);
        }

        #region GUI controls wowoz

        /// <summary>
        /// Blur is only set when the dialog supplies settings. Without them the current override
        /// stays and an error is logged.
        /// </summary>
        private void toggleBlur(ImageEffects imageEffects, BlurSettings blurSettings, bool blurred)
        {
            if (imageEffects == null)
                return;

            if (blurred)
            {
                if (blurSettings == null)
                {
                    _log.LogError(LogTag, "empty blurSettings in toggleBlur()");
                    return;
                }

                imageEffects.dofOverride = blurSettings;
            }
            else
            {
                imageEffects.dofOverride = null;
            }
        }

        private static void toggleMainCamera(ImageEffects imageEffects, bool enabled)
        {
            if (imageEffects != null)
                imageEffects.mainCameraEnabled = enabled;
        }

        /// <summary>
        /// Pausing sets Time.timeScale to 0.001, and resuming restores the saved value or 1. For
        /// example, with a scale of 1.5, pausing saves 1.5 and resuming restores 1.5 and clears the
        /// saved value.
        /// </summary>
        private void togglePause(ScreenRef currentScreenRef, bool paused)
        {
            if (paused)
            {
                if (currentScreenRef.timeScaleSaved == null)
                    currentScreenRef.timeScaleSaved = Time.timeScale;

                Time.timeScale = 0.001f;
            }
            else if (!paused)
            {
                Time.timeScale = currentScreenRef.timeScaleSaved == null ? 1f : currentScreenRef.timeScaleSaved.Value;
                currentScreenRef.timeScaleSaved = null;
            }
        }

        /// <summary>
        /// Shows or hides each HUD element by its own mode flag, and hides them all while
        /// letterboxed. Elements that are not in the scene are skipped.
        /// </summary>
        private void togglePanels(UIMode uiMode)
        {
            var letterboxed = _gameEffects.letterboxed;

            TransitionPanel transitionPanel = SceneObjectInstance<TransitionPanel>.instance;

            if (transitionPanel != null)
            {
                if (!letterboxed && ((UIMode) uiMode).checkFlag(UIMode.Bottom_Transition))
                    transitionPanel.show();
                else
                    transitionPanel.hide();
            }

            ShipBattlePanel shipBattlePanel = SceneObjectInstance<ShipBattlePanel>.instance;
            if (shipBattlePanel != null && shipBattlePanel.mainPanel)
            {
                if (!letterboxed && ((UIMode) uiMode).checkFlag(UIMode.ShipBattle_Panel))
                    shipBattlePanel.gameObject.SetActive(true);
                else
                    shipBattlePanel.gameObject.SetActive(false);
            }


            RectTransform shipBattleState = ShipBattleState.instance;
            if (shipBattleState != null)
            {
                var cg = shipBattleState.GetComponent<CanvasGroup>();
                cg.alpha = !letterboxed && ((UIMode) uiMode).checkFlag(UIMode.ShipBattle_Panel) ? 1 : 0;
            }

            RectTransform sideButtonsGroup = SideButtonsGroup.instance;
            if (sideButtonsGroup != null)
                sideButtonsGroup.gameObject.SetActive(!letterboxed &&
                                                      ((UIMode) uiMode).checkFlag(UIMode.Global_Buttons));

            StatsPanel statsPanel = Game.SceneObjects.StatsPanel.instance;
            if (statsPanel != null)
            {
                statsPanel.gameObject.SetActive(true);

                // While letterboxed, the method ends here after hiding the profile, map and
                // currency parts of the stats panel.
                if (letterboxed)
                {
                    statsPanel.profileVisible = statsPanel.globalmapVisible = statsPanel.currencyVisible = false;
                    return;
                }

                statsPanel.profileVisible = uiMode.checkFlag(UIMode.Top_Experience);
                statsPanel.globalmapVisible = uiMode.checkFlag(UIMode.Top_ToGlobalMap);
                statsPanel.currencyVisible = uiMode.checkFlag(UIMode.Top_Currency);
                statsPanel.offersVisible = uiMode.checkFlag(UIMode.Offers);
            }
        }

        /// <summary>
        /// Shows or hides the labels container, if one exists in the scene.
        /// </summary>
        private void toggleLabels(bool enabled)
        {
            RectTransform labelsContainer = LabelsContainer.instance;
            if (labelsContainer != null)
                labelsContainer.gameObject.SetActive(enabled);
        }

        #endregion

        #endregion
    }
}
