/// <summary>
/// An action that CogActionSequencer plays, one after another.
/// </summary>
public interface CogAction
{
  void Play();
  bool Finished { get; }
}
