// Stand-in for UnityEngine.InputSystem: Press fires performed on the enabled actions bound to the
// control.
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
