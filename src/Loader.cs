/*
 * Animates a circle mesh as a spinner by advancing an angle each frame and alternately growing the
 * arc from 0 or shrinking it toward 360. On start it can scale itself to the screen and take its
 * color from the app controller.
 */
using UnityEngine;

public class Loader : MonoBehaviour {

    public BuildCircleMesh circle;
    /// <summary>
    /// Current angle in degrees; it grows by 400 per second and wraps to 0 past 360.
    /// </summary>
    float prog;
    bool opening=false;

    public bool readColorFromAppController;
    public bool isUnderPanelControllerHierarchy = true;

    // Use this for initialization
    void Start () {
        if (!isUnderPanelControllerHierarchy) {
            ScaleToFitResolution ();
        }

        if (readColorFromAppController) {
            // Sets the color on the shared material, so every renderer using that material takes
            // it too.
            transform.renderer.sharedMaterial.SetColor("_Color",Singleton<AppController>.Instance.loaderColor);
        }
	}

    protected void ScaleToFitResolution() {
        
        if (circle != null) {

            float scaler = 1f;
            
            // Takes the smaller of the width and height ratios so the scaled loader fits both
            // dimensions.
            if (Screen.width / ViewController.referenceWidth < Screen.height / ViewController.referenceHeight) {
                scaler = Screen.width / ViewController.referenceWidth;
            } else {
                scaler = Screen.height / ViewController.referenceHeight;
            }

            transform.localScale *= scaler;
        }
    
    }

    // Update is called once per frame
    void Update () {
        if (circle!=null){
            prog += Time.deltaTime*400;
            if (prog>360){
                prog = 0;
                // Each wrap flips the phase, so an opening sweep and a closing sweep take about
                // 0.9 seconds each.
                opening=!opening;
            }
            
            if (opening){
                circle.startAngle = 0;
                circle.endAngle = prog;
            }else{
                circle.startAngle = prog;
                circle.endAngle = 360;
            }
        }
    }
}
