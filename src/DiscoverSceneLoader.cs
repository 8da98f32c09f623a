/*
 * Waits four seconds after the component starts, then activates its child objects named Loader and
 * LoadingText so the loading indicator appears.
 */
using UnityEngine;
using System.Collections;

public class DiscoverSceneLoader : MonoBehaviour
{
    // Use this for initialization
    private void Start ()
    {
		StartCoroutine(ViewLoaderRoutine());
	}
	
    private IEnumerator ViewLoaderRoutine()
    {
        yield return new WaitForSeconds (4.0f);
        transform.Find ("Loader").gameObject.SetActive (true);
        transform.Find ("LoadingText").gameObject.SetActive (true);
    }
}
