/// <summary>
/// Player message; its integer type can be compared with the nested enum, where FriendRequest is 0.
/// </summary>
public class Message {
    public int type;
    public enum Type {FriendRequest}

    public string text, data;
    public string sender, sender_id, receiver_id;
}
