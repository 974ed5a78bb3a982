using UnityEngine.InputSystem;

/// <summary>
/// The game's input actions, as generated from its input asset: one map with the one button on
/// the space key.
/// </summary>
public class IA_Player
{
    public PlayerMapActions PlayerMap { get; } = new PlayerMapActions();

    public class PlayerMapActions
    {
        public InputAction OneBtn { get; } = new InputAction("OneBtn", binding: "<Keyboard>/space");

        public void Enable()
        {
            OneBtn.Enable();
        }

        public void Disable()
        {
            OneBtn.Disable();
        }
    }
}
