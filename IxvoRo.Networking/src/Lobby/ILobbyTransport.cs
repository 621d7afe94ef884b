using System;
using UnityEngine;

namespace IxvoRo.Networking.Lobby
{
    /// <summary>
    /// Nie używaj ID z tej klasy do Network, tylko platformId
    /// </summary>
    public interface ILobbyTransport
    {
        LobbyInfo CurrentLobby { get; }

        /// <summary>
        /// Włącz do poczekalni wykonywanie zapytań do platformy 
        /// </summary>
        void EnablePlatformCalls();

        void CreateLobby(LobbyJoinType lobbyType, int maxMembers);

        void JoinLobby(string lobbyId);
        
        void RefreshLobbyList();

        void LeaveLobby();
        
        /// <summary>
        /// Ustaw następcę kopka
        /// </summary>
        /// <param name="lobbyOwner"></param>
        void SetLobbyOwner(string lobbyOwner);
        
        void SetLobbyJoinAvailable(bool joinEnabled);
        
        /// <summary>
        /// Na otwartego, na kody, na zaufanych etc.
        /// </summary>
        /// <param name="lobbyType"></param>
        void ChangeLobbyType(LobbyJoinType lobbyType);
        
        /// <summary>
        /// ustaw nową nazwę dla poczekalni
        /// </summary>
        /// <param name="name"></param>
        void ChangeLobbyName(string name);
        
        /// <summary>
        /// Wywal swołocz
        /// </summary>
        /// <param name="platformId"></param>
        void KickPlayer(string platformId);
        
        /// <summary>
        /// Rozwiń banhammer na steroidach
        /// </summary>
        /// <param name="platformId"></param>
        void BanPlayer(string platformId);

        /// <summary>
        /// Keys and values are plain strings for both the setters and the getters.
        /// </summary>
        void SetLobbyMeta(string key, string value);
        
        void SetLobbyMemberMeta(string key, string value);

        string GetLobbyMeta(string key);
        
        string GetLobbyMemberMeta(string key);

        string GetDisplayNameFromPlatformId(string platformId);

        /// <summary>
        /// Bridges a Netcode transport client id to a platform id. The other members here take
        /// platform ids, not transport ids.
        /// </summary>
        string GetPlatformIdFromTransportId(ulong transportClientId);

        string GetPlatformIdFromLobbyMemberIndex(int index);
        
        string GetLobbyMemberDisplayName(string platformLobbyMemberId);
        
        /// <summary>
        /// Ładuj ikonek
        /// </summary>
        /// <param name="platformId"></param>
        /// <param name="actionIconLoad"></param>
        void GetLobbyMemberIcon(string platformId, Action<Texture2D> actionIconLoad);

        string GetPlatformPersonaName();
    }
}
