/*
 * Static facade over an ILobbyTransport. Commands such as create, join, kick or set metadata are
 * forwarded to the transport, and the transport reports back by calling the matching Invoke
 * method, which raises the static event for subscribers. The transport is the component found on
 * the same GameObject in Awake, and every forwarding method dereferences Actions, so none of them
 * may be called before that Awake has run.
 */
using System;
using IxvoRo.UnityExtensions.Components;

namespace IxvoRo.Networking.Lobby
{
	/// <summary>
	/// Snapshot of a lobby's id, name and join type that is handed to the LobbyManager events.
	/// </summary>
	public class LobbyInfo
	{
		public const string LobbyDataHost = "HostAddress";
		public const string LobbyDataName = "LobbyName";
		
		public string Id { get; set; }
		public string Name { get; set; }
		public LobbyJoinType LobbyType { get; set; }

		public event Action<string> onChangeName;
		public event Action<LobbyJoinType> onChangeAccessType;
	}
	
	
	public class LobbyManager : MonoSingleton<LobbyManager>
	{
		/// <summary>
		/// Assigned only in Awake from the component on this GameObject, and null until then.
		/// </summary>
		public static ILobbyTransport Actions { get; private set; }

		/// <summary>
		/// Static and settable by any caller; it starts at 5.
		/// </summary>
		public static byte MaxLobbyPlayers { get; set; } = 5;

		public static event Action<LobbyInfo> OnLobbyDataChange;
		/// <summary>
		/// Each Invoke method uses a null-conditional call, so raising an event that has no
		/// subscribers does nothing.
		/// </summary>
		public static void InvokeLobbyDataChange(LobbyInfo lobby) => OnLobbyDataChange?.Invoke(lobby);
		
		public static void JoinLobby(string lobbyId) => Actions.JoinLobby(lobbyId);
		public static void LeaveLobby() => Actions.LeaveLobby();

		public static void RefreshLobbyList() => Actions.RefreshLobbyList();
		public static event Action<LobbyInfo> OnLobbyEnter;
		public static void InvokeLobbyEnter(LobbyInfo lobby) => OnLobbyEnter?.Invoke(lobby);

		public static event Action<LobbyInfo> OnLobbyLeave;
		public static void InvokeLobbyLeave(LobbyInfo lobby) => OnLobbyLeave?.Invoke(lobby);

		public static event Action<LobbyInfo> OnLobbyListRequestFind;
		public static void InvokeLobbyListRequestFind(LobbyInfo lobby) => OnLobbyListRequestFind?.Invoke(lobby);

		public static event Action<uint> OnLobbyListRefreshComplete;
		public static void InvokeLobbyListRefreshComplete(uint value) => OnLobbyListRefreshComplete?.Invoke(value);

		public static event Action<string, LobbyInfo> OnLobbyInviteReceived;
		/// <summary>
		/// The first argument is the inviting user's platform id.
		/// </summary>
		public static void InvokeLobbyInviteReceived(string fromUserPlatformId, LobbyInfo lobby) =>
			OnLobbyInviteReceived?.Invoke(fromUserPlatformId, lobby);

		public static void CreateLobby(LobbyJoinType joinType, int maxMembers) => Actions.CreateLobby(joinType, maxMembers);

		public static void KickPlayer(string platformId) => Actions.KickPlayer(platformId);
		public static void BanPlayer(string platformId) => Actions.BanPlayer(platformId);
		
		public static void ChangeLobbyName(string name) => Actions.ChangeLobbyName(name);
		/// <summary>
		/// This overload is selected by a LobbyJoinType argument and forwards it to the transport's
		/// ChangeLobbyType.
		/// </summary>
		public static void ChangeLobbyName(LobbyJoinType joinType) => Actions.ChangeLobbyType(joinType);
		public static void SetLobbyJoinAvailable(bool joinEnabled) => Actions.SetLobbyJoinAvailable(joinEnabled);
		public static void SetLobbyOwner(string lobbyOwner) => Actions.SetLobbyOwner(lobbyOwner);
		public static void SetLobbyMeta(string key, string value) => Actions.SetLobbyMeta(key, value);
		public static void SetLobbyMemberMeta(string key, string value) => Actions.SetLobbyMemberMeta(key, value);

		public static event Action OnLobbyCreateRequested;
		public static void InvokeLobbyCreateRequested() => OnLobbyCreateRequested?.Invoke();
		public static event Action<LobbyInfo> OnLobbyCreateFinish;
		public static void InvokeLobbyCreateFinish(LobbyInfo lobby) => OnLobbyCreateFinish?.Invoke(lobby);
		public static event Action<string> OnLobbyCreateFail;
		public static void InvokeLobbyCreateFail(string result) => OnLobbyCreateFail?.Invoke(result);

		public static event Action<string> OnLobbyChangeName;
		public static void InvokeLobbyChangeName(string value) => OnLobbyChangeName?.Invoke(value);
		public static event Action<LobbyJoinType> OnLobbyChangeAccessType;
		public static void InvokeLobbyChangeAccessType(LobbyJoinType value) => OnLobbyChangeAccessType?.Invoke(value);

		/// <summary>
		/// Both lookups are answered directly by the transport; this class caches nothing.
		/// </summary>
		public static string GetLobbyMeta(string key) => Actions.GetLobbyMeta(key);
		public static string GetLobbyMemberMeta(string key) => Actions.GetLobbyMemberMeta(key);

		public static event Action<string> OnLobbyMemberEntered;
		public static void InvokeLobbyMemberEntered(string platformId) => OnLobbyMemberEntered?.Invoke(platformId);
		public static event Action<string> OnLobbyMemberLeft;
		public static void InvokeLobbyMemberLeft(string platformId) => OnLobbyMemberLeft?.Invoke(platformId);
		public static event Action<string> OnLobbyMemberDisconnected;
		public static void InvokeLobbyMemberDisconnected(string platformId) => OnLobbyMemberDisconnected?.Invoke(platformId);
		public static event Action<string> OnLobbyMemberKicked;
		public static void InvokeLobbyMemberKicked(string platformId) => OnLobbyMemberKicked?.Invoke(platformId);
		public static event Action<string> OnLobbyMemberBanned;
		public static void InvokeLobbyMemberBanned(string platformId) => OnLobbyMemberBanned?.Invoke(platformId);


		/// <summary>
		/// TryGetComponent with an interface type finds a component on this GameObject that
		/// implements ILobbyTransport; if there is none, Awake throws and Actions stays unset.
		/// </summary>
		void Awake()
		{
			if (!TryGetComponent(out ILobbyTransport transport))
			{
				throw new NullReferenceException($"Brak lobby transport na obiekcie {name}!!!");
			}

			Actions = transport;
			// Platform calls are enabled only after Actions is stored, so the transport can
			// already be reached through the static methods when its first callback arrives.
			Actions.EnablePlatformCalls();
		}
	}
}
