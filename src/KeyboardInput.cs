/*
 * Each frame, sends Reference with value 1 to InpHandler for every Keymap key pressed this frame
 * and every KeyRelease key released this frame. InpHandler must already be set, as
 * InputHandler.CreateHandler does.
 */
using System;
using UnityEngine;

public class KeyboardInput : InputSystem {

    [Serializable]
    public class KeyMap
    {
        public KeyCode Key;
        public string Reference;
    }

    public KeyMap[] Keymap;
    public KeyMap[] KeyRelease;

	// Update is called once per frame
	public void Update () {
        foreach(var keyPress in Keymap)
        {
            if (Input.GetKeyDown(keyPress.Key))
            {
                InpHandler.HandleInput(keyPress.Reference, 1);
            }
        }
        foreach (var keyPress in KeyRelease)
        {
            if(Input.GetKeyUp(keyPress.Key))
            {
                InpHandler.HandleInput(keyPress.Reference, 1);
            }
        }
	}
}
