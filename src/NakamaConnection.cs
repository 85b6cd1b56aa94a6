/*
 * Connects a Unity game to a Nakama server and wraps its calls for the rest of the game. Connect
 * checks maintenance and version gates from configs, builds the client and calls Authenticate.
 * Authenticate logs in with a device-based custom id, caches the account in memory and
 * PlayerPrefs, loads remote configs and towers, then raises OnConnect(true). Most later calls go
 * through RPC, which first runs IsSessionAlive (re-authenticating an expired session) and sends
 * failures to HandleException, which turns network errors and 403 responses into OnDisconnect and
 * OnBan events. Connect must run first, because client is only created there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Nakama;
using Nakama.TinyJson;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.SceneManagement;

public class NakamaConnection : Singleton<NakamaConnection>
{
    // 服务器地址
    public Configs configs;

    // Nakama 客户端
    public ISession session { get; private set; }
    /// <summary>
    /// Null until Connect builds it; Authenticate, FetchTowers, the friend calls and NewSocket use
    /// it directly without a check.
    /// </summary>
    public IClient client { get; private set; }

    // 玩家账户信息
    public Account account { get; set; }
    // 远程配置
    public RemoteConfigs remoteConfigs { get; internal set; }

    /// <summary>
    /// Set from SystemInfo.deviceUniqueIdentifier, with "_clone" appended when Utils.IsCloned
    /// returns true, so a second instance on the same device logs in under a different custom id.
    /// </summary>
    public string uniqueId { get; private set; }   // 唯一ID
    // 当前赛事
    public Tower currentTower { get; set; }
    // 联合赛事
    public Dictionary<string, Tower> jointTowers { get; set; }

    // 好友列表
    public Dictionary<FriendAccount.State, List<FriendAccount>> friends { get; private set; }

    /// <summary>
    /// Raised with true after a full Authenticate finishes, and with false when Connect finds a
    /// session that is still live.
    /// </summary>
    public event Action<bool> OnConnect;    // 连接触发，参数表示是不是第一次连接
    public event Action OnDisconnect;
    public event Action<string> OnBan;
    public event Action<int> UntilMaintenance;
    public event Action<int, bool> UpdateNeed;  // 需要更新事件，int = 版本号，bool = 是否为强制更新

#region Session 会话

    // 会话是否可用
    private async Task<bool> IsSessionAlive()
    {
        // 已断线需重新登录
        if (session != null && session.IsExpired)
            await Authenticate();

        // 还是空，说明登录失败
        if (session == null || session.IsExpired)
        {
            // A null session is never retried here; only an expired one triggers Authenticate, so
            // calls made before Connect simply fail and raise OnDisconnect.
            OnDisconnect?.Invoke();
            return false;
        }

        return true;
    }

#endregion

#region 错误处理

    /// <summary>
    /// Only two cases become events: HttpRequestException raises OnDisconnect, and a 403 API
    /// response raises OnBan with the server message. Every other exception, including other status
    /// codes, is only logged.
    /// </summary>
    private void HandleException(Exception e)
    {
        // 断网异常
        if (e is System.Net.Http.HttpRequestException)
        {
            OnDisconnect?.Invoke();
            return;
        }

        // 服务器返回了异常
        if (e is ApiResponseException apex)
        {
            if(apex.StatusCode == 403)
            {
                OnBan?.Invoke(apex.Message);
                return;
            }
        }

        Debug.LogError(e.Message + "\n" + e.StackTrace);
    }

#endregion

#region FindUser 查找玩家

    public async Task<Result<List<Account>>> FindUsers(string user)
    {
        // The search text is sent under the key "p". A null RPC response (dead session or failed
        // request) makes the whole result null through the ?. chain.
        var query = new Dictionary<string, string> {{"p", user}};
        return (await RPC("account_search", query.ToJson()))?.Payload.FromJson<Result<List<Account>>>();
    }

#endregion

#region Connect 连接

    /// <summary>
    /// 连接服务器
    /// </summary>
    public async Task Connect()
    {
        // Gives callers a default object to read before the server copy arrives in Authenticate.
        if (remoteConfigs == null)
            remoteConfigs = new RemoteConfigs();
        var now = Utils.epochNow();
        // Example: untilMaintain 1000 and now 940 raise UntilMaintenance(60), and no connection is
        // attempted.
        if (configs.untilMaintain > now)
        {
            Debug.Log(configs.untilMaintain - now);
            UntilMaintenance?.Invoke(configs.untilMaintain - now);
            return;
        }
        Debug.Log("fv: " + configs.forceVersion + " nv: " + configs.noticeVersion + " v: " + 100200);
        // The forced check runs before the notice check. With forceVersion 100300 the event fires
        // with true and Connect stops. A higher noticeVersion only raises the event with false,
        // and connecting goes on.
        if (configs.forceVersion > 100200)
        {
            UpdateNeed?.Invoke(configs.forceVersion, true);
            return;
        }

        if (configs.noticeVersion > 100200)
            UpdateNeed?.Invoke(configs.noticeVersion, false);

        try
        {
            // 已连接则忽略
            if (session != null && !session.IsExpired)
            {
                OnConnect?.Invoke(false);
                return;
            }
            
            // 获取设备唯一ID
            uniqueId = SystemInfo.deviceUniqueIdentifier;
            // 双开检测
            if (Utils.IsCloned())
                uniqueId += "_clone";

            // A new client is created on each pass that gets this far, replacing any earlier one.
            client = new Client(configs.scheme, configs.host, configs.port, configs.serverKey);
            await Authenticate();
        }
        catch (Exception e)
        {
            // 请求异常
            HandleException(e);
        }
    }

    // 验证登录
    public async Task Authenticate()
    {
        try
        {
            var metadata = new Dictionary<string, string>
            {
                {"timezone", configs.timezone},
                {"location", configs.location},
                {"market", StoreData.LoadStore().ToString()},
                {"latestVersion", 100200.ToString()}
            };
            // The null username and create flag true ask Nakama to create an account for this
            // custom id if none exists. The metadata map is passed as the vars argument.
            session = await client.AuthenticateCustomAsync(uniqueId, null, true, metadata);
        }
        catch (Exception e)
        {
            // 请求异常  
            HandleException(e);
        }

        // If authentication failed, session keeps its earlier value, so this block is skipped when
        // there is no live session. Exceptions raised after this point are not caught here and
        // reach the caller.
        if (session != null && !session.IsExpired)
        {
            // 这里是获取自身账号，在非登录情况下请用 GetAccount
            var rawAccount = await client.GetAccountAsync(session);
            // 记录在进程中
            account = new Account
            {
                user_id = rawAccount.User.Id,
                username = rawAccount.User.Username,
                display_name = rawAccount.User.DisplayName,
                avatar_url = rawAccount.User.AvatarUrl,
                timezone = rawAccount.User.Timezone,
                location = rawAccount.User.Location,
                wallet = rawAccount.Wallet.FromJson<Dictionary<string, int>>(),
                metadata = rawAccount.User.Metadata.FromJson<Dictionary<string, object>>()
            };
            // 返回后记录
            PlayerPrefs.SetString("account", account.ToJson());

            // The location string is sent as the raw payload. A null response stops here, so
            // remoteConfigs keeps its earlier value and neither FetchTowers nor OnConnect runs.
            var data = await RPC("get_config_data", account.location);
            if (data == null) return;
            PlayerPrefs.SetString("remoteConfigs", data.Payload);
            remoteConfigs = data.Payload.FromJson<RemoteConfigs>();
            remoteConfigs.Init();
            
            // 获取赛事信息
            await FetchTowers();

            OnConnect?.Invoke(true);
        }
    }

    /// <summary>
    /// 获取一个用户的完整信息 不给参数自动获取自己的
    /// </summary>
    /// <param name="userId"></param>
    /// <returns></returns>
    public async Task<Account> GetAccount(string userId = null)
    {
        // With no userId the cached account's id is used, so Authenticate must have set account
        // first. If RPC returns null, reading Payload throws; the exception is passed to
        // HandleException and null is returned.
        if (!await IsSessionAlive()) return null;

        Account account = null;

        try
        {
            var id = userId == null ? this.account.user_id : userId;
            account = (await RPC("account_get", id)).Payload.FromJson<Account>();
            
            if (userId == null)
            {
                // 自身账号需记录在进程中，返回后记录
                this.account = account;
                PlayerPrefs.SetString("account", account.ToJson());
            }
            Debug.Log(account.ToJson());
        }
        catch (Exception e)
        {
            // 请求异常
            HandleException(e);
        }

        return account;
    }

    /// <summary>
    /// 更新账户信息
    /// </summary>
    /// <param name="changes">仅限名称和头像</param>
    /// <returns></returns>
    public async Task<bool> UpdateAccount(AbstractAccount changes)
    {
        // Success only when the payload is exactly "true"; a null response gives false. On success
        // the cached account object is what gets saved to PlayerPrefs.
        var response = await RPC("account_update", changes.ToJson());
        var result =  response?.Payload == "true";
        if (result)
        {
            PlayerPrefs.SetString("account", account.ToJson());
        }
        return result;
    }

    /// <summary>
    /// async void, so callers cannot await it. The cue is written into the cached metadata before
    /// the server answers, and the whole metadata dictionary is sent.
    /// </summary>
    public async void UpdateCue(string id)
    {
        account.metadata["cue"] = id;
        await UpdateAccount(new AbstractAccount
        {
            metadata = account.metadata
        });
    }
#endregion

#region Tower 赛事

    /// <summary>
    /// 获取当前赛事
    /// </summary>
    public async Task FetchTowers()
    {
        // Asks for the tower of type 0, then lists at most one object from the "towers" storage
        // collection. jointTowers is keyed by storage key, and a duplicate key would make Add
        // throw.
        var response = await RPC("tower_get_current", "{\"type\":0}");
        currentTower = response.Payload.FromJson<Result<Tower>>().data;

        var result = await client.ListStorageObjectsAsync(session, "towers", 1);
        jointTowers = new Dictionary<string, Tower>();
        foreach (var each in result.Objects)
            jointTowers.Add(each.Key, each.Value.FromJson<Tower>());
    }

#endregion

#region Board and BotMatch 牌桌

    /// <summary>
    /// 请求人机对战
    /// </summary>
    public async void RequestComputerMatch()
    {
        try
        {
            // With no board chosen, the highest active board is picked from the player's
            // "maxTrophy" wallet value.
            if (GameData.selectedBoard == null)
                GameData.selectedBoard = remoteConfigs.boards.GetHighestActive(account.wallet["maxTrophy"]);
            
            var result = (await RPC("match_get_bot", "{\"board\":\"" + GameData.selectedBoard.id + "\"}"))
                .Payload.FromJson<Result<BotOptions>>();
            // GameData.options and playMode are set before the scene loads, so the Game scene can
            // read them.
            if (result.response == Error.None)
            {
                GameData.options = result.data;
                GameData.playMode = PlayMode.Computer;
                // 进入人机界面
                SceneManager.LoadScene("Game");
            }
            else if (result.response == -3)
            {
                PopUpManager.Instance.PopUp(new Popup.Data
                {
                    message = "board_enought_message".L()
                });
            }
            else
                Debug.LogError(result.response + " error in 'match_get_bot'.");
        }
        catch (Exception e)
        {
            Debug.LogError(e.Message + "\n" + e.StackTrace);
        }
    }

#endregion

#region RPC 操作

    public async Task<IApiRpc> RPC(string method, string payload)
    {
        // Returns null both for a dead session and for a failed request, so callers must check the
        // result or use ?.
        if (!await IsSessionAlive()) return null;

        try
        {
            return await client.RpcAsync(session, method, payload);
        }
        catch (Exception e)
        {
            HandleException(e);
        }

        return null;
    }

    /// <summary>
    /// 接收排行数据
    /// </summary>
    /// <param name="type">排行榜周期</param>
    /// <param name="length">长度</param>
    /// <returns>当前玩家之后一名是空</returns>
    public async Task<List<IApiLeaderboardRecord>> GetRanks(string type, int length = 50)
    {
        if (!await IsSessionAlive()) return null;

        try
        {
            var result = new List<IApiLeaderboardRecord>();
            // Passing the player's own id asks the server to also return that player's record in
            // OwnerRecords.
            var ownerIds = new List<string> { account.user_id };
            var ranks = await client.ListLeaderboardRecordsAsync(session, type, ownerIds, limit: length);
            result.AddRange(ranks.Records.ToList());
            // Example: with length 50 and the player ranked 120, the list holds the 50 top
            // records, then a null separator, then the player's record. If the player is already
            // in the page, nothing is appended.
            if (!result.Exists(x => x.OwnerId == account.user_id))
            {
                result.Add(null);
                result.AddRange(ranks.OwnerRecords.ToList());
            }
            return result;
        }
        catch (Exception e)
        {
            HandleException(e);
        }

        return null;
    }

    public async Task<Result<ExchangePack>> Exchange(string id, 
        Dictionary<string, int> costs = null, Dictionary<string, int> outcomes = null)
    {
        var pack = new ExchangePack
        {
            id = id,
            costs = costs,
            outcomes = outcomes
        };

        var result = (await RPC("account_exchange", pack.ToJson()))?.Payload.FromJson<Result<ExchangePack>>();

        // The server-confirmed amounts update the local wallet. Example: coin 500 with cost coin
        // 200 and outcome gem 3 (no gem key yet) gives coin 300 and gem 3. Each cost key must
        // already exist in the wallet, because subtraction reads it directly.
        if (result?.response == Error.None)
        {
            foreach (var each in result.data.costs)
                account.wallet[each.Key] -= each.Value;
            foreach (var each in result.data.outcomes)
                account.wallet[each.Key] = (account.wallet.ContainsKey(each.Key) ? account.wallet[each.Key] : 0) + each.Value;
        }
        return result;
    }

#endregion

#region Friends

    public async Task AddFriendRequest(string userid, string username = null)
    {
        await client.AddFriendsAsync(session, UserList(userid), UserList(username));
    }

    public async Task AcceptFriendRequest(string userid, string username = null)
    {
        await client.AddFriendsAsync(session, UserList(userid), UserList(username));
    }

    public async Task DeleteFriendRequest(string userid, string username = null)
    {
        await client.DeleteFriendsAsync(session, UserList(userid), UserList(username));
    }

    public async Task BlockFriendRequest(string userid, string username = null)
    {
        await client.BlockFriendsAsync(session, UserList(userid), UserList(username));
    }

    public async Task UnBlockFriendRequest(string userid, string username = null)
    {
        await client.DeleteFriendsAsync(session, UserList(userid), UserList(username));
    }

    /// <summary>
    /// Turns an empty or null name into a null list, so either the ids list or the usernames list
    /// can be left out of the friend calls.
    /// </summary>
    private List<string> UserList(string user)
    {
        if (string.IsNullOrEmpty(user)) return null;
        return new List<string> {user};
    }

    public async Task<Dictionary<FriendAccount.State, List<FriendAccount>>> FetchFriends()
    {
        var response = await RPC("account_friends", "");
        // On failure the previous dictionary is returned unchanged, which is null if friends were
        // never fetched.
        if (response == null) return friends;
        var rawFriends = FriendAccount.FromJson(response.Payload);

        // Rebuilt on every fetch. Keys 0 to 3 are created up front, so each of those states is
        // present even when empty. A friend whose state is outside that range would have no list.
        friends = new Dictionary<FriendAccount.State, List<FriendAccount>>();
        for (var i = 0; i < 4; i++)
            friends.Add((FriendAccount.State)i, new List<FriendAccount>());

        foreach (var each in rawFriends)
            friends[each.state].Add(each);

        return friends;
    }

    public async Task<List<Message>> GetMessages()
    {
        return (await RPC("message_get", ""))?.Payload.FromJson<List<Message>>();
    }

#endregion

// Lucky Wheel and Treasure Chest

#region Fortune

    /// <summary>
    /// 获取幸运转盘或宝箱内数据
    /// </summary>
    /// <param name="type">获取类型</param>
    /// <param name="token">vip 按钮上的经钻石换算的金币数量</param>
    public async Task<T> GetFortune<T>(Fortune.Type type, string token = null)
    {
        // The token is sent only when given, wrapped as vipCost.
        var fortune = new Fortune
        {
            type = type.ToString(),
            vipCost = token == null ? null : new Dictionary<string, object> {{"token", token}}
        };
        var response = await NakamaConnection.Instance.RPC("fortune_get", fortune.ToJson());
        Debug.Log($"Getting Fortune:  data = {response} data.payload={response?.Payload}");
        try
        {
            // Both a null response and a payload that cannot be parsed land in the catch. The
            // catch raises OnDisconnect, then runs HandleException, and returns default(T).
            return response.Payload.FromJson<T>();
        }
        catch (Exception e)
        {
            Debug.LogError($"Get Fortune error: Message={e.Message} data = {response} data.payload={response?.Payload}");
            OnDisconnect?.Invoke();
            HandleException(e);
            return default;
        }
    }

    /// <summary>
    /// 请求抽取
    /// </summary>
    public async Task<T> PerformFortune<T>(Fortune.Type type, int prize)
    {
        var fortune = new Fortune
        {
            type = type.ToString(),
            prize = prize
        };
        // Same request-and-parse pattern as GetFortune; the chosen prize index is sent with the
        // type.
        var response = await NakamaConnection.Instance.RPC("fortune_perform", fortune.ToJson());
        try
        {
            return response.Payload.FromJson<T>();
        }
        catch (Exception e)
        {
            Debug.LogError($"Perform Fortune error: Message={e.Message} data = {response} data.payload={response?.Payload}");
            OnDisconnect?.Invoke();
            HandleException(e);
            return default;
        }

    }

#endregion

#region Socket 长连接

    public ISocket NewSocket()
    {
        // Each call builds a separate socket from the current client, so Connect must already have
        // created the client.
        return Socket.From(client, new WebSocketAdapter(30, 10));
    }

#endregion

    /// <summary>
    /// Clearing the events drops every subscriber, so the destroyed singleton keeps no references
    /// to listeners.
    /// </summary>
    private void OnDestroy()
    {
        OnConnect = null;
        OnDisconnect = null;
        OnBan = null;
        UntilMaintenance = null;
        UpdateNeed = null;
    }

    private void OnApplicationQuit()
    {
        // Skipped when no login ever succeeded. Otherwise the "coin" and "level" wallet entries
        // are read directly, and remoteConfigs is used to find the selected cue.
        if (account == null) return;
        AnalyticsController.LogGameResource(AnalyticsController.GameResource.Coin, account.wallet["coin"]);
        AnalyticsController.LogGameResource(AnalyticsController.GameResource.Level, account.wallet["level"]);
        AnalyticsController.LogGameResource(AnalyticsController.GameResource.SelectedCue, 
            account.GetSelectedCuePowerData(remoteConfigs).id);
    }
}
