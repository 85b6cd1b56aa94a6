/// <summary>
/// The two player slots; A is 0, which is also the default value, and B is 1.
/// </summary>
public enum PlayerId { A, B }
