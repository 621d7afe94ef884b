/*
 * Lobby panel that keeps the nick typed into its input field and starts matchmaking from its
 * button. The stored nick resets to "Player" each time the panel opens and is read through
 * GetPlayerNick.
 */
using Game.Multiplayer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI {
    public class PanelNetwork : PanelSingleton<PanelNetwork> {
        [SerializeField] public SimpleMatchmaking matchmaking;
        [SerializeField] private Button buttonCreateOrJoin;
        [SerializeField] private TMP_InputField inputFieldNick;
        
        
        private string currentNickValue = "Player";
        public string GetPlayerNick => currentNickValue;


        private void Start()
        {
            buttonCreateOrJoin.onClick.AddListener(CallCreateOrJoin);
            // Value change, submit and end edit all store the field's text, so the nick is current
            // whichever way editing ends.
            inputFieldNick.onValueChanged.AddListener(CallNickChange);
            inputFieldNick.onSubmit.AddListener(CallSubmit);
            inputFieldNick.onEndEdit.AddListener(CallEndEdit);
        }


        public override void Open(bool silently = false, bool force = false)
        {
            base.Open(silently, force);
            
            currentNickValue = "Player";
            // Writing the field keeps the shown text in step with the stored nick.
            inputFieldNick.text = currentNickValue;
        }


        private void CallEndEdit(string value)
        {
            currentNickValue = value;
        }


        private void CallSubmit(string value)
        {
            currentNickValue = value;
        }


        private void CallNickChange(string value)
        {
            currentNickValue = value;
        }


        private void CallCreateOrJoin()
        {
            matchmaking.CreateOrJoinLobby();
        }
    }
}
