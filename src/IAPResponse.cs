/// <summary>
/// What a billing request answers: whether it succeeded and what it gave.
/// </summary>
public class IAPResponse<T>
{
    public bool isSucceed;
    public T data;
}
