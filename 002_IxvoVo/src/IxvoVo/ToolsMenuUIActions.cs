/*
 * Drives a tools menu whose state combines two things: whether the GameObject is visible, and
 * whether the tools ring is rotated open to 0 degrees (active) or turned away to -90 degrees
 * (inactive). Button handlers and the show/hide helpers all go through setToolsMenuState. It picks
 * the steps of showing, hiding and ring animation needed to get from the current state to the
 * target, then records the new state. The ring animation is a coroutine on this component, so it
 * can only start while the GameObject is active; that is why hidden transitions briefly show the
 * menu. A measurement tool button reflects MeasuringToolManager's engaged flag in its sprite and
 * background, and pointer enter/exit lock and unlock camera movement.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace IxvoVo {
    public class ToolsMenuUIActions : MonoBehaviour
    {
        #region Enums
        public enum ToolsMenuState
        {
            InvisibleInactive,
            InvisibleActive,
            InactiveTools,
            ActiveTools
        }
        #endregion


        #region Public Attributes
        public GameObject ToolsButton;
        public RectTransform ToolsRing;
        public GameObject MeasurementToolButton;
        public Image MeasurementToolBackground;
        public Sprite NormalToolsImage;
        public Sprite ActiveToolsImage;
        public Sprite NormalMeasurementImage;
        public Sprite ActiveMeasurementImage;

        #endregion
        /// <summary>
        /// Count of animateMenu coroutines holding the ring. A new animation waits in 0.1 s steps
        /// until it is zero, so only one rotation runs at a time.
        /// </summary>
        private int oneLock = 0;
        #region Attributes
        /// <summary>
        /// Starts as InvisibleInactive, the enum's default value, so the first transition treats
        /// the menu as hidden and retracted whatever the scene set up.
        /// </summary>
        internal ToolsMenuState state;
        #endregion

        #region MonoBehaviour functions
        // Use this for initialization
        void Start()
        {
            // Windowed AR clients get the whole menu scaled up by 1.5 on every axis.
            if (ClientChooser.isWindowedARClient())
            {
                this.GetComponent<RectTransform>().localScale = new Vector3(1.5f, 1.5f, 1.5f);
            }
        }

        // Update is called once per frame
        void Update()
        {
        }
        #endregion
        public void clickToolsButton()
        {
            if(MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.ignoreTouchOnOtherUI = true;  //this stops the MobileUIroot from top level processing this message.
            }

            // Clicks only toggle between the two visible states; in either invisible state a click
            // does nothing.
            if (state == ToolsMenuState.ActiveTools)
            {
                setToolsMenuState(ToolsMenuState.InactiveTools);
            }
            else if (state == ToolsMenuState.InactiveTools)
            {
                setToolsMenuState(ToolsMenuState.ActiveTools);
            }
        }

        /// <summary>
        /// Only an open, visible ring is retracted; a hidden menu keeps its remembered open state.
        /// </summary>
        public void retractMenuAfterToolUse()
        {
            if(state == ToolsMenuState.ActiveTools)
            {
                setToolsMenuState(ToolsMenuState.InactiveTools);
            }
        }

        #region Tools Button Functionality

        /// <summary>
        /// Camera movement stays locked while the pointer is over the tools button and is unlocked
        /// by toolsButtonExited, so each enter needs a matching exit.
        /// </summary>
        public void toolsButtonEntered()
        {
            UserInteractionManager.Instance.LockCameraMovement();
        }

        public void toolsButtonExited()
        {
            UserInteractionManager.Instance.UnlockCameraMovement();
        }
        #endregion

        #region Measurement Tool Functionality
        /// <summary>
        /// Used both while the pointer hovers the measurement button and while the tool is engaged.
        /// </summary>
        private Color hoverColor = new Color(0.22745098f, 0.8666667f, 0.8f, 0.61f);

        public void measurementToolEntered()
        {
            MeasurementToolBackground.color = hoverColor; //teal with transparency. #3ADDCC9B
            UserInteractionManager.Instance.LockCameraMovement();
        }

        /// <summary>
        /// On exit, the background falls back to white if the tool is engaged, otherwise to fully
        /// transparent. The hover colour set by doMeasureToggle is therefore replaced once the
        /// pointer leaves.
        /// </summary>
        public void measurementToolExited()
        {
            if (MeasuringToolManager.Instance.isEngaged())
            {
                MeasurementToolBackground.color = Color.white;
            }
            else
            {
                MeasurementToolBackground.color = Color.clear;
            }
            UserInteractionManager.Instance.UnlockCameraMovement();
        }

        public void clickMeasureToolButton()
        {
            if (MobileUIRootActions.Instance != null)
            {
                MobileUIRootActions.Instance.ignoreTouchOnOtherUI = true;  //this stops the MobileUIroot from top level processing this message.
            }
            // doMeasureToggle is handed to MeasuringToolManager as a callback. The button's sprite
            // and colour change only when that callback is invoked, not directly by this click.
            MeasuringToolManager.Instance.clickMeasureToolButton(doMeasureToggle, MeasuringToolManager.Instance.defaultMeasureToolAction);
        }

        /// <summary>
        /// The parameters are not read; the visuals follow MeasuringToolManager's engaged flag at
        /// the moment of the call.
        /// </summary>
        private void doMeasureToggle(object[] parameters)
        {
            // Expects the icon Image on the button's first child; a button without children throws
            // here.
            Image buttonImage = MeasurementToolButton.transform.GetChild(0).gameObject.GetComponent<Image>();
            if (MeasuringToolManager.Instance.isEngaged())
            {
                buttonImage.sprite = ActiveMeasurementImage;
                MeasurementToolBackground.color = hoverColor;
            }
            else
            {
                buttonImage.sprite = NormalMeasurementImage;
                MeasurementToolBackground.color = Color.clear;
            }
        }
        #endregion

        #region Menu Management Functions
        /// <summary>
        /// Requesting the current state is a no-op. Otherwise the outer switch selects on the old
        /// state and the inner switch on the target, and the pair picks the calls to make.
        /// </summary>
        public void setToolsMenuState(ToolsMenuState newState)
        {
            if (newState == state)
            {
                return;
            }

            switch (state)
            {
                case ToolsMenuState.InvisibleInactive:
                    switch (newState)
                    {
                        // With immediate true and no other animation holding oneLock, the
                        // coroutine runs to completion inside StartCoroutine. The ring is
                        // therefore already open before hideMenu deactivates the object.
                        case ToolsMenuState.InvisibleActive:
                            showMenu();
                            activateMenu(true);
                            hideMenu();
                            break;
                        case ToolsMenuState.InactiveTools:
                            showMenu();
                            break;
                        // The ring animates open only after showMenu, because StartCoroutine needs
                        // an active GameObject.
                        case ToolsMenuState.ActiveTools:
                            showMenu();
                            activateMenu();
                            break;
                    }
                    break;
                case ToolsMenuState.InactiveTools:
                    switch (newState)
                    {
                        case ToolsMenuState.InvisibleInactive:
                            hideMenu();
                            break;
                        // Already visible, so only the snap-open and the hide are needed.
                        case ToolsMenuState.InvisibleActive:
                            activateMenu(true);
                            hideMenu();
                            break;
                        case ToolsMenuState.ActiveTools:
                            activateMenu();
                            break;
                    }
                    break;
                case ToolsMenuState.ActiveTools:
                    switch (newState)
                    {
                        case ToolsMenuState.InvisibleInactive:
                            // The ring snaps closed before hiding, because coroutines halt when
                            // their GameObject is deactivated.
                            deactivateMenu(true);   //retracts without animation
                            hideMenu();
                            break;
                        // The ring is left at its open rotation, so showing it again later needs
                        // no animation.
                        case ToolsMenuState.InvisibleActive:
                            hideMenu();
                            break;
                        case ToolsMenuState.InactiveTools:
                            deactivateMenu();
                            break;
                    }
                    break;
                case ToolsMenuState.InvisibleActive:
                    switch (newState)
                    {
                        // The menu is shown first only so the immediate retract coroutine can
                        // start; it finishes before hideMenu runs.
                        case ToolsMenuState.InvisibleInactive:
                            showMenu();
                            deactivateMenu(true); //retracts without animation
                            hideMenu();
                            break;
                        // Going from hidden-open to visible-closed snaps the ring shut rather than
                        // animating it.
                        case ToolsMenuState.InactiveTools:
                            showMenu();
                            deactivateMenu(true);
                            break;
                        // The ring is already open from when the menu was hidden, so showing it is
                        // enough.
                        case ToolsMenuState.ActiveTools:
                            showMenu();
                            break;
                    }
                    break;
            }
            // The state is recorded after the transition calls, including for target values that
            // no inner case handles.
            state = newState;
        }
        /// <summary>
        /// Sets the normal tools sprite and rotates the ring to -90 degrees (dir 1); immediate
        /// skips the half-second ease.
        /// </summary>
        private void deactivateMenu(bool immediate=false)
        {
            ToolsButton.GetComponent<Button>().image.sprite = NormalToolsImage;

            StartCoroutine(animateMenu(1,immediate));
        }

        /// <summary>
        /// Sets the active tools sprite and rotates the ring to 0 degrees (dir -1).
        /// </summary>
        private void activateMenu(bool immediate = false)
        {
            ToolsButton.GetComponent<Button>().image.sprite = ActiveToolsImage;

            StartCoroutine(animateMenu(-1,immediate));
        }

        private void hideMenu()
        {
            this.gameObject.SetActive(false);
        }

        private void showMenu()
        {
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Eases the ring's z rotation over 0.5 s with a half cosine. Opening goes from -90 to 0
        /// and closing from 0 to -90. Example: opening at 0.25 s gives timeCorrection π/2, cos 0,
        /// rotCorrection 0.5, so z = 0.5 × 90 − 90 = −45.
        /// </summary>
        private IEnumerator animateMenu(int dir, bool immediate)
        {
            while (oneLock > 0)
            {
                yield return new WaitForSeconds(.1f);
            }
            oneLock++;
            // Holds the time the animation started; elapsed time is measured against it.
            float timeElapsed = Time.time;
            float rotAmount;
            Vector3 finalRot;

            if (dir < 0)
            {
                rotAmount = -90;
                finalRot = new Vector3(0, 0, 0);
            }
            else
            {
                rotAmount = 0;
                finalRot = new Vector3(0, 0, -90);
            }
            // Immediate calls skip the loop entirely, and so do calls that waited for the lock,
            // once their wait makes no difference to the final snap.
            while (Time.time - timeElapsed < .5f && !immediate)
            {
                float toq = Time.time - timeElapsed;
                float timeCorrection = (toq / .5f) * Mathf.PI;
                // Maps elapsed time 0 to 0.5 s onto rotCorrection rising from 0 to 1, slow at both
                // ends. Closing negates it so z goes from 0 toward −90.
                float rotCorrection = 1 - Mathf.Clamp(Mathf.Cos(timeCorrection % Mathf.PI) * .5f + .5f, 0, 1);
                if (dir > 0)
                {
                    rotCorrection = -rotCorrection;
                }
                Vector3 newRot = ToolsRing.localRotation.eulerAngles;
                newRot.z = rotCorrection * 90 + rotAmount;
                ToolsRing.localRotation = Quaternion.Euler(newRot);
                yield return null;
            }
            // Snaps to the exact end angle, since the last frame inside the loop stops short of
            // it.
            ToolsRing.localRotation = Quaternion.Euler(finalRot);
            oneLock--;
        }
        #endregion

        #region Other Interface Functions
        /// <summary>
        /// Making the menu visible keeps the ring's open or closed state; visible states are left
        /// alone.
        /// </summary>
        internal void showIfNotShown()
        {
            if (state == ToolsMenuState.InvisibleInactive)
            {
                setToolsMenuState(ToolsMenuState.InactiveTools);
            }
            else if (state == ToolsMenuState.InvisibleActive)
            {
                setToolsMenuState(ToolsMenuState.ActiveTools);
            }
        }

        /// <summary>
        /// The mirror of showIfNotShown: hiding keeps whether the ring was open.
        /// </summary>
        internal void hideIfNotHidden()
        {
            if (state == ToolsMenuState.InactiveTools)
            {
                setToolsMenuState(ToolsMenuState.InvisibleInactive);
            }
            else if (state == ToolsMenuState.ActiveTools)
            {
                setToolsMenuState(ToolsMenuState.InvisibleActive);
            }
        }
        #endregion

    }
}
