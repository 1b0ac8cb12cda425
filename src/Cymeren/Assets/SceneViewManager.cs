using UnityEngine;
using Vuforia;
using belvevik;

public class SceneViewManager : MonoBehaviour
{
	// set when the app cannot start: the splash stops and the start box is shown
	public static bool mErrorOccurred = false;

	// the start box shows a Vuforia init error (drawn here) rather than the network error
	private static bool m_vuforiaInitError = false;

	void Awake()
	{
		mErrorOccurred = false;
		m_vuforiaInitError = false;
		VuforiaARController.Instance.RegisterVuforiaInitErrorCallback(OnVuforiaInitError);
	}

	void OnGUI()
	{
		// the network error's box is drawn by CloudRecoEventHandler
		if (m_vuforiaInitError && mErrorOccurred)
		{
			MessageBoxStart.Draw();
		}
	}

	public static void ShowNetworkError()
	{
		mErrorOccurred = true;
		m_vuforiaInitError = false;
		MessageBoxStart.SetText(Language.GetMessage(Messages.NETWORK_UNAVAILABLE_TITLE), Language.GetMessage(Messages.CHECK_YOUR_INTERNET_CONNECTION));
	}

	private void OnVuforiaInitError(VuforiaUnity.InitError error)
	{
		mErrorOccurred = true;
		m_vuforiaInitError = true;
		MessageBoxStart.SetText(Language.GetMessage(Messages.INIT_ERROR_TITLE), Helper.GetVuforiaInitError(error));
	}
}
