/*
 * Drives an unattended client: after a short startup delay it connects to a random public or
 * configured experience, then, while connected, performs a random action every one to five
 * seconds, such as renaming, recoloring or moving the camera or layout. Timers hold absolute
 * Time.time deadlines, with zero meaning unset, and are polled from Update only while the state is
 * Idle. OnConnectionStateChanged, subscribed at startup, arms the action and disconnect timers on
 * connect and a reconnect timer on disconnect, so the client keeps cycling through connect, act,
 * disconnect and reconnect.
 */
using IxvoVo;
using IxvoVo.Multiplayer;
using System.Collections;
using UnityEngine;

public class AutomationManager : MonoBehaviour
{
	/// <summary>
	/// Name pool for the ChangeName action; a random entry gets a number from 0 to 999 appended,
	/// e.g. "Frodo" and 42 give "Frodo42".
	/// </summary>
	static readonly string[] RandomNames = new string[] { "Gandalf", "Aragorn", "Bilbo", "Frodo", "Merryweather", "Aurora", "Pinocchio", "Dumbo", "Moana", "Daschle", "Graham", "Rosella", "Ben", "Rey", "Leia", "Luke", "Cersei", "Stannus", "Arya", "Sansa", "Melisandre" };

	/// <summary>
	/// Count only bounds the random pick and is never chosen itself, because integer Random.Range
	/// excludes its upper bound.
	/// </summary>
	enum ActionType {ChangeName, ChangeColor, Move, MoveLayout, Count};
    /// <summary>
    /// Idle polls the timers; Moving and MovingLayout animate the main camera until doSomethingTime
    /// passes, and no other timer is checked meanwhile.
    /// </summary>
    enum StateType { Idle, Moving, MovingLayout };

    StateType currentState;

    /// <summary>
    /// Deadlines compared against Time.time; zero means the timer is not armed, and each is cleared
    /// or rescheduled when it fires.
    /// </summary>
    float startupCheckTime = 0;
    float disconnectTime = 0;
    float reconnectTime = 0;
    float doSomethingTime = 0;
    /// <summary>
    /// Per-second planar velocity and yaw rate for the current movement, chosen when a Move or
    /// MoveLayout action starts.
    /// </summary>
    Vector3 randomMovementVector;
    float randomRotation;

	void Start ()
    {
        Debug.Log(gameObject.name + " started.");
        // Startup actions wait three seconds after Start.
        startupCheckTime = Time.time + 3;
        currentState = StateType.Idle;
    }
	
	void Update ()
	{
        // Nothing runs while the window is hidden or on the Android VR client; since deadlines are
        // absolute, any that pass meanwhile fire once Update proceeds again.
        if (!ApplicationStateManager.Instance.IsWindowVisible() || ClientChooser.GetClientType() == ClientChooser.ClientType.ANDROID_VR)
        {
            return;
        }

        if (currentState == StateType.Moving)
        {
            //Move the camera somewhere
            GameObject gameObject = ClientChooser.getMainCamera();
            Vector3 newPos = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
            // Scaling by deltaTime keeps the speed per second, up to 4 units on each of x and z
            // regardless of frame rate.
            newPos = newPos + randomMovementVector * Time.deltaTime;
            gameObject.transform.position = newPos;
            gameObject.transform.Rotate(Vector3.up, Time.deltaTime * randomRotation);

            // doSomethingTime was set one to five seconds ahead when the move began, so the
            // movement lasts that long and is followed by another one to five second idle pause.
            if (doSomethingTime < Time.time)
            {
                currentState = StateType.Idle;
                doSomethingTime = Time.time + Random.Range(1f, 5f);
            }
        }
        else if (currentState == StateType.MovingLayout)
        {
            //Move the layout somewhere
            GameObject gameObject = ClientChooser.getMainCamera();
            Vector3 newPos = new Vector3(gameObject.transform.position.x, gameObject.transform.position.y, gameObject.transform.position.z);
            newPos = newPos + randomMovementVector * Time.deltaTime;
            gameObject.transform.position = newPos;
            gameObject.transform.Rotate(Vector3.up, Time.deltaTime * randomRotation);

            if (doSomethingTime < Time.time)
            {
                currentState = StateType.Idle;
                doSomethingTime = Time.time + Random.Range(1f, 5f);
                // Ends the drag navigation begun by the MoveLayout action, passing a null pointer
                // event.
                DragNavigationController.Instance.OnPointerUp(null);
            }
        }
        else if (currentState == StateType.Idle)
        {
            PerformNextEventIfItsTime();
        }
    }

    void PerformNextEventIfItsTime()
	{
        // Startup runs once because the deadline is zeroed first; if neither automatic mode is
        // configured the handler is never subscribed, so the action, disconnect and reconnect
        // timers are never armed.
        if (startupCheckTime > 0 && startupCheckTime < Time.time)
        {
            startupCheckTime = 0;

            if (Settings.AutomaticPublicExperience)
            {
                ClientChooser.setupClient(ClientChooser.ClientType.NORMAL_3D);
                ClientChooser.instance.CloseWindow();
                // Subscribing here lets connection changes arm the action, disconnect and
                // reconnect timers.
                ConnectionManager.Instance.ConnectionStateChanged += OnConnectionStateChanged;
                StartCoroutine(ConnectToRandomPublicExperience());
            }
            else if (Settings.AutomaticExperienceCodes.Length != 0)
            {
                Debug.Log("Automatically connecting to specified Experiences");
                ConnectionManager.Instance.ConnectionStateChanged += OnConnectionStateChanged;
                // Integer Random.Range excludes its upper bound, so the index stays inside the
                // array, e.g. 0 to 2 for three codes.
                Settings.ExperienceCode = Settings.AutomaticExperienceCodes[Random.Range(0, Settings.AutomaticExperienceCodes.Length)];
                ClientChooser.setupClient(ClientChooser.ClientType.NORMAL_3D);
                ClientChooser.instance.CloseWindow();
                // Discovery is turned off and skipped, moving the connection on with the code just
                // stored in Settings.ExperienceCode.
                ClientChooser.obtainIPAddressFromDiscovery = false;
                ConnectionManager.Instance.SkipDiscoveryState();
            }
        }

        if (disconnectTime > 0 && disconnectTime < Time.time)
        {
            Debug.Log("Automatically disconnecting");
            disconnectTime = 0;
            // Disconnecting goes through the reconnect action; the reconnect itself is timed by
            // reconnectTime, which OnConnectionStateChanged arms when DISCONNECTED is reported.
            UserInteractionManager.Instance.executeReconnectAction();
        }

        if (reconnectTime > 0 && reconnectTime < Time.time)
        {
            reconnectTime = 0;
            if (Settings.AutomaticPublicExperience)
            {
                StartCoroutine(ConnectToRandomPublicExperience());
            }
            else
            {
                Debug.Log("Automatically connecting to specified Experiences");
                // Random.value lies in 0 to 1, so a FakeCodeChance of 0.1 sends a random code in
                // place of a configured one on about one attempt in ten.
                if (Random.value < Settings.FakeCodeChance)
                {
                    Settings.ExperienceCode = Random.Range(1, 1000000000);
                    Debug.Log("Automatically sending bad experience code " + Settings.ExperienceCode);
                }
                else
                {
                    Settings.ExperienceCode = Settings.AutomaticExperienceCodes[Random.Range(0, Settings.AutomaticExperienceCodes.Length)];
                }
                ConnectionManager.Instance.SkipDiscoveryState();
            }
        }

        if (doSomethingTime > 0 && doSomethingTime < Time.time)
        {
            // Each of the four real actions is equally likely.
            ActionType action = (ActionType)Random.Range(0, (int)ActionType.Count);

            switch (action)
            {
                case ActionType.ChangeName:
                    string n = RandomNames[Random.Range(0, RandomNames.Length)] + Random.Range(0, 1000).ToString();
                    Debug.Log("AutomationManager: Changing name to: " + n);
                    // The name is saved to player prefs in every case and pushed to the session
                    // only when connected.
                    PlayerPrefs.SetString(MultiplayerManager.PREFS_PLAYER_NAME, n);
                    if (MultiplayerManager.Instance != null && MultiplayerManager.Instance.isConnected())
                    {
                        MultiplayerManager.Instance.setSelfIdentifier(n);
                    }
                    break;
                case ActionType.ChangeColor:
                    // Each channel is uniform in 0 to 1 and alpha defaults to 1.
                    Color newColor = new Color(Random.Range(0f, 1f), Random.Range(0f, 1f), Random.Range(0f, 1f));
                    Debug.Log("UserProfile: Color changed to: " + newColor);
                    PlayerPrefs.SetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_R, newColor.r);
                    PlayerPrefs.SetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_G, newColor.g);
                    PlayerPrefs.SetFloat(MultiplayerManager.PLAYER_PREFS_FAVORITE_COLOR_B, newColor.b);
                    if (MultiplayerManager.Instance != null && MultiplayerManager.Instance.isConnected())
                    {
                        MultiplayerManager.Instance.UpdateSelfColor(newColor);
                    }
                    break;
                case ActionType.Move:
                    currentState = StateType.Moving;
                    randomMovementVector = new Vector3(Random.Range(-4f, 4f), 0, Random.Range(-4f, 4f));
                    randomRotation = Random.Range(-45f, 45f);
                    break;
                case ActionType.MoveLayout:
                    // If the drag navigation toggle returns false the state stays Idle and this
                    // turn is spent without moving.
                    if (DragNavigationController.Instance.ToggledDragNavigationButton())
                    {
                        Debug.Log("Starting MoveLayout");
                        currentState = StateType.MovingLayout;
                        randomMovementVector = new Vector3(Random.Range(-4f, 4f), 0, Random.Range(-4f, 4f));
                        randomRotation = Random.Range(-45f, 45f);
                        DragNavigationController.Instance.StartDragNavigation(null);
                    }
                    else
                    {
                        Debug.Log("Tried to MoveLayout, but failed to get the lock");
                    }
                    break;
            }
            // Rescheduled after every action, so the next comes one to five seconds later; for
            // moves this same deadline also ends the movement.
            doSomethingTime = Time.time + Random.Range(1f, 5f);
        }

	}

    IEnumerator ConnectToRandomPublicExperience()
    {
        Debug.Log("Looking for public Experiences to automatically connect to");

        // Polls every two seconds until the connection list is non-empty; the coroutine keeps
        // waiting as long as no experience appears.
        while (ConnectionManager.Instance.experienceConnections == null || ConnectionManager.Instance.experienceConnections.Count == 0)
        {
            yield return new WaitForSeconds(2);
        }

        if (Random.value < Settings.FakeCodeChance)
        {
            Settings.ExperienceCode = Random.Range(1, 1000000000);
            Debug.Log("Automatically sending bad experience code " + Settings.ExperienceCode);
            ConnectionManager.Instance.SkipDiscoveryState();
        }
        else
        {
            // Picks a listed experience uniformly and connects as though its button had been
            // clicked.
            int index = Random.Range(0, ConnectionManager.Instance.experienceConnections.Count);
            Experience exp = ConnectionManager.Instance.experienceConnections[index].experience;
            Debug.Log("Automatically connecting to " + exp.description);
            ConnectionManager.Instance.ExperienceConnectionButtonClicked(exp);
        }
    }

    void OnConnectionStateChanged(ConnectionState oldState, ConnectionState newState, ConnectionStateChangeSource source)
    {
        switch (newState)
        {
            case ConnectionState.CONNECTED:
                // The first action comes one to five seconds after connecting, and the session
                // lasts between MinConnectionTime and MaxConnectionTime seconds.
                doSomethingTime = Time.time + Random.Range(1f, 5f);
                disconnectTime = Time.time + Random.Range(Settings.MinConnectionTime, Settings.MaxConnectionTime);
                break;

            case ConnectionState.DISCONNECTED:
                // Zeroing doSomethingTime stops actions while offline; reconnecting is tried two
                // seconds later.
                doSomethingTime = 0;
                reconnectTime = Time.time + 2.0f;
                break;
        }
    }

}
