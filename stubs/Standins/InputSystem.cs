// Stand-in for the Unity engine's input system (UnityEngine.InputSystem): an enabled action fires
// performed when the control it is bound to is pressed through Press.
using System;
using System.Collections.Generic;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        private static readonly List<InputAction> enabled = new List<InputAction>();
        private readonly string binding;

        public InputAction(string name = null, string binding = null)
        {
            this.binding = binding;
        }

        public event Action<CallbackContext> performed;

        public void Enable()
        {
            enabled.Add(this);
        }

        // Stand-in only: presses the control at a path such as <Keyboard>/rightArrow.
        public static void Press(string controlPath)
        {
            foreach (var action in enabled.ToArray())
            {
                if (action.binding == controlPath)
                    action.performed?.Invoke(new CallbackContext());
            }
        }

        public struct CallbackContext
        {
        }
    }
}
