/*
 * Caller-side types plugged into the IxvoRo networking and UI libraries: a door whose state the
 * server settles, a Netcode-spawned turret with a ping packet, a scroll list panel and a lobby
 * transport kept in memory. Door and Turret each set up their network handling through overrides,
 * PlayerContainer builds player identities from transport ids, and the lobby transport reports
 * each change through LobbyManager's static Invoke methods.
 */
using System;
using System.Collections.Generic;
using IxvoRo.Networking.Components;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.Lobby;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.UnityExtensions;
using IxvoRo.UnityExtensions.AutoScrollContent;
using UnityEngine;

namespace Example
{
    /// <summary>The caller's part of a handler: it knows who its players are.</summary>
    public class PlayerContainer : ObjectCallbackContainer
    {
        /// <summary>
        /// The container is bound to the object passed as owner; Door passes itself.
        /// </summary>
        public PlayerContainer(INetworkObject owner) : base(owner) { }
        /// <summary>
        /// Builds a player from the transport id alone; nothing else is looked up.
        /// </summary>
        protected override BaseNetworkPlayer GetPlayerIdentity(ulong id) => new BaseNetworkPlayer(id);
    }

    /// <summary>A door whose open state the server decides: only its owner may change it.</summary>
    public class Door : CustomObjectNetworkState<bool>
    {
        public event Action<bool> Seen;
        public bool State => onlineState.Value;

        /// <summary>
        /// Each door gets its own PlayerContainer, so its players come from
        /// PlayerContainer.GetPlayerIdentity.
        /// </summary>
        public override ObjectCallbackContainer CreateHandler() => new PlayerContainer(this);

        /// <summary>
        /// Logs the new state with the door's network identity, then raises Seen, so listeners run
        /// after the log line.
        /// </summary>
        protected override void HandleSynchronizeState(bool open)
        {
            Debug.Log($"[door] {NetworkIdentity} is now {(open ? "open" : "closed")}");
            Seen?.Invoke(open);
        }

        /// <summary>
        /// Grants the requested state only when the requesting player's transport id equals Owner;
        /// anyone else gets the current state back, so nothing changes. E.g. with Owner 0, player 0
        /// asking for true while closed gets true; player 1 asking the same gets false.
        /// </summary>
        protected override bool RequestServerChangeState(BaseNetworkPlayer player, bool currentState, bool requestedState)
            => player.TransportId == Owner ? requestedState : currentState;
    }

    public struct PacketPing : ISenderPacket
    {
        public ulong Sender { get; set; }
        public string Text { get; set; }
    }

    /// <summary>A Netcode-spawned object with its own packet handler.</summary>
    public class Turret : NetcodeHybridNetworkSpawnable
    {
        public string LastPing { get; private set; }

        /// <summary>
        /// Registers what happens when a PacketPing arrives for this turret: its text is kept in
        /// LastPing and logged.
        /// </summary>
        protected override void CreatePacketHandlers()
        {
            handler.Register<PacketPing>(ping =>
            {
                LastPing = ping.Text;
                Debug.Log($"[turret] {NetworkIdentity} got ping \"{ping.Text}\"");
            });
        }

        /// <summary>
        /// Sends to the server only; Sender is left at its default here.
        /// </summary>
        public void Ping(string text) => handler.SendToServer(new PacketPing { Text = text });
    }

    public struct Item : IKey
    {
        public string Key { get; set; }
    }

    /// <summary>
    /// Select and Deselect report the item back through ScrollContent, so it must be set before
    /// either is called, or they throw NullReferenceException.
    /// </summary>
    public class ItemPanel : MonoBehaviour, IScrollContent<Item>
    {
        public IScrollContentActions<IKey> ScrollContent { get; set; }
        public Item Content { get; private set; }
        /// <summary>
        /// Key comes from the content, so it is null until SetContent gives an item with a key.
        /// </summary>
        public string Key => Content.Key;
        public void SetContent(Item content) => Content = content;
        public void Select() => ScrollContent.SelectContent(Content);
        public void Deselect() => ScrollContent.DeselectContent(Content);
    }

    /// <summary>The caller's lobby transport, kept in memory: one lobby, this peer its only member.</summary>
    public class MemoryLobbyTransport : MonoBehaviour, ILobbyTransport
    {
        /// <summary>
        /// Meta stores for the one lobby and for this peer as its member; LeaveLobby does not clear
        /// them, so values stay for the next lobby created.
        /// </summary>
        readonly Dictionary<string, string> lobbyMeta = new Dictionary<string, string>();
        readonly Dictionary<string, string> memberMeta = new Dictionary<string, string>();
        public LobbyInfo CurrentLobby { get; private set; }
        /// <summary>
        /// Starts true and changes only through SetLobbyJoinAvailable.
        /// </summary>
        public bool JoinAvailable { get; private set; } = true;

        public void EnablePlatformCalls() => Debug.Log("[lobby] platform calls enabled");

        /// <summary>
        /// Raises create-requested, builds the lobby, then raises create-finish and enter, in that
        /// order.
        /// </summary>
        public void CreateLobby(LobbyJoinType lobbyType, int maxMembers)
        {
            LobbyManager.InvokeLobbyCreateRequested();
            // The id is a new GUID as 32 hex digits; a persona name "host" gives the name "host's
            // lobby".
            CurrentLobby = new LobbyInfo { Id = Guid.NewGuid().ToString("N"), Name = GetPlatformPersonaName() + "'s lobby", LobbyType = lobbyType };
            LobbyManager.InvokeLobbyCreateFinish(CurrentLobby);
            LobbyManager.InvokeLobbyEnter(CurrentLobby);
        }

        public void JoinLobby(string lobbyId)
        {
            // Only the id of the lobby this transport holds can be entered; any other id, or any
            // id when there is no lobby, does nothing.
            if (CurrentLobby?.Id == lobbyId) LobbyManager.InvokeLobbyEnter(CurrentLobby);
        }

        /// <summary>
        /// The list is this one lobby or none, so the reported count is 1 or 0.
        /// </summary>
        public void RefreshLobbyList() => LobbyManager.InvokeLobbyListRefreshComplete(CurrentLobby == null ? 0u : 1u);

        /// <summary>
        /// CurrentLobby is cleared before the leave event, so handlers already see no current lobby
        /// yet get the one left; with no lobby they get null.
        /// </summary>
        public void LeaveLobby()
        {
            var left = CurrentLobby;
            CurrentLobby = null;
            LobbyManager.InvokeLobbyLeave(left);
        }

        public void SetLobbyOwner(string lobbyOwner) { }
        public void SetLobbyJoinAvailable(bool joinEnabled) => JoinAvailable = joinEnabled;

        public void ChangeLobbyType(LobbyJoinType lobbyType)
        {
            // Needs a current lobby: with none, CurrentLobby is null and this throws
            // NullReferenceException.
            CurrentLobby.LobbyType = lobbyType;
            LobbyManager.InvokeLobbyChangeAccessType(lobbyType);
        }

        public void ChangeLobbyName(string name)
        {
            CurrentLobby.Name = name;
            // The name is also written to lobby meta, which raises a data-change event before the
            // name-change event.
            SetLobbyMeta(LobbyInfo.LobbyDataName, name);
            LobbyManager.InvokeLobbyChangeName(name);
        }

        public void KickPlayer(string platformId) => LobbyManager.InvokeLobbyMemberKicked(platformId);
        public void BanPlayer(string platformId) => LobbyManager.InvokeLobbyMemberBanned(platformId);

        /// <summary>
        /// Adds or overwrites the key, then raises a data-change event with the current lobby,
        /// which is null after LeaveLobby.
        /// </summary>
        public void SetLobbyMeta(string key, string value)
        {
            lobbyMeta[key] = value;
            LobbyManager.InvokeLobbyDataChange(CurrentLobby);
        }

        public void SetLobbyMemberMeta(string key, string value) => memberMeta[key] = value;
        /// <summary>
        /// Unknown keys give null instead of throwing.
        /// </summary>
        public string GetLobbyMeta(string key) => lobbyMeta.TryGetValue(key, out var value) ? value : null;
        public string GetLobbyMemberMeta(string key) => memberMeta.TryGetValue(key, out var value) ? value : null;
        public string GetDisplayNameFromPlatformId(string platformId) => platformId;
        public string GetPlatformIdFromTransportId(ulong transportClientId) => transportClientId.ToString();
        /// <summary>
        /// Only index 0 has a member, this peer, reported as transport id 0, that is "0"; any other
        /// index gives null.
        /// </summary>
        public string GetPlatformIdFromLobbyMemberIndex(int index) => index == 0 ? GetPlatformIdFromTransportId(0) : null;
        public string GetLobbyMemberDisplayName(string platformLobbyMemberId) => platformLobbyMemberId;
        /// <summary>
        /// Calls back at once, before returning, with a new blank 32 by 32 texture.
        /// </summary>
        public void GetLobbyMemberIcon(string platformId, Action<Texture2D> actionIconLoad) => actionIconLoad(new Texture2D(32, 32));
        /// <summary>
        /// Uses the operating system account name as the persona name.
        /// </summary>
        public string GetPlatformPersonaName() => Environment.UserName;
    }
}
