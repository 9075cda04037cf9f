/*
 * A debug behaviour that rotates its object with the horizontal and vertical axes and tints its
 * material a different colour for each button.
 */
using UnityEngine;

public class InputTest : MonoBehaviour
{
    private Renderer rend;
    private float rotSpeed = 50f;

    // Start is called before the first frame update
    void Start()
    {
        rend = GetComponent<MeshRenderer>();
    }

    // Update is called once per frame
    void Update()
    {
        if (App.input.GetAxis(Axis.Horizontal) != 0f)
        {
            // Scaled by deltaTime, full deflection turns rotSpeed degrees per second; the minus
            // sign inverts the yaw direction.
            transform.Rotate(0, -Time.deltaTime * rotSpeed * App.input.GetAxis(Axis.Horizontal), 0);
        }
        if (App.input.GetAxis(Axis.Vertical) != 0f)
        {
            transform.Rotate(Time.deltaTime * rotSpeed * App.input.GetAxis(Axis.Vertical), 0, 0);
        }
        if (App.input.GetAxis(Axis.Jump) != 0f)
        {
            // sharedMaterial changes the material used by every renderer sharing it. When several
            // buttons are held, the checks further down overwrite the earlier colours.
            rend.sharedMaterial.SetColor("_Color", Color.blue);
        }
        if (App.input.GetAxis(Axis.Dig) != 0f)
        {
            rend.sharedMaterial.SetColor("_Color", Color.red);
        }
        if (App.input.GetAxis(Axis.Throw) != 0f)
        {
            rend.sharedMaterial.SetColor("_Color", Color.green);
        }
        if (App.input.GetButtonDown(Axis.Do))
        {
            rend.sharedMaterial.SetColor("_Color", Color.magenta);
        }
        if (App.input.GetButtonDown(Axis.Menu))
        {
            rend.sharedMaterial.SetColor("_Color", Color.white);
        }
    }
}
