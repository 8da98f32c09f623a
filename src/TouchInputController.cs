/*
 * Forwards single-touch gestures on the product model to its MarkerFollower. Once SetFromConfig
 * registers this component with the input manager, it receives down, drag, stationary and end
 * events, but registration happens only when movement and rotation are both enabled. A touch-down
 * that raycasts onto the model layer binds the MarkerFollower of the model last reported by
 * OnModelReady. Later events feed that marker positions until release, and a miss clears it.
 * Raycasts need the AR camera that Init looks up in the AR scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[DisallowMultipleComponent]
public class TouchInputController : Singleton<TouchInputController>, IMovementRotationReport, ITouchInputEventHandler, ISetFromConfig
{
    public bool UseProductMovement { get { return useProductMovement; } }
    public bool UseProductRotation { get { return useProductRotation; } }
    public bool UseVerticalMovement { get { return useVerticalMovement; } }
    public DeviceOrientation CurrentDeviceOrientation
    {
        get { return inputManager.CurrentDeviceOrientation; }
    }
    
    private Camera arCamera;
 
    private bool productSelected = false;
    private LayerMask groundLayer;
    [SerializeField]
    private LayerMask modelLayer;
    public Vector3 currentAssetRotation;
    public Vector3 desiredPosition;
    public bool useProductScaling;
    private bool useProductMovement;
    private bool useProductRotation;
    private bool useVerticalMovement;
    private GameObject currentProductGameObject;
    private IInputManager inputManager;

    private MarkerFollower marker;
    
    /// <summary>
    /// A missing ICreateModel on this object, or no object tagged Controller, makes this method
    /// throw.
    /// </summary>
    private void Awake()
    {
        ICreateModel model = (ICreateModel)GetComponent(typeof(ICreateModel));
        model.OnModelReady += (obj) => { currentProductGameObject = obj; };
        GameObject controller = GameObject.FindGameObjectWithTag("Controller");
        inputManager = (IInputManager)controller.GetComponent(typeof(IInputManager));
    }

    private void Start()
    {
        Init();
    }

    private void OnLevelWasLoaded()
    {
        Init();
    }

    public void Init()
    {
        // Outside the AR scene arCamera keeps its previous value.
        if (Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName)
        {
            arCamera = GameObject.Find("ARCamera").GetComponent<Camera>();
        }
    }


    public void OnTouchDown(Vector3 position)
    {
        if (IsTouchingProductModel(position))
        {
            // The MarkerFollower stays cached across touches and is looked up again only after a
            // miss has cleared it.
            if (marker == null)
            {
                marker = currentProductGameObject.GetComponent<MarkerFollower>();
            }
            marker.CurrentPosition = position;
            marker.SetState(MarkerState.Waiting);
        }
        else
        {
            // Clearing here makes the drag, stationary and end handlers ignore the rest of this
            // touch.
            marker = null;
        }
    }

    public void OnTouchDrag(Vector3 position)
    {
        if (marker == null)
        {           
            return;
        }
        marker.CurrentPosition = position;
    }

    public void OnTouchEnd(Vector3 position)
    {
        if (marker == null)
        {
            return;
        }

        // The marker is kept after release, so the next touch-down on the model reuses it.
        marker.SetState(MarkerState.Release);
    }

    public void OnTouchStationary(Vector3 position)
    {
        if (marker == null)
        {
            return;
        }
        marker.CurrentPosition = position;
    }

    private void LateUpdate()
    {
        if (productSelected)
        {
            Singleton<ViewController>.Instance.UpdateLinePos();
        }
    }

    /// <summary>
    /// Returns true when the camera position lies inside the world-space bounds of any of the
    /// current product's instanced renderers, and false when the list is empty.
    /// </summary>
    private bool InsideProduct()
    {
        foreach (MeshRenderer part in Singleton<AppController>.Instance.CurrentVisualProduct.instancedRenderers)
        {
            if (part.bounds.Contains(arCamera.transform.position))
            {                
                return true;
            }
        }  
        return false;
    }

    private bool IsTouchingProductModel(Vector3 position)
    {
        Ray vuforiaRay = arCamera.ScreenPointToRay(position);
        // Moving the origin 1000 units back along the ray lets the cast also hit model colliders
        // behind the camera or enclosing it.
        vuforiaRay.origin -= vuforiaRay.direction * 1000.0f;

        RaycastHit hitResult;
        // This cast only logs the hit object's name; the result comes from the second cast.
        if (Physics.Raycast(vuforiaRay, out hitResult, Mathf.Infinity, modelLayer))
        {
            Debug.Log(hitResult.collider.gameObject.name);    
        }

        return Physics.Raycast(vuforiaRay, Mathf.Infinity, modelLayer);
    }

    public void SetFromConfig(IDictionary<string, object> config)
    {
        // Missing keys default to "false", and bool.Parse throws FormatException on any text other
        // than true or false.
        string s = Helper.GetFromContainer(config, "features.useProductScaling", "false");
        useProductScaling = bool.Parse(s);

        s = Helper.GetFromContainer(config, "features.useProductMovement", "false");
        useProductMovement = bool.Parse(s);

        s = Helper.GetFromContainer(config, "features.useProductRotation", "false");
        useProductRotation = bool.Parse(s);

        // Each call that reaches this line adds the handlers again, so repeated calls deliver each
        // event more than once.
        if (useProductMovement && useProductRotation)
        {
            inputManager.RegisterEvent(this);
        }
    }

    /// <summary>
    /// Only the flags change; event registration done in SetFromConfig stays as it is.
    /// </summary>
    public void SetProductTransform(bool movement, bool rotation, bool scale)
    {
        useProductMovement = movement;
        useProductRotation = rotation;
        useProductScaling = scale;
    }
}
