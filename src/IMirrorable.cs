/// <summary>
/// Contract for objects that can mirror themselves through a single parameterless call.
/// </summary>
public interface IMirrorable
{
    void Mirror();
}
