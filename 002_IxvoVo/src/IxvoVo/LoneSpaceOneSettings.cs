/*
 * Sets up the room's interactive objects. Start finds scene objects by name, wraps a door, a
 * sit-stand desk, a monitor and a light switch in InteractiveObject instances, registers each with
 * InteractiveObjectRegistry, and then sets a VR destination. Each handler flips one flag when
 * triggered. The monitor and light handlers share tvIsOn and areLightsOn and together pick one of
 * four lighting variants by activating one child in each of three object groups.
 */
using UnityEngine;

namespace IxvoVo
{

  public class LoneSpaceOneSettings : MonoBehaviour
  {
    /// <summary>
    /// Three slots per array, indexed by InteractiveObject.index; Start's loop runs only for n = 0,
    /// so only slot 0 is filled.
    /// </summary>
    private GameObject[] LoneSpaceOneDoor = new GameObject[3];
    private GameObject[] LoneSpaceOneRoom = new GameObject[3];
    private GameObject[] ElnemexSitStand = new GameObject[3];
    private GameObject[] ElnemexSitStandAnimator = new GameObject[3];
    private GameObject[] TV1 = new GameObject[3];
    private GameObject[] SitStandCollider = new GameObject[3];
    private GameObject[] desk_jt = new GameObject[3];

    private Texture OnTexture;
    public Texture2D TVOffTexture;

    /// <summary>
    /// One set of flags serves all slots; all start true, so the first desk trigger raises the
    /// desk, the first monitor trigger turns it off and the first switch trigger turns the lights
    /// off.
    /// </summary>
    private bool isDown = true;
    private bool tvIsOn = true;
    private bool areLightsOn = true;

    public static LoneSpaceOneSettings Instance;

    void Awake()
    {
      Instance = this;
      // Clears ClientChooser.allowConnect as soon as this component wakes.
      ClientChooser.allowConnect = false;
    }

    void Start()
    {
      
      // Name tables indexed like the arrays; the objects they name are the parents whose children
      // the monitor and light handlers switch.
      string[] LoneSpaceOneDoorName = new string[] { "LoneSpaceOne4x4DoorLights0", "LoneSpaceOne5x8DoorLights1", "LoneSpaceOne8x8DoorLights2" };
      string[] LoneSpaceOneLightRoom = new string[] { "LoneSpaceOne4x4Lights0", "LoneSpaceOne5x8Lights1", "LoneSpaceOne8x8Lights2" };

      for (int n = 0; n < 1; n++)
      {
        LoneSpaceOneDoor[n] = GameObject.Find(LoneSpaceOneDoorName[n]);
        // The door's parent is the object handed to InteractiveObject, while the door's own
        // collider is the trigger area.
        GameObject mainStage = LoneSpaceOneDoor[n].transform.parent.gameObject;
        InteractiveObject interactiveObject_LSOD = new InteractiveObject(n, mainStage, LoneSpaceOneDoor[n].GetComponent<Collider>(), "Press trigger to open door", "Press trigger to close door");
        interactiveObject_LSOD.InteractiveObjectEventHandler += HandleDoorAnimation;
        InteractiveObjectRegistry.registerInteractiveObject("DoorInteraction" + n, interactiveObject_LSOD);


        ElnemexSitStand[n] = GameObject.Find("ElnemexSitStand1" + n);
        ElnemexSitStandAnimator[n] = GameObject.Find("ElnemexSitStandDesk_Anim" + n);
        SitStandCollider[n] = GameObject.Find("SitStandCollider" + n);
        desk_jt[n] = GameObject.Find("desk_jt" + n);
        InteractiveObject interactiveObject_DSSa = new InteractiveObject(n, ElnemexSitStandAnimator[n], SitStandCollider[n].GetComponent<Collider>(), "Press trigger to move up", "Press trigger to move down");
        interactiveObject_DSSa.InteractiveObjectEventHandler += HandleSitStandAnimation;
        // Reparented with its world pose kept, so the collider then follows desk_jt as the desk
        // moves.
        SitStandCollider[n].transform.SetParent(desk_jt[n].transform, true);
        InteractiveObjectRegistry.registerInteractiveObject("SitStandInteraction" + n, interactiveObject_DSSa);


        TV1[n] = GameObject.Find("MonitorCollider" + n);
        InteractiveObject interactiveObject_TV1 = new InteractiveObject(n, TV1[n], TV1[n].GetComponent<Collider>(), "Press trigger to turn off monitor", "Press trigger to turn on monitor");
        interactiveObject_TV1.InteractiveObjectEventHandler += HandleTVAnimation;
        // Same as the desk collider: the monitor collider moves with desk_jt from here on.
        TV1[n].transform.SetParent(desk_jt[n].transform, true);
        InteractiveObjectRegistry.registerInteractiveObject("TV1Interaction" + n, interactiveObject_TV1);



        GameObject LoneSpaceOneSwitch = GameObject.Find("LightSwitchCollider" + n);
        LoneSpaceOneRoom[n] = GameObject.Find(LoneSpaceOneLightRoom[n]);
        InteractiveObject interactiveObject_LSO = new InteractiveObject(n, LoneSpaceOneSwitch, LoneSpaceOneSwitch.GetComponent<Collider>(), "Press trigger to turn off lights", "Press trigger to turn on lights");
        interactiveObject_LSO.InteractiveObjectEventHandler += HandleLightSwitchAnimation;
        InteractiveObjectRegistry.registerInteractiveObject("LightSwitchInteraction" + n, interactiveObject_LSO);
      }

      EntityManager.Instance.updateVRDestination("Room 4x8", 1234, new float[] { 2.676f, 3.330f, 0f }, new float[] { -1, 0, 0 }, 0, 0, 0, true, true);
    }

    /// <summary>
    /// Alternates the DeskUP and DeskDown animator triggers, starting with up, then reports state 1
    /// when the desk is up and 0 when it is down.
    /// </summary>
    void HandleSitStandAnimation(InteractiveObject interactiveObject, bool triggerEnabled = true)
    {
      if (isDown)
      {
        interactiveObject.interactive.GetComponent<Animator>().SetTrigger("DeskUP");
      }
      else
      {
        interactiveObject.interactive.GetComponent<Animator>().SetTrigger("DeskDown");
      }
      isDown = !isDown;

      interactiveObject.interactive.setState(isDown?0:1);
    }

    /// <summary>
    /// Restarts the SlideOpen animation on the door's parent each time; no open or closed state is
    /// kept here.
    /// </summary>
    void HandleDoorAnimation(InteractiveObject interactiveObject, bool triggerEnabled = true)
    {
      interactiveObject.interactive.GetComponent<SlideOpen>().startAnimation();
    }

    /// <summary>
    /// Flips tvIsOn and shows the matching variant: all twelve children are hidden, then child k of
    /// each group is shown, where k is 2 if the lights are on plus 1 if the monitor ends up on.
    /// E.g. lights on and monitor on: the monitor turns off, k = 2, so TVON_1, Room3 and TV3
    /// appear.
    /// </summary>
    void HandleTVAnimation(InteractiveObject interactiveObject, bool triggerEnabled = true)
    {
      int n = interactiveObject.index;

      // The variants are read by child position, so each of the three objects needs its four
      // children in this order.
      GameObject TVOFF_1 = LoneSpaceOneDoor[n].transform.GetChild(0).gameObject;
      GameObject TVOFF_2 = LoneSpaceOneDoor[n].transform.GetChild(1).gameObject;
      GameObject TVON_1 = LoneSpaceOneDoor[n].transform.GetChild(2).gameObject;
      GameObject TVON_2 = LoneSpaceOneDoor[n].transform.GetChild(3).gameObject;
      GameObject Room1 = LoneSpaceOneRoom[n].transform.GetChild(0).gameObject;
      GameObject Room2 = LoneSpaceOneRoom[n].transform.GetChild(1).gameObject;
      GameObject Room3 = LoneSpaceOneRoom[n].transform.GetChild(2).gameObject;
      GameObject Room4 = LoneSpaceOneRoom[n].transform.GetChild(3).gameObject;
      GameObject TV1 = ElnemexSitStand[n].transform.GetChild(0).gameObject;
      GameObject TV2 = ElnemexSitStand[n].transform.GetChild(1).gameObject;
      GameObject TV3 = ElnemexSitStand[n].transform.GetChild(2).gameObject;
      GameObject TV4 = ElnemexSitStand[n].transform.GetChild(3).gameObject;
      TVOFF_1.SetActive(false);
      TVOFF_2.SetActive(false);
      TVON_1.SetActive(false);
      TVON_2.SetActive(false);
      Room1.SetActive(false);
      Room2.SetActive(false);
      Room3.SetActive(false);
      Room4.SetActive(false);
      TV1.SetActive(false);
      TV2.SetActive(false);
      TV3.SetActive(false);
      TV4.SetActive(false);

      if (tvIsOn)
      {
        if (areLightsOn)
        {
          TVON_1.SetActive(true);
          Room3.SetActive(true);
          TV3.SetActive(true);
        }
        else
        {
          TVOFF_1.SetActive(true);
          Room1.SetActive(true);
          TV1.SetActive(true);
        }
        tvIsOn = false;
      }
      else
      {
        if (areLightsOn)
        {
          TVON_2.SetActive(true);
          Room4.SetActive(true);
          TV4.SetActive(true);
        }
        else
        {
          TVOFF_2.SetActive(true);
          Room2.SetActive(true);
          TV2.SetActive(true);
        }
        tvIsOn = true;
      }

      // State 0 means the monitor is now on, 1 that it is off.
      interactiveObject.interactive.setState(tvIsOn?0:1);
    }

    /// <summary>
    /// Same four-variant scheme as the monitor handler, with areLightsOn flipped instead. E.g.
    /// lights on and monitor off: the lights turn off, k = 0, so TVOFF_1, Room1 and TV1 appear.
    /// </summary>
    void HandleLightSwitchAnimation(InteractiveObject interactiveObject, bool triggerEnabled = true)
    {
      int n = interactiveObject.index;

      GameObject TVOFF_1 = LoneSpaceOneDoor[n].transform.GetChild(0).gameObject;
      GameObject TVOFF_2 = LoneSpaceOneDoor[n].transform.GetChild(1).gameObject;
      GameObject TVON_1 = LoneSpaceOneDoor[n].transform.GetChild(2).gameObject;
      GameObject TVON_2 = LoneSpaceOneDoor[n].transform.GetChild(3).gameObject;
      GameObject Room1 = LoneSpaceOneRoom[n].transform.GetChild(0).gameObject;
      GameObject Room2 = LoneSpaceOneRoom[n].transform.GetChild(1).gameObject;
      GameObject Room3 = LoneSpaceOneRoom[n].transform.GetChild(2).gameObject;
      GameObject Room4 = LoneSpaceOneRoom[n].transform.GetChild(3).gameObject;
      GameObject TV1 = ElnemexSitStand[n].transform.GetChild(0).gameObject;
      GameObject TV2 = ElnemexSitStand[n].transform.GetChild(1).gameObject;
      GameObject TV3 = ElnemexSitStand[n].transform.GetChild(2).gameObject;
      GameObject TV4 = ElnemexSitStand[n].transform.GetChild(3).gameObject;
      TVOFF_1.SetActive(false);
      TVOFF_2.SetActive(false);
      TVON_1.SetActive(false);
      TVON_2.SetActive(false);
      Room1.SetActive(false);
      Room2.SetActive(false);
      Room3.SetActive(false);
      Room4.SetActive(false);
      TV1.SetActive(false);
      TV2.SetActive(false);
      TV3.SetActive(false);
      TV4.SetActive(false);

      if (areLightsOn)
      {
        if (tvIsOn)
        {
          TVOFF_2.SetActive(true);
          Room2.SetActive(true);
          TV2.SetActive(true);
        }
        else
        {
          TVOFF_1.SetActive(true);
          Room1.SetActive(true);
          TV1.SetActive(true);
        }
        areLightsOn = false;
      }
      else
      {
        if (tvIsOn)
        {
          TVON_2.SetActive(true);
          Room4.SetActive(true);
          TV4.SetActive(true);
        }
        else
        {
          TVON_1.SetActive(true);
          Room3.SetActive(true);
          TV3.SetActive(true);
        }
        areLightsOn = true;
      }

      // State 0 means the lights are now on, 1 that they are off.
      interactiveObject.interactive.setState(areLightsOn?0:1);
    }

    void Update()
    {
      
    }
  }
}
