/*
 * Decides which screen touch drives the on-screen joystick and forwards that touch to
 * JoystickHandler. Each Update snapshots up to five touches into TouchInfo entries, or fakes one
 * from the left mouse button when touch isn't supported. It then follows the finger that owns the
 * joystick. A new owner may claim it with a touch that begins in the lower-left screen area, and
 * the joystick is moved under that touch. Nothing is processed while paused, and press and drag
 * are ignored while the game isn't running.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class JoystickPlacer : MonoBehaviour
{
    private GameObject _joystick;
    private JoystickHandler _joystickHandler;
    
    private const int _maxTrackedTouches = 5;
    private TouchInfo _touchInfo;
    /// <summary>
    /// Holds the finger id of the touch driving the joystick.
    /// </summary>
    private int _touchId; // -1 if not on joystick

    private Vector2 _lastTouchPosition;
    private TouchInfo[] _touches;

    void Start()
    {
        _joystick = GameObject.Find("Joystick");
        _joystickHandler = _joystick.GetComponent<JoystickHandler>();
        _touchId = -1;
        _touches = new TouchInfo[_maxTrackedTouches];
        
        uiCamera = LevelController.Instance.uiCamera;
        
        ConsoleCommandManager.RegisterConsoleCommand("joy",joystickOnOff, "Hides or Shows the D-pad");
    }

    void Update()
    {

        #region touchDetection
        if (LevelController.Instance.pauseScreen.isPaused())
            return;

        // discard old data
        for (var i = 0; i < _touches.Length; i++)
        {
            // Entries left from the last frame are marked stale, and only touches rebuilt below
            // are flagged as updated again.
            _touches[i].updated = false;
        }

        int trackedTouchCount = 0;
        for(var i = 0; i < Input.touchCount && i < _maxTrackedTouches; i++)
        {
            var t = Input.GetTouch(i);
            _touches[trackedTouchCount++] = new TouchInfo(t.position, t.fingerId, t.phase);
            // When the owning finger ends, the joystick is released at once using its last seen
            // position.
            if (_touchId >= 0 && t.fingerId == _touchId && t.phase == TouchPhase.Ended)
            {
                OnPointerUp(_lastTouchPosition);
                _touchId = -1;
            }

        }

        // try to inject mouse input
        if(!Input.touchSupported && trackedTouchCount == 0)
        {
            // These checks run in order, so a press frame overrides the held state and a release
            // frame reports Ended.
            if (Input.GetMouseButton(0))
            {
                _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Moved);
                trackedTouchCount = 1;
            }

            if (Input.GetMouseButtonDown(0))
            {
                _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Began);
                trackedTouchCount = 1;
            }

            if (Input.GetMouseButtonUp(0))
            {
                _touches[0] = new TouchInfo(Input.mousePosition, 0, TouchPhase.Ended);
                trackedTouchCount = 1;
            }
        }
        
        // check if someone is on joystick
        if (_touchId >= 0)
        {
            // The flag is cleared before searching, so it stays false when the owning finger isn't
            // among this frame's touches.
            _touchInfo.updated = false;

            for(var i = 0; i < trackedTouchCount; i++)
            {
                if(_touches[i].id == _touchId)
                {
                    _touchInfo = _touches[i];
                    break;
                }
            }

            if (_touchInfo.updated)
            {
                _lastTouchPosition = _touchInfo.position;

                if(_touchInfo.phase == TouchPhase.Moved)
                {
                    OnDrag(_touchInfo.position);
                }
                else if(_touchInfo.phase == TouchPhase.Ended)
                {
                    OnPointerUp(_touchInfo.position);
                }
            }
            else
            {
                // The owning finger vanished without an Ended phase, so the joystick is released
                // at its last known position.
                OnPointerUp(_lastTouchPosition);
                _touchId = -1;
            }
        }

        // no one on suitable poition
        if (_touchId < 0)
        {
            // The claim area is the left 28% of the width when a safe-area adjustment is needed
            // and 33% otherwise, in both cases limited to the bottom half. For example, on a 1920
            // by 1080 screen without adjustment a touch must begin at x below 633.6 and y below
            // 540.
            var screenRatio =SafeAreaHelper.ScreenHelper.IsAnyAdjustmentNeeded?0.28f:0.33f;
            var placementXThreshold = Screen.width *screenRatio; // left part of screen is left for move
            for (var i = 0; i < trackedTouchCount; i++)
            {
                var t = _touches[i];
                if(t.position.x < placementXThreshold && t.position.y < Screen.height * .5f) 
                {
                    
                    if (t.phase == TouchPhase.Began)
                    {
                        // Only a touch in its Began phase can claim the joystick, so a finger
                        // sliding in from elsewhere never takes it.
                        _touchId = t.id;
                        OnPointerDown(t.position);
                    }
                }
            }
        }
        #endregion
    }

    void OnDrag(Vector2 pointerPosition)
    {
        if (LevelController.Instance != null && !LevelController.Instance.gameRunning)
        {
            return;
        }

        _joystickHandler.OnDrag(pointerPosition);
    }
    
    void OnPointerDown(Vector2 pointerPosition)
    {
        if (LevelController.Instance != null && !LevelController.Instance.gameRunning)
        {
            return;
        }

        Vector2 localPosition;
        RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(),
                                                                pointerPosition, uiCamera, out localPosition);
        RectTransform joystickRT = _joystick.GetComponent<RectTransform> ();
        joystickRT.localPosition = localPosition;
        // The joystick is clamped to at least half its size from its anchor on each axis. 9999
        // serves only as a large upper bound.
        joystickRT.anchoredPosition = new Vector2(Mathf.Clamp(joystickRT.anchoredPosition.x, joystickRT.sizeDelta.x * .5f, 9999), Mathf.Clamp(joystickRT.anchoredPosition.y, joystickRT.sizeDelta.y * .5f, 9999));
        _joystickHandler.OnPointerDown(pointerPosition);
    }
    
    void OnPointerUp(Vector2 pointerPosition)
    {
        _joystickHandler.OnPointerUp(pointerPosition);
    }
    
    private void OnApplicationFocus(bool hasFocus)
    {
        if (hasFocus && _touchId >= 0)
        {
            if (_joystickHandler != null)
            {
                // Returning focus drops any held joystick and frees the claim, so the next touch
                // starts fresh.
                _joystickHandler.OnPointerUp(Vector2.zero);
            }
            _touchId = -1;
        }
    }



    Camera uiCamera;


    private void joystickOnOff(string args)
    {
        // isEnabled starts as true and is passed by reference to the argument parser. It then
        // shows or hides every Image under the joystick.
        bool isEnabled = true;
        ConsoleManager.getBoolFromArgs(args, ref isEnabled);
        var imageObjects = _joystick.GetComponentsInChildren<UnityEngine.UI.Image>();

        for (int i = 0; i < imageObjects.Length; i++)
        {
            imageObjects[i].enabled = isEnabled;
        }
    }
}
