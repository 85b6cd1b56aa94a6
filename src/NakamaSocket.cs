/*
 * Keeps one Nakama realtime socket for a two-player match. It connects and reconnects, matchmakes
 * in timed rounds or by a friend's shared secret, falls back to a computer opponent, and relays
 * game messages both ways. Socket callbacks only enqueue matchmaker results and match states into
 * statesQueue. Update drains that queue, raises one public event per message by its OpCode, then
 * runs the heartbeat and the matchmaking timer. Outgoing messages are byte payloads tagged with an
 * OpCode, and most are remembered in lastMatchStatePacket so the newest can be resent after a
 * reconnect.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Nakama;
using System.Text;
using System.Collections;

using Nakama.TinyJson;
using Color = UnityEngine.Color;


internal class NakamaSocket : MonoBehaviour
{
    private ISerializer serializer { get; set; }

    #region Events

    #region Shot Play
    public event Action<ShotData> OnTurn;
    public event Action<ShotData> OnShot;
    public event Action<ShotTimeoutData> OnShotTimeout;
    public event Action<bool> OnPongLost;
    public event Action<bool> OnPongLag;
    public event Action<ShotAckData> OnShotAck;
    #endregion

    #region Cue Drag
    public event Action<SVector> OnAiming;
    public event Action<SVector> OnCueDrag;
    public event Action<SVector> OnEightBallPocket;
    public event Action OnCueDragStart;
    public event Action OnCueDragEnd;
    #endregion

    #region Match

    public event Action<int> OnMatch;
    public event Action<string> OnClosed;
    public event Action OnConnected;
    public event Action OnReconnectFailed;
    public event Action<int> OnChat;
    public event Action<PlayerId> OnEnd;
    public event Action<OtherPlayerGameData> OnOtherPlayerDataRecieved;

    #endregion

    #endregion

    /// <summary>
    /// Newest packet sent by the Send methods that set it; Connected resends it after rejoining a
    /// match. Pings, chat, drag start/end and eight-ball messages are sent directly and never
    /// stored here, nor is an End without a winner.
    /// </summary>
    MatchStatePacket lastMatchStatePacket; 

    #region Agents

    public IMatch match;
    private ISocket socket;

    #endregion

    #region Health of Connection
    private Ping sentPing;
    private Ping recvPing;
    /// <summary>
    /// True while the opponent counts as reachable; Heartbeat compares against it so OnPongLost
    /// fires only when the state changes, not every frame.
    /// </summary>
    private bool isPeerOnline;
    #endregion


    #region Public APIs
    public bool IsConnected { get { return socket.IsConnected; } }
    public int turn { get; set; }
    /// <summary>
    /// Filled by socket callbacks and emptied in Update, so the events below are raised from
    /// Unity's Update loop rather than from inside the socket's callbacks.
    /// </summary>
    public Queue<object> statesQueue = new Queue<object>();
    public List<IMatchmakerUser> matchUsers { get; set; }
    #endregion



    #region Private APIs

    NakamaConnection connection;
    private bool isReconnecting = false;
    /// <summary>
    /// Time.time at which the current ranked matchmaking round gives up; any negative value means
    /// no round is being timed.
    /// </summary>
    private float matchIterationTime = -1;
    /// <summary>
    /// Member values are the message ids on the wire, counted from Start = 0 in declaration order.
    /// Both players need the same order, so inserting or reordering members changes every later id.
    /// Start and Positions have no case in DispatchState and are ignored when received.
    /// </summary>
    public enum OpCode
    {
        Start,
        Shot,
        Positions,
        Aim,
        Turn,
        CueDrag,
        CueDragStart,
        CueDragEnd,
        ShotAck,
        Ping,
        ShotTimeout,
        ChatMessage,
        OtherPlayerGameData,
        EightBallPocket,
        End
    }

    public async void Connect()
    {
        connection = Singleton<NakamaConnection>.Instance;
        if (serializer == null)
            serializer = new ByteSerializer();

        // Any earlier socket is detached and closed before the new one is made, so only one socket
        // ever feeds the queue.
        CloseLastSocket();
        socket = connection.NewSocket();
        socket.Connected += Connected;
        socket.ReceivedMatchState += ReceivedMatchState;
        socket.Closed += ClosedUnexpected;
        // Inside this class OnClosed and OnConnected are the event delegates as they stand right
        // now, so only handlers added to those events before Connect runs are attached to the
        // socket.
        socket.Closed += OnClosed;
        socket.Connected += OnConnected;
        socket.ReceivedMatchmakerMatched += ReceivedMatchmakerMatched;

        try
        {
            // Connects without appearing online and allows up to 30 seconds for the connection.
            await socket.ConnectAsync(connection.session, false, 30);
        }
        catch (Exception e)
        {
            if (e is ApiResponseException apiException)
            {
                // A 401 means the session was rejected: authenticate again and retry once, and if
                // there is still no valid session tell listeners through OnReconnectFailed. Other
                // API status codes end here without a log.
                if (apiException.StatusCode == 401)
                {
                    await connection.Authenticate();
                    if (connection.session != null && !connection.session.IsExpired)
                    {
                        await socket.ConnectAsync(connection.session, false, 30);
                    }
                    else
                    {
                        OnReconnectFailed?.Invoke();
                    }
                }
            }
            else
            {
                UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
            }

        }

    }
    
    /// <summary>
    /// The flag makes the next Connected call rejoin the current match instead of starting
    /// matchmaking again.
    /// </summary>
    private void Reconnect()
    {
        UnityEngine.Debug.Log("#net Try To Connect Again.");
        isReconnecting = true;
        Connect();
    }

    private void Update()
    {
        // Matchmaker results and match states share one queue, so they are handled in the order
        // they arrived.
        while (statesQueue.Count > 0)
        {
            var state = statesQueue.Dequeue();
            if (state is IMatchState matchState) DispatchState(matchState);
            else if (state is IMatchmakerMatched matchmakerMatched) DispatchMatchAsync(matchmakerMatched);
        }
        Heartbeat();
        IterateMatchRequest();
    }


    private void ReceivedMatchState(IMatchState state)
    {
        statesQueue.Enqueue(state);
    }

    private void ReceivedMatchmakerMatched(IMatchmakerMatched matched)
    {
        // Starting the new opponent as online means Heartbeat's first run sees no change and
        // raises no OnPongLost(false).
        isPeerOnline = true;
        statesQueue.Enqueue(matched);
    }

    private async void Connected()
    {
        if (isReconnecting)
        {
            isReconnecting = false;
            // With no winner this sends an End with an empty payload, which the receiving
            // DispatchState accepts without raising OnEnd; lastMatchStatePacket stays the packet
            // resent below after rejoining.
            RequestEnd();
            if (match != null)
            {
                UnityEngine.Debug.Log($"#net Socket Reconnected. Match: " + match);
                // Rejoins by id on the new socket and replaces match with the server's reply.
                match = await socket.JoinMatchAsync(match.Id);
                if (lastMatchStatePacket != null)
                {
                    SendMatchState(lastMatchStatePacket);
                }

            }
            else if (GameData.friendlySecret > 0)
            {
                // A friendly search has no rounds to add a ticket again, and the old ticket went
                // with the dropped socket.
                AddMatchmakerTicket();
            }
        }
        else
        {
            UnityEngine.Debug.Log($"#net Socket connected.");
            JoinMatch();
        }
    }

    /// <summary>
    /// Every close of a subscribed socket, including drops from the server, starts a new Connect;
    /// CloseLastSocket avoids this only by unsubscribing first.
    /// </summary>
    private void ClosedUnexpected(string reason)
    {
        UnityEngine.Debug.Log($"#net Socket closed.");
        Reconnect();
    }

    private void DispatchState(IMatchState newState)
    {
        // The opcode picks both the payload type given to serializer.Read and the event raised.
        // When an event has no subscriber, ?. skips evaluating the argument, so that payload is
        // never decoded; pings are always decoded.
        switch ((OpCode)newState.OpCode)
        {
            case OpCode.Turn:
                OnTurn?.Invoke(serializer.Read<ShotData>(newState.State));
                break;
            case OpCode.Shot:
                OnShot?.Invoke(serializer.Read<ShotData>(newState.State));
                break;
            case OpCode.ShotTimeout:
                OnShotTimeout?.Invoke(serializer.Read<ShotTimeoutData>(newState.State));
                break;
            case OpCode.Aim:
                OnAiming?.Invoke(serializer.Read<SVector>(newState.State));
                break;
            case OpCode.CueDrag:
                OnCueDrag?.Invoke(serializer.Read<SVector>(newState.State));
                break;
            case OpCode.EightBallPocket:
                OnEightBallPocket?.Invoke(serializer.Read<SVector>(newState.State));
                break;
            case OpCode.CueDragStart:
                OnCueDragStart?.Invoke();
                break;
            case OpCode.CueDragEnd:
                OnCueDragEnd?.Invoke();
                break;
            case OpCode.ShotAck:
                OnShotAck?.Invoke(serializer.Read<ShotAckData>(newState.State));
                break;
            case OpCode.Ping:
                OnPing(serializer.Read<Ping>(newState.State));
                break;
            case OpCode.ChatMessage:
                OnChat?.Invoke(serializer.Read<int>(newState.State));
                break;
            case OpCode.OtherPlayerGameData:
                OnOtherPlayerDataRecieved?.Invoke(serializer.Read<OtherPlayerGameData>(newState.State));
                break;
            case OpCode.End:
                {
                    // An End payload is the text name of a PlayerId member; an empty string means
                    // no winner was suggested and nothing is raised.
                    var result = Encoding.Default.GetString(newState.State);
                    if (result != "")
                        OnEnd.Invoke((PlayerId)Enum.Parse(typeof(PlayerId), result));
                    break;
                }
        }

    }

    private async void DispatchMatchAsync(IMatchmakerMatched matched)
    {
        // Stopping the round timer first keeps IterateMatchRequest from removing the ticket or
        // requesting a computer match while the join is awaited.
        matchIterationTime = -1;
        try
        {
            match = await socket.JoinMatchAsync(matched);
            // Heartbeat starts the new match's ping timestamps afresh.
            sentPing = recvPing = null;
            matchUsers = new List<IMatchmakerUser>();

            int userIndex = 0;

            foreach (var user in matched.Users)
            {
                matchUsers.Add(user);

                // turn is this player's position in the server's user list: if self is the second
                // of the two users, turn = 1. If no user matches, turn keeps its earlier value.
                if (user.Presence.UserId == match.Self.UserId)
                {
                    turn = userIndex;
                }
                userIndex++;
            }

            OnMatch?.Invoke(turn);
            UnityEngine.Debug.LogFormat("#net Matched {0}  Turn: {1}", match.Id, turn);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
    }

    #region Match Iteration
    private int matchIterationIndex = 0;

    private IMatchmakerTicket matchmakerTicket;

    public async void JoinMatch()
    {
        // The server RPC is_force_bot returns a JSON boolean; when true, matchmaking is skipped
        // entirely and a computer match starts after a random delay. A failed call counts as false.
        IApiRpc rpc = await Singleton<NakamaConnection>.Instance.RPC("is_force_bot", "");
        bool isForceBotEnabled = rpc != null && JsonParser.FromJson<bool>(rpc.Payload);
        Debug.Log($"is force bot is {isForceBotEnabled}", Color.cyan, 14f, null);

        if (isForceBotEnabled)
        {
            StartCoroutine(PlayForceBotDelay());
        }
        else
        {
            // Ranked play starts at round 0, so its first ticket uses waitingDeadlines[0]; a
            // friendly search never reads the index.
            if (GameData.friendlySecret > 0) matchIterationIndex = -1;
            else matchIterationIndex = 0;
            AddMatchmakerTicket();
        }
    }

    private IEnumerator PlayForceBotDelay()
    {
        // Waits a random 2 to waitingDeadlines[0] + 2 seconds, e.g. 2 to 12 s when the first
        // deadline is 10, so the bot seems to be found by matchmaking.
        yield return new WaitForSeconds(UnityEngine.Random.Range(2f, connection.remoteConfigs.match.waitingDeadlines[0] + 2));

        matchIterationTime = -1;
        connection.RequestComputerMatch();
    }

    /// <summary>
    /// Runs every frame. With waitingDeadlines [10, 15], the first ticket at t = 0 expires at 10;
    /// its ticket is removed and a new one runs until 25; at 25 the index is 2, equal to Count, so
    /// a computer match is requested and timing stops.
    /// </summary>
    private void IterateMatchRequest()
    {
        if (matchIterationTime < 0)
            return;

        if (Time.time < matchIterationTime)
            return;

        // The removal is not awaited; the next round's ticket is added right after it.
        if (matchmakerTicket != null)
            socket.RemoveMatchmakerAsync(matchmakerTicket);

        if (matchIterationIndex >= connection.remoteConfigs.match.waitingDeadlines.Count)
        {
            matchIterationTime = -1;
            connection.RequestComputerMatch();
            return;
        }
        AddMatchmakerTicket(); 
    }

    private async void AddMatchmakerTicket()
    {
        // Clears any previous match result before a new search begins.
        GameData.endMatchResult = null;

        var wallet = Singleton<NakamaConnection>.Instance.account.wallet;

        // In a Nakama matchmaker query a leading + marks a required term; this string ends in "+",
        // so the rank or secret clause appended below becomes required as well.
        var query = "+properties.region:global +"; 

        Dictionary<string, string> stringProperties = new Dictionary<string, string>();
        Dictionary<string, double> numericProperties = new Dictionary<string, double>();
        stringProperties.Add("region", "global");
        stringProperties.Add("board", GameData.selectedBoard.id); 
        stringProperties.Add("account", JsonWriter.ToJson(connection.account));

        if (GameData.friendlySecret > 0)
        {
            // Equal lower and upper bounds ask for exactly the same secret, e.g. 4821 pairs only
            // with another ticket whose secret is 4821. This branch sets no round deadline.
            query += "properties.secret:>=" + GameData.friendlySecret + " " + "+properties.secret:<=" + GameData.friendlySecret;
            numericProperties.Add("secret", GameData.friendlySecret);
        }
        else
        {
            matchIterationTime = Time.time + connection.remoteConfigs.match.waitingDeadlines[matchIterationIndex]; 
            int minRank;
            int maxRank;
             
            minRank = 0;
            // Every round accepts any rank from 0 to int.MaxValue, and this player's trophy count
            // from the wallet is published as its rank.
            maxRank = int.MaxValue; 

            print($"{matchIterationIndex} -> {matchIterationTime}  [ {minRank} ... {maxRank} ]");
            query += "properties.rank:>=" + minRank + " " + "+properties.rank:<=" + maxRank;
            numericProperties.Add("rank", wallet["trophy"]); 

        }
        UnityEngine.Debug.Log("The query is: " + query);
        try
        {
            // Asks for exactly two players (minimum and maximum count both 2). A failure is
            // logged, and the round index still advances below.
            matchmakerTicket = await socket.AddMatchmakerAsync(query, 2, 2, stringProperties, numericProperties);

        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
        matchIterationIndex++;
    }

    public void LeaveMatch()
    {
        // Clearing the secret makes the next JoinMatch search by rank.
        GameData.friendlySecret = 0;
        try {
            // The leave is not awaited, so failures inside the returned task do not reach this
            // catch.
            socket.LeaveMatchAsync(match);
            match = null;
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
    }

    #endregion

    #region Sending
    public void SendTurn(ShotData data)
    {
        lastMatchStatePacket = new MatchStatePacket(OpCode.Turn, serializer.Write(data));
        SendMatchState(lastMatchStatePacket);
    }

    public void SendShotTimeout(ShotTimeoutData shotTimeoutData)
    {  
        lastMatchStatePacket = new MatchStatePacket(OpCode.ShotTimeout, serializer.Write(shotTimeoutData));
        SendMatchState(lastMatchStatePacket);
    }

    public void SendOtherPlayerGameData(OtherPlayerGameData data)
    {
        lastMatchStatePacket = new MatchStatePacket(OpCode.OtherPlayerGameData, serializer.Write(data));
        SendMatchState(lastMatchStatePacket); 
    }

    private void Heartbeat()
    {
        // Sends a ping every 5 s, the first one at once. By time since the last received ping:
        // over 15 s raises OnPongLost(true) once, 7 to 15 s raises OnPongLag(true) on every frame,
        // and under 7 s raises OnPongLost(false) once after a loss. For example, a ping 9 s ago
        // reports lag each frame.
        if (match == null) return;

        // Both timestamps start at the first call after a match exists, giving the opponent 7 s
        // before the first lag report.
        if (sentPing == null || recvPing == null)
        {
            sentPing = new Ping();
            sentPing.number = 0;
            sentPing.timestamp = DateTime.Now;
            recvPing = new Ping();
            recvPing.number = 0;
            recvPing.timestamp = DateTime.Now;
        }

        if ((DateTime.Now - sentPing.timestamp).TotalSeconds > 5 || sentPing.number == 0)
        {
            sentPing.number++;
            sentPing.timestamp = DateTime.Now;
            socket.SendMatchStateAsync(match.Id, (int)OpCode.Ping, serializer.Write(sentPing));
        }

        if ((DateTime.Now - recvPing.timestamp).TotalSeconds > 15)
        {
            if (isPeerOnline) OnPongLost?.Invoke(true);
            isPeerOnline = false;
            return;
        }

        if ((DateTime.Now - recvPing.timestamp).TotalSeconds > 7)
        {
            OnPongLag?.Invoke(true);
            return;
        }

        if (!isPeerOnline) OnPongLost?.Invoke(false);
        isPeerOnline = true;
    }

    private void OnPing(Ping ping)
    {
        // Only the arrival time matters here; the number is copied but never compared. Each
        // received ping clears any lag report through OnPongLag(false). A ping that comes before
        // Heartbeat has started the timestamps of a new match is dropped.
        if (recvPing == null) return;
        recvPing.number = ping.number;
        recvPing.timestamp = DateTime.Now;
        OnPongLag?.Invoke(false);
    }

    public void RequestEnd(PlayerId? suggestWinner = null)
    {
        // A null winner sends an empty payload, which the receiving DispatchState ignores, and
        // leaves lastMatchStatePacket as it is; otherwise the PlayerId member's name is sent as text.
        var data = Encoding.Default.GetBytes(suggestWinner == null ? "" : suggestWinner.ToString());
        var packet = new MatchStatePacket(OpCode.End, data);
        if (suggestWinner != null) lastMatchStatePacket = packet;
        SendMatchState(packet);
    }

    public void SendShots(ShotData data)
    {
        lastMatchStatePacket = new MatchStatePacket(OpCode.Shot, serializer.Write(data));
        SendMatchState(lastMatchStatePacket);
    }

    public void SendShotAckData(ShotAckData shotAckData)
    {
        lastMatchStatePacket = new MatchStatePacket(OpCode.ShotAck, serializer.Write(shotAckData));
        SendMatchState(lastMatchStatePacket);
    }

    public void SendAim(SVector vector)
    {
        lastMatchStatePacket = new MatchStatePacket(OpCode.Aim, serializer.Write(vector));
        SendMatchState(lastMatchStatePacket);
    }

    public void SendCueBallPosition(SVector vector)
    {
        lastMatchStatePacket = new MatchStatePacket(OpCode.CueDrag, serializer.Write(vector));
        SendMatchState(lastMatchStatePacket);
    }

    public void SendDragStart()
    {
        // This and the direct sends below bypass lastMatchStatePacket, so they are not resent
        // after a reconnect.
        if (match == null) return;

        try
        {
            socket.SendMatchStateAsync(match.Id, (int)OpCode.CueDragStart, "");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
    }

    public void SendEightBallPosition(SVector vector)
    {
        if (match == null) return;

        try
        {
            socket.SendMatchStateAsync(match.Id, (int)OpCode.EightBallPocket, serializer.Write(vector));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
    }

    public void SendDragEnd()
    {
        if (match == null) return;

        try
        {
            socket.SendMatchStateAsync(match.Id, (int)OpCode.CueDragEnd, "");
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
    }

    public void SendChat(int chat)
    {
        if (match == null) return;

        try
        {
            socket.SendMatchStateAsync(match.Id, (int)OpCode.ChatMessage, serializer.Write(chat));
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }
    }
    #endregion

    private void SendMatchState(MatchStatePacket packet)
    {
        // Does nothing until a match has been joined.
        if (match == null) return;

        try
        {
            socket.SendMatchStateAsync(match.Id, packet.opCode, packet.data);
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError("InSending: " + (OpCode)packet.opCode + " - " + $"{e.Message}\n{e.StackTrace}");
        }
    }

    private void CloseLastSocket()
    {
        if (socket != null)
        {
            // Handlers are removed before CloseAsync so a deliberate close does not reach
            // ClosedUnexpected and start a reconnect.
            socket.Connected -= Connected;
            socket.ReceivedMatchState -= ReceivedMatchState;
            socket.Closed -= ClosedUnexpected;
            socket.Connected -= OnConnected;
            socket.ReceivedMatchmakerMatched -= ReceivedMatchmakerMatched;
            socket.CloseAsync();
            socket.Closed -= OnClosed;
            socket = null;
        }
    }

    private class MatchStatePacket 
    {
        /// <summary>
        /// The op code is stored as the number sent on the wire, converted from the OpCode enum.
        /// </summary>
        public long opCode;
        public byte[] data;

        public MatchStatePacket(OpCode opCode, byte[] data)
        {
            this.opCode = (int)opCode;
            this.data = data; 
        }
    }

    #endregion

    //sent times when application pauses (goes to background)
    void OnApplicationPause(bool pauseStatus)
    {
        // Only a resume (pauseStatus false) acts: it reloads the SplashScreen scene instead of
        // continuing the match in place.
        if (!pauseStatus)
        {
            UnityEngine.SceneManagement.SceneManager.LoadScene("SplashScreen");
        }
    }
    void OnDestroy()
    {
        print("match.Id "+ match+ " destroyed.");
        // The secret is reset even when no socket exists. Any pending ticket is removed and the
        // match left before the socket is closed.
        GameData.friendlySecret = 0;
        if (socket == null) return;
        try {
            if (matchmakerTicket != null)
                socket.RemoveMatchmakerAsync(matchmakerTicket);
            if (match != null)
                socket.LeaveMatchAsync(match.Id); 
        }
        catch (Exception e)
        {
            UnityEngine.Debug.LogError($"{e.Message}\n{e.StackTrace}");
        }


        CloseLastSocket();
    }





}
