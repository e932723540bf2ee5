/*
 * Sends the Escape key (the Android back button) to StartApp first, and quits the application only
 * when StartApp reports that it did not handle it.
 */
using UnityEngine;
using StartApp;

public class StartAppBackPlugin : MonoBehaviour
{
	#region Unity lifecycle
	void Start()
	{
		StartAppWrapper.loadAd();
	}

	void Update() 
	{
		if (Input.GetKeyUp (KeyCode.Escape)) 
		{
            if (StartAppWrapper.onBackPressed(this.gameObject.name))
            {
            }
            else
            {
                this.exit();
            }
		}
	}
	#endregion

	private void exit() 
	{
		Application.Quit();
	}
}
