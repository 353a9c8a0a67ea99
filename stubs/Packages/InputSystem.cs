// Stand-in for Unity's Input System package: actions with performed/canceled callbacks and a
// value. The keyboard's part is host side: InputAction.Press and InputAction.Release act on the
// enabled actions of that name.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.InputSystem
{
    public class InputAction
    {
        static readonly List<InputAction> enabledActions = new List<InputAction>();
        object value;

        public InputAction(string name) => this.name = name;

        public string name { get; }
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public void Enable()
        {
            if (!enabledActions.Contains(this)) enabledActions.Add(this);
        }

        public void Disable()
        {
            enabledActions.Remove(this);
            value = null;
        }

        public T ReadValue<T>() => value is T typed ? typed : default;

        public static void Press(string actionName, object inValue)
        {
            foreach (var action in enabledActions.Where(a => a.name == actionName).ToList())
            {
                action.value = inValue;
                action.performed?.Invoke(new CallbackContext(action));
            }
        }

        public static void Release(string actionName)
        {
            foreach (var action in enabledActions.Where(a => a.name == actionName).ToList())
            {
                action.value = null;
                action.canceled?.Invoke(new CallbackContext(action));
            }
        }

        public readonly struct CallbackContext
        {
            readonly InputAction action;
            internal CallbackContext(InputAction action) => this.action = action;
            public T ReadValue<T>() => action.ReadValue<T>();
        }
    }
}
