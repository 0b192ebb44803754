/*
 * Reads player input. DriftUp reports whether the drift input is released, Update routes the
 * Escape/back key by game state, and FixedUpdate turns single-finger drags in the garage into spin
 * velocity. The static touchZeroed is cleared by Reset and set again only once no touches are
 * seen, so a touch held over from before Reset does not count as drift until it is lifted.
 * Multi-touch is disabled in Awake, so only one finger is reported.
 */
using UnityEngine;

public class HtrControls : MonoSingleton<HtrControls>
{

    [SerializeField]
    private float garageRotationSpeed;
    [SerializeField]
    private float garageRotationDamping;
    [SerializeField]
    private float minGarageTouchY;
    [SerializeField]
    private float maxGarageTouchY;

    private bool tapToReplay;
    private bool replayTouchZeroed;

    public static bool DriftUp
    {
        get
        {
            // True outside the Game state, before the touch has been zeroed, or when no mouse
            // button, Space key or touch is held.
            return HtrGame.CurrentState != HtrGame.State.Game || !(touchZeroed && (Input.GetMouseButton(0) ||
                                                                                   Input.GetKey(KeyCode.Space) ||
                                                                                   Input.touchCount > 0));
        }
    }

    public static bool Touch
    {
        get
        {
            return Input.touchCount > 0 || Input.GetMouseButton(0);
        }
    }

    public void Reset()
    {
        touchZeroed = false;
        tapToReplay = false;
    }

    private void Awake()
    {
        Input.multiTouchEnabled = false;
    }

    static bool touchZeroed = false;
    
    private float curGarageRotationSpeed;

    private Vector2? lastPos = null;

    private int lastTouchCount;

    private void Update()
    {
        if (!touchZeroed && Input.touchCount == 0)
        {
            touchZeroed = true;
        }
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // Back is ignored while the FTUE panel is visible, or in the garage while its intro is
            // pending and not yet shown.
            if (PanelManager.PanelLookup[PanelID.FTUE].gameObject.activeInHierarchy 
                || (HtrGame.CurrentState == HtrGame.State.Garage && UI_Garage.S_ShowGarageNuf && !UI_Garage.S_GarageNufShown))
            {
                return;
            }
            
            // An open popup takes the key first, and otherwise nothing happens while the unlock
            // screen is active.
            if (PopupWindowUI.instance.IsShowing())
            {
                PopupWindowUI.instance.CancelCallback.Invoke();
            }
            else if (!UI_Unlock.Inst.isActiveAndEnabled)
            {
                switch (HtrGame.CurrentState)
                {
                    case HtrGame.State.MainMenu:
                        if (PanelManager.PanelLookup[PanelID.Store].isActiveAndEnabled)
                        {
                            PanelManager.PanelLookup[PanelID.Store].NavigateBack();
                        }
                        else if (PanelManager.PanelLookup[PanelID.Settings].isActiveAndEnabled)
                        {
                            PanelManager.PanelLookup[PanelID.Settings].NavigateBack();
                        }
                        break;
                    case HtrGame.State.Garage:
                        UI_Garage.Inst.CloseGarage();
                        break;
                    // In game, Back pauses and also stops the score tick loops so they do not keep
                    // playing under the pause panel.
                    case HtrGame.State.Game:
                        PanelManager.Instance.Transition(PanelID.Pause, "On");
                        HtrGame.Paused = true;
                        AudioController.Stop("Score_Tick_Final_Loop");
                        AudioController.Stop("Score_Tick_Loop");
                        break;
                    case HtrGame.State.Eor:
                        UI_EOR.Inst.Reset();
                        break;
                }
            }
        }

        lastTouchCount = Input.touchCount;
    }

    private void FixedUpdate()
    {
        if (HtrGame.CurrentState == HtrGame.State.Garage)
        {
            // The touch must lie within a vertical band given as fractions of screen height. For
            // example, min 0.2 and max 0.8 on a 1000-pixel screen accept y in (200, 800].
            if (Input.touchCount == 1
                && Input.touches[0].position.y > minGarageTouchY * Screen.height
                && Input.touches[0].position.y <= maxGarageTouchY * Screen.height)
            {
                if (lastPos.HasValue)
                {
                    Vector2 delta = Input.touches[0].position - lastPos.Value;
                    // The speed is the fraction of screen width moved per step. For example, 54 px
                    // on a 1080-pixel width is 0.05, and with a speed of 100 and a fixedDeltaTime
                    // of 0.02 this gives 250, or -5 of rotation per step below.
                    curGarageRotationSpeed = (delta.x / Screen.width) * garageRotationSpeed / Time.fixedDeltaTime;
                }
                lastPos = Input.touches[0].position;
            }
            else
            {
                // Once released the spin decays by the damping factor each step, and clearing
                // lastPos stops the next touch's first step from producing a jump.
                curGarageRotationSpeed *= garageRotationDamping;
                lastPos = null;
            }
            Garage.Inst.AddGarageRotation(-curGarageRotationSpeed * Time.deltaTime);
        }
    }

    public void EnableTapToReplay()
    {
        tapToReplay = true;
        replayTouchZeroed = false;
    }
}
