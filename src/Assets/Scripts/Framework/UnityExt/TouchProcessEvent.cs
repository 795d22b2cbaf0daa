/// <summary>
/// the phase of a touch as the scenes handle it (see TouchProcessEventExt.ToTouchProcessEvent).
/// </summary>
public enum TouchProcessEvent {
    None,
    Down,
    Press,
    Up,
}
