using UnityEngine.InputSystem;

/// <summary>
/// The class Unity's Input System generates from the IA_Player actions asset: the map Player.
/// </summary>
public class IA_Player
{
    public PlayerActions Player { get; } = new PlayerActions();

    public void Enable() => Player.SetEnabled(true);

    public void Disable() => Player.SetEnabled(false);

    public class PlayerActions
    {
        public InputAction Move { get; } = new InputAction("Move");
        public InputAction Attack { get; } = new InputAction("Attack");
        public InputAction ToggleMap { get; } = new InputAction("ToggleMap");
        public InputAction UnlockRoom { get; } = new InputAction("UnlockRoom");
        public InputAction ForceUpdateHealth { get; } = new InputAction("ForceUpdateHealth");

        internal void SetEnabled(bool bEnabled)
        {
            foreach (InputAction action in new[] { Move, Attack, ToggleMap, UnlockRoom, ForceUpdateHealth })
            {
                if (bEnabled) action.Enable();
                else action.Disable();
            }
        }
    }
}
