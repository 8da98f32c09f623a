/*
 * Walks the user through a tutorial once a product model appears in the AR scene. A state machine
 * moves from Idle to Title, MoveDevice, RotateModel, MoveModel and End, and each step shows the
 * next tutorial string. Title and End wait for a button press; the middle steps wait for measured
 * movement or rotation. SetPrefab must supply the UI prefabs before the AR level loads, and
 * finishing sets the "Tutorial" player preference to 1.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Vectrosity;

public class Tutorial : StateMachine, ISetFromConfig
{
    /// <summary>
    /// Position in tutorialText. Each Enter handler after Title pre-increments it, so the five
    /// states show entries 0 to 4 in order.
    /// </summary>
    private int index;

    private string[] tutorialText = new string[]
    {
        "Great!\nLet's go through some of the things you can do in the app.",
        "Walk around the product to see it from different angles.",
        "Drag the product left or right to rotate it around.",
        "Drag the product up or down to move it around the room.",
        "Well done!",
    };

    private GameObject uiPrefab;
    private GameObject uiEvent;

    private GameObject uiObject;
    private GameObject uiEventObject;

    private Text text;
    private Button button;

    private Transform currentModel;

    private ICreateModel model;

    private Vector3 previousPosition = Vector3.zero;
    /// <summary>
    /// Summed path length, not net displacement: at 2 units per frame, MoveDevice needs 251 frames
    /// to pass 500.
    /// </summary>
    private float movement;
    private float deviceMovement = 500f;
    private float modelMovement = 100f;

    private Quaternion originalRotation = Quaternion.identity;
    /// <summary>
    /// Degrees the container's rotation must differ from its rotation on entering RotateModel.
    /// </summary>
    private float modelRotation = 45f;

    private void Awake()
    {
        InitStateMachine(true);
    }

    private void OnLevelWasLoaded()
    {
        // Init needs the prefabs from SetPrefab and an object tagged "Controller" in this scene.
        if(Application.loadedLevelName == Singleton<AppController>.Instance.ARSceneName)
        {
            Init();
        }
    }

    private void Update()
    {
        // Losing the tracked transform, for example when RotateModel finds no Container child,
        // returns to Idle before any update handler reads it.
        if(currentModel == null && CurrentState != "Idle")
        {
            RequestState("Idle");
            return;
        }

        StateUpdate();
    }

    private void Init()
    {
        uiEventObject = (GameObject)Instantiate(uiEvent);
        uiObject = (GameObject)Instantiate(uiPrefab);

        var debugText = uiObject.GetComponentInChildren<Text>();
        // Calls GetComponent on the Text already found, which yields that same component.
        text = debugText.GetComponent<Text>();

        button = uiObject.GetComponentInChildren<Button>();
        button.onClick.AddListener(()=>{
            SetNextStep();
        });

        // The prefab references are dropped after instantiation, so a second Init needs a new
        // SetPrefab call.
        uiPrefab = null;
        uiEvent = null;

        var controller = GameObject.FindGameObjectWithTag("Controller");
        // The controller must carry an ICreateModel component, whose model-ready event is the only
        // thing here that leaves Idle.
        model = (ICreateModel)controller.GetComponent(typeof(ICreateModel));
        model.OnModelReady += OnModelReady;

        // Hide UI
        uiObject.SetActive(false);
    }

    public void SetPrefab(GameObject ui, GameObject uiEventPrefab)
    {
        uiPrefab = ui;
        uiEvent = uiEventPrefab;
    }

    private void EnterTitle(string oldState)
    {
        text.text = tutorialText[index];
        button.gameObject.SetActive(true);
    }

    private void EnterMoveDevice(string oldState)
    {
        button.gameObject.SetActive(false);

        text.text = tutorialText[++index];

        // The tracked transform is the main camera, so this step measures how far the device
        // walks, not the model.
        currentModel = Camera.main.transform;
        previousPosition = currentModel.position;
    }

    private void UpdateMoveDevice()
    {
        float distance = Vector3.Distance(currentModel.position, previousPosition);
        previousPosition = currentModel.position;
        movement += distance;

        if(movement > deviceMovement)
        {
            RequestState("RotateModel");
        }
    }

    private void EnterRotateModel(string oldState)
    {
        text.text = tutorialText[++index];

        var wrapper = Singleton<AppController>.Instance.VisualProductObject;
        currentModel = wrapper.transform.Find("Container");

        if(currentModel != null)
        {
            originalRotation = currentModel.localRotation;
        }
    }

    private void UpdateRotateModel()
    {
        if(currentModel == null)
        {
            return;
        }

        // Compared with the entry rotation, not accumulated: turning 30° one way and back does not
        // count, but a net 46° does.
        float angle = Quaternion.Angle(currentModel.localRotation, originalRotation);

        if(angle > modelRotation)
        {
            RequestState("MoveModel");
        }
    }

    private void EnterMoveModel(string oldState)
    {
        text.text = tutorialText[++index];

        // Reuses the container found in RotateModel and looks it up again only if that one was
        // missing.
        if(currentModel == null)
        {
            var wrapper = Singleton<AppController>.Instance.VisualProductObject;
            currentModel = wrapper.transform.Find("Container");
        }

        previousPosition = currentModel.position;
        // Resetting here keeps the device walking from MoveDevice from counting toward the 100
        // needed now.
        movement = 0f;
    }

    private void UpdateMoveModel()
    {
        if(currentModel == null)
        {
            return;
        }

        float distance = Vector3.Distance(currentModel.position, previousPosition);
        previousPosition = currentModel.position;
        movement += distance;

        if(movement > modelMovement)
        {
            RequestState("End");
        }
    }

    private void EnterEnd(string oldState)
    {
        text.text = tutorialText[++index];
        button.gameObject.SetActive(true);
    }

    private void SetNextStep()
    {
        // Only Title and End show the button, so other states ignore clicks.
        switch(CurrentState)
        {
            case "Title":
                RequestState("MoveDevice");
                break;
            case "End":
                Destroy(uiObject);
                Destroy(uiEventObject);
                // Destroys only this component, not its GameObject.
                Destroy(this);

                PlayerPrefs.SetInt("Tutorial", 1);
                break;
        }
    }

    private void OnModelReady(GameObject currentObject)
    {
        currentModel = currentObject.transform;
        uiObject.SetActive(true);
        // Unsubscribing means only the first ready model starts the tutorial.
        model.OnModelReady -= OnModelReady;
        RequestState("Title");
    }

    private void InitStateMachine(bool debug)
    {
        InitializeStateMachine(debug);

        AddStateWithTransitions("Idle", new string[]{"Title", "Idle"});
        AddStateWithTransitions("Title", new string[]{"MoveDevice", "Idle"});
        AddStateWithTransitions("MoveDevice", new string[]{"RotateModel", "Idle"});
        AddStateWithTransitions("RotateModel", new string[]{"MoveModel", "Idle"});
        AddStateWithTransitions("MoveModel", new string[]{"End", "Idle"});
        // End allows no transitions; finishing removes the component instead.
        AddStateWithTransitions("End", new string[0]);

        RequestState("Idle");
    }

    public void SetFromConfig(IDictionary<string, object> config)
    {
        // Only entries 1 to 3 come from config; the greeting and closing text stay as written.
        tutorialText[1] = Helper.GetFromContainer(config, "tutorialText1", tutorialText[1]);
        tutorialText[2] = Helper.GetFromContainer(config, "tutorialText2", tutorialText[2]);
        tutorialText[3] = Helper.GetFromContainer(config, "tutorialText3", tutorialText[3]);
    }
}
