/*
 * Wraps Input System actions: Start enables them all, GetAxis maps each Axis to an analog read,
 * and GetButtonDown maps it to a one-frame press. Menu uses a flag set by the performed callback
 * and cleared in LateUpdate, instead of the action's triggered property.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class GdInput : MonoBehaviour
{
    public InputAction runAction;
    public InputAction lookAction;
    public InputAction jumpAction;
    public InputAction digAction;
    public InputAction throwAction;
    public InputAction doAction;
    public InputAction menuAction;
    bool menuPressed = false;

    // Start is called before the first frame update
    void Start()
    {
        runAction.Enable();
        lookAction.Enable();
        jumpAction.Enable();
        digAction.Enable();
        throwAction.Enable();
        doAction.Enable();
        menuAction.Enable();
        // The flag stays true from the performed callback until this frame's LateUpdate.
        menuAction.performed += ctx => menuPressed = true;
    }

    // LateUpdate is called once per frame, after every Update
    void LateUpdate()
    {
        // The flag is cleared after every script's Update, so each of them sees the press for one
        // frame.
        menuPressed = false;
    }

    public float GetAxis(Axis a)
    {
        // Vertical reads lookAction and Horizontal reads runAction. Any unmapped value returns 0.
        switch(a)
        {
            case (Axis.Vertical):
                return lookAction.ReadValue<float>();
            case (Axis.Horizontal):
                return runAction.ReadValue<float>();
            case (Axis.Jump):
                return jumpAction.ReadValue<float>();
            case (Axis.Dig):
                return digAction.ReadValue<float>();
            case (Axis.Throw):
                return throwAction.ReadValue<float>();
            case (Axis.Do):
                return doAction.ReadValue<float>();
            case (Axis.Menu):
                return menuAction.ReadValue<float>();
            default: return 0;
        }
    }

    /// <summary>
    /// triggered is true only in the frame the action fires. Horizontal and Vertical always return
    /// false here.
    /// </summary>
    public bool GetButtonDown(Axis a)
    {
        switch (a)
        {
            case (Axis.Jump):
                return jumpAction.triggered;
            case (Axis.Dig):
                return digAction.triggered;
            case (Axis.Throw):
                return throwAction.triggered;
            case (Axis.Do):
                return doAction.triggered;
            case (Axis.Menu):
                return menuPressed;
            default: return false;
        }
    }
}
