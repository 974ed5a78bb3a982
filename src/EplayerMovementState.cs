/// <summary>
/// The player's three movement modes; SwitchGate sets one and PlayerMovement runs it.
/// </summary>
public enum EplayerMovementState
{
    JumpDash,
    Gravity,
    ZipZap
}
