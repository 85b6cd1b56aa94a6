/// <summary>
/// Turns any object into bytes and reads bytes back as the requested type.
/// </summary>
public interface ISerializer {
    byte[] Write(object graph);
    T Read<T>(byte[] bytes);
}
