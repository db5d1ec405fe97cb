/*
 * Turns either a held map click or the Move action into one of eight step directions and sends it
 * to the server as a MOVE command, at most once every 0.1 seconds of game time. Holding
 * MultiSelect or BulkSelect sets Inventory's static flag of the same name for as long as the
 * action is held, which changes how SelectItem treats clicks.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

public class IngameInputHandler : MonoBehaviour
{
    float last_move;

    public InputActionAsset InputAction;
    public GameObject InventoryPanel;

    /// <summary>
    /// Indexed [row, col], where row 0 means positive y and col 2 means positive x; the centre
    /// entry is never sent because FixedUpdate returns before using it.
    /// </summary>
    static readonly byte[,] move_dirs = { { 8, 1, 2 }, { 7, 0, 3 }, { 6, 5, 4 } };

    InputAction move_action;
    InputAction click_map_action;
    InputAction multiselect_action;
    InputAction bulkselect_action;
    InputAction apply_action;
    InputAction bag_action;

    // Start is called before the first frame update
    void Start()
    {
        var player_input = GetComponent<PlayerInput>();
        // Fixing the scheme to keyboard and mouse, with auto switching off, keeps PlayerInput from
        // changing schemes when another device is used.
        player_input.SwitchCurrentControlScheme("Keyboard&Mouse", Keyboard.current);
        player_input.neverAutoSwitchControlSchemes = true;

        move_action = InputAction.FindAction("Move");
        move_action.Enable();

        click_map_action = InputAction.FindAction("ClickMap");
        click_map_action.Enable();

        multiselect_action = InputAction.FindAction("MultiSelect");
        multiselect_action.started += enable_multiselect;
        multiselect_action.canceled += disable_multiselect;
        multiselect_action.Enable();

        bulkselect_action = InputAction.FindAction("BulkSelect");
        bulkselect_action.started += enable_bulkselect;
        bulkselect_action.canceled += disable_bulkselect;
        bulkselect_action.Enable();
    }

    void enable_bulkselect(InputAction.CallbackContext obj) {
        Inventory.BulkSelect = true;
    }

    void disable_bulkselect(InputAction.CallbackContext obj) {
        Inventory.BulkSelect = false;
    }

    void enable_multiselect(InputAction.CallbackContext obj) {
        Inventory.MultiSelect = true;
    }

    void disable_multiselect(InputAction.CallbackContext obj) {
        Inventory.MultiSelect = false;
    }

    /// <summary>
    /// Zeroes each axis whose size is below threshold and leaves the other axis untouched; with
    /// 0.4, (0.3, 0.9) becomes (0, 0.9), a straight step up.
    /// </summary>
    static Vector2 clamp_directions(Vector2 dir, float threshold) {
        if (Mathf.Abs(dir.x) < threshold)
            dir.x = 0;

        if (Mathf.Abs(dir.y) < threshold)
            dir.y = 0;

        return dir;
    }

    public void FixedUpdate () {

        /* Don't do anything if window is inactive */
        if (!Application.isFocused)
            return;

        /* Calculate move direction */
        if (Time.time - last_move >= 0.1) {

            var mv_dir = Vector2.zero;

            // The map click steers only while no UI element is under the pointer or selected.
            if (click_map_action.phase >= InputActionPhase.Started && 
                !EventSystem.current.IsPointerOverGameObject() && EventSystem.current.currentSelectedGameObject == null) {

                mv_dir = Camera.main.ScreenToWorldPoint(Input.mousePosition);

                // The world point is turned 45 degrees before it is classified; (0, 2) becomes
                // about (-1.41, 1.41), both parts pass the threshold of 1, and the step is
                // move_dirs[0, 0].
                Quaternion rotation = Quaternion.Euler(0, 0, 45f);
                mv_dir = rotation * mv_dir;

                mv_dir = clamp_directions(mv_dir, 1f);

                if (mv_dir.magnitude < 1f) {
                    mv_dir.Normalize();
                    mv_dir *= 2f;
                }
            }
            else if (EventSystem.current.currentSelectedGameObject?.GetComponent<InputField>() != null) {
                // If we're selecting an input field, don't start walking around
                return;
            }
            else {
                mv_dir = move_action.ReadValue<Vector2>();
                mv_dir = clamp_directions(mv_dir, 0.4f);
            }

            // The direction is chosen by sign alone, so any component that survives clamping
            // counts fully; (0.5, -0.7) gives row 2, col 2.
            if (mv_dir.magnitude > 0.2) {
                byte row, col;

                if (mv_dir.y > 0)
                    row = 0;
                else if (mv_dir.y == 0)
                    row = 1;
                else
                    row = 2;

                if (mv_dir.x > 0)
                    col = 2;
                else if (mv_dir.x == 0)
                    col = 1;
                else
                    col = 0;

                // Just give up if we don't know where to go (WSAD keys conflict)
                if (row == 1 && col == 1)
                    return;

                SockBuf buf = new SockBuf(NetworkManager.CommandsCS.MOVE );
                buf.AddByte(move_dirs[row, col]);
                buf.AddByte(0);
                Global.Network?.Send(buf.Finish());
                // last_move advances only when a step is taken, so frames without input don't
                // delay the next step.
                last_move = Time.time;
            }
        }
    }

}
