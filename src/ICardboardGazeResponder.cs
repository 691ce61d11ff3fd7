/// <summary>
/// Callbacks for an object notified as gaze enters, leaves or triggers it.
/// </summary>
public interface ICardboardGazeResponder
{
    void OnGazeEnter();
    void OnGazeExit();
    void OnGazeTrigger();
}
