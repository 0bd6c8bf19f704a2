// Stand-in for the game's input layer (global namespace, as in the game): named buttons bound to keys,
// and the mouse, read through Unity's Input. The game's scripts read their controls here.
using System.Collections.Generic;
using UnityEngine;

public class ZInput
{
    /// <summary>The game's button bindings, filled by the host as the game's settings would.</summary>
    public static readonly Dictionary<string, KeyCode> m_buttons = new Dictionary<string, KeyCode>();

    public static bool GetButton(string name) => m_buttons.TryGetValue(name, out var key) && Input.GetKey(key);
    public static bool GetButtonDown(string name) => m_buttons.TryGetValue(name, out var key) && Input.GetKeyDown(key);
    public static bool GetButtonUp(string name) => m_buttons.TryGetValue(name, out var key) && Input.GetKeyUp(key);
    public static bool GetMouseButton(int button) => Input.GetMouseButton(button);
    public static bool GetMouseButtonDown(int button) => Input.GetMouseButtonDown(button);
    public static bool GetMouseButtonUp(int button) => Input.GetMouseButtonUp(button);
}
