/*
 * Shows a barcode scanner's camera feed in a RawImage and drives the next UI step after scanning.
 * Update ticks the scanner and, once ready, copies the camera's rotation, scale and aspect onto
 * the image. It then either starts the calibration connect routine while found is set, or performs
 * a state change that Stop deferred. Stop tears down the scanner and its camera and, unless given
 * Blank, schedules the given state 0.7 seconds later. RequestCameraAuthorization waits for any
 * pending webcam permission request before invoking its callback.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BarcodeScanner;
using BarcodeScanner.Scanner;
using IxvoVo;
using UnityEngine;
using UnityEngine.UI;

public class QRCodeReader : MonoBehaviour
{
    /// <summary>
    /// Set in Awake to the most recently awakened instance; QRCodeUIActions.Hide reaches the reader
    /// through it.
    /// </summary>
    public static QRCodeReader Instance;
	public RawImage image;

    private IScanner scanner;
    private bool found;
    private bool ready;
    private bool requestNextState;
    private MobileUIRootActions.UIState nextState;
    private bool authFailed = false;

    public bool waitingToConnect = false;
    private GameObject cameraMask;

    /// <summary>
    /// Time.time after which the deferred state change may run.
    /// </summary>
    private float requestNextStateTime;

    void Awake()
    {
        Instance = this;
    }

    // Start is called before the first frame update
    void Start()
    {
        ConnectionManager.Instance.ConnectionStateChanged += ConnectionManager_Instance_ConnectionStateChanged;
    }
    IEnumerator RequestCameraAuthorization(Action callback)
    {
        if (!Application.HasUserAuthorization(UserAuthorization.WebCam))
        {
            AsyncOperation waitingForAuth = Application.RequestUserAuthorization(UserAuthorization.WebCam);
            // Polls once per frame until the permission request finishes. The callback runs
            // whether permission was granted or not, and immediately if it was already granted.
            while (!waitingForAuth.isDone)
            {
                yield return null;
            }
        }

        if (callback != null)
        {
            callback.Invoke();
        }
    }

    // Update is called once per frame
    void Update()
	{   
        // A failed authorization is handled once: the layout switches to NoPermission and the flag
        // resets.
        if (authFailed)
        {
            MobileUIRootActions.Instance.LayoutUIForState(MobileUIRootActions.UIState.NoPermission);
            authFailed = false;
        }
  
        if (scanner != null)
        {
			scanner.Update();
			
            // Display image in a separate Raw Image
			if (ready)
			{
				RectTransform rectTransform = image.GetComponent<RectTransform>();
				rectTransform.localEulerAngles = scanner.Camera.GetEulerAngles();

                // Restore the camera's aspect ratio
                float aspect = (float)scanner.Camera.Height / (float)scanner.Camera.Width;

                Vector3 scale = scanner.Camera.GetScale();

                rectTransform.localScale = new Vector3(scale.x, scale.y * aspect, scale.z);
                
                image.texture = scanner.Camera.Texture;
            }
        }

        // Checked every frame, so a new connect coroutine starts on each frame while found stays
        // true.
        if (found)
        {
            // Send scene and params to the ARTrackerRemoteReceiver
            StartCoroutine(Calibration.Instance.potentiallyConnectAndReceiveScene()); 
           
        }
        else if(requestNextState && (Time.time > requestNextStateTime))
        {
            requestNextState = false;
            // GoToSpace is handed to the connection manager instead of the UI root.
            if (nextState == MobileUIRootActions.UIState.GoToSpace)
            {
                ConnectionManager.Instance.AfterQRCodeGoToNextState();
            }
            else
            {
                MobileUIRootActions.Instance.LayoutUIForState(nextState);
            }
        }
    }

    private void ConnectionManager_Instance_ConnectionStateChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource source)
    {
        
    }

    public void connectWithHost()
    {
        found = false;
        waitingToConnect = true;

        // We don't want any troublesome headheights getting through...need a connection to get a new one
        PlayerPrefs.SetString("HeadHeight", 60.ToString());
        PlayerPrefs.Save();
    }

    public void Stop(MobileUIRootActions.UIState nextState)
    {
        Debug.Log("QRCodeReader stopping");
        found = false;
        ready = false;

        // The camera is stopped before the scanner and destroyed after it. The scanner reference
        // is then dropped, so Update stops ticking it.
        if (scanner != null)
        {
            if (scanner.Camera != null)
            {
                scanner.Camera.Stop();
            }
            scanner.Stop();

            if (scanner.Camera != null)
            {
                scanner.Camera.Destroy();
            }
            scanner.Destroy();
            scanner = null;
        }
        
        // Blank means no follow-up. Any other state is scheduled 0.7 s ahead and picked up by
        // Update.
        if(nextState != MobileUIRootActions.UIState.Blank)
        {
            requestNextStateTime = Time.time + 0.7f;
            requestNextState = true;
            this.nextState = nextState;
        }
    }
}
