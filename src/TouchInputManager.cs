/*
 * Turns Unity touch input into four position events (down, drag, stationary, end) for listeners
 * added with RegisterEvent. Update calls whatever UpdateMethod holds. It starts as a no-op,
 * switches to touch polling when a registered tracking source reports tracking found, and goes
 * back to a no-op on tracking lost or a level load. Each event starts as an empty delegate, so
 * raising it needs no null check.
 */
using UnityEngine;

public class TouchInputManager : Singleton<TouchInputManager>, IInputManager, ITrackingEventListener
{
    private System.Action UpdateMethod = () => { };

    private Vector3 previousPosition = Vector3.zero;
    private event System.Action<Vector3> OnTouchDown = delegate { };
    private event System.Action<Vector3> OnTouchDrag = delegate { };
    private event System.Action<Vector3> OnTouchEnd = delegate { };
    private event System.Action<Vector3> OnTouchStationary = delegate { };

    public DeviceOrientation CurrentDeviceOrientation { get { return Input.deviceOrientation; } }

    public void RegisterTrackingEvent(ITrackingEvent handler)
    {
        handler.OnTrackingFound += OnTrackFound;
        handler.OnTrackingLost += OnTrackLost;
    }

    private void OnLevelWasLoaded()
    {
        UpdateMethod = () => { };
    }

    private void OnDestroy()
    {
        ResetEvent(); 
    }

    private void Update()
    {
        UpdateMethod();
    }

    private void UpdateMobile()
    {
        // Only exactly one touch is forwarded; two or more fingers produce no events.
        if (Input.touchCount > 0 && Input.touchCount == 1)
        {
            OneTouch(Input.touches[0]);
        }
    }

    /// <summary>
    /// Mouse emulation: a press maps to down and a release to end. A held button maps to drag when
    /// the cursor moved since the last frame and to stationary when it did not, with
    /// previousPosition carrying that last position.
    /// </summary>
    private void UpdateEditor()
    {
        if ( Input.GetMouseButtonDown(0))
        {            
            OnTouchDown(Input.mousePosition);
            previousPosition = Input.mousePosition;
            return;
        }
            
        if (Input.GetMouseButtonUp(0))
        {
            OnTouchEnd(Input.mousePosition);
            return;
        }
        if ( Input.GetMouseButton(0))
        {
            Vector3 mousePos = Input.mousePosition;
            if (previousPosition != mousePos)
            {
                
                OnTouchDrag(mousePos);
            }
            else
            {             
                OnTouchStationary(mousePos);
            }
            previousPosition = mousePos; 
            return;
        }
    }

    public void RegisterEvent(ITouchInputEventHandler listener)
    {
        if (listener == null)
        {
            return;
        }
        // Registering the same listener twice delivers each event to it twice; null listeners are
        // ignored.
        OnTouchDown += listener.OnTouchDown;
        OnTouchDrag += listener.OnTouchDrag;
        OnTouchEnd += listener.OnTouchEnd;
        OnTouchStationary += listener.OnTouchStationary;
    }

    public void UnregisterEvent(ITouchInputEventHandler listener)
    {
        if (listener == null)
        {
            return;
        }
        // Removing handlers that were never added changes nothing.
        OnTouchDown -= listener.OnTouchDown;
        OnTouchDrag -= listener.OnTouchDrag;
        OnTouchEnd -= listener.OnTouchEnd;
        OnTouchStationary -= listener.OnTouchStationary;
    }

    /// <summary>
    /// Drops every listener and restores the empty-delegate defaults.
    /// </summary>
    private void ResetEvent()
    {
        OnTouchDown = null;
        OnTouchDrag = null;
        OnTouchEnd = null;
        OnTouchStationary = null;

        OnTouchDown = delegate { };
        OnTouchDrag = delegate { };
        OnTouchEnd = delegate { };
        OnTouchStationary = delegate { };
    }

    private void OneTouch(Touch touch)
    {
        // TouchPhase.Canceled matches no case, so listeners get no end event for a cancelled
        // touch.
        switch (touch.phase)
        {
            case TouchPhase.Began:
                OnTouchDown(touch.position);
                break;
            case TouchPhase.Moved:
                OnTouchDrag(touch.position);
                break;
            case TouchPhase.Stationary:
                OnTouchStationary(touch.position);
                break;
            case TouchPhase.Ended:
                OnTouchEnd(touch.position);
                break;
        }
    }

    private void OnTrackFound()
    {
        UpdateMethod = UpdateMobile;
    }

    private void OnTrackLost()
    {
        UpdateMethod = () => { };
    }

}
