/// <summary>
/// Codes in the response field of the server's RPC results (Result.response); None means success.
/// </summary>
public static class Error
{
    public const int None = 0;
}
