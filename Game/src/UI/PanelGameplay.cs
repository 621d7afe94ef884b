/*
 * Gameplay HUD that shows the local player's nick, score, health and shield, a fading notice for
 * collected items, a still webcam frame and a leaderboard. SendLeaderBoards sends leaderboard data
 * to the server. Each peer that handles the packet rebuilds its rows, and the peer for which
 * IsNotSparta is false also relays the packet to the others. After SetPlayer, the stat labels
 * follow the player's value-change events. DrawCollected sets a timer for the item notice, and
 * Update counts it down.
 */
using System.Collections.Generic;
using Game.Itemization.Powers;
using IxvoRo.Networking;
using IxvoRo.Networking.Core;
using IxvoRo.Networking.ObjectHandlers;
using IxvoRo.UnityExtensions;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.UI;

namespace Game.UI {
    [System.Serializable]
    public struct PacketUpdateLeaderBoards : ISenderPacket {
        public ulong Sender { readonly get; set; }
        /// <summary>
        /// Places travel with the records, and rows are created in list order and labelled with the
        /// given place.
        /// </summary>
        public List<(int place, LiveRecordLeaderboard record)> leaderboards;
    }


    public class PanelGameplay : PanelSingleton<PanelGameplay>, INetworkObject {
        [SerializeField] private WebCamTexture webcam;
        [SerializeField] private TextMeshProUGUI textNickName;
        [SerializeField] private TextMeshProUGUI textKills;
        [SerializeField] private TextMeshProUGUI textHealth;
        [SerializeField] private TextMeshProUGUI textShield;
        [SerializeField] private Image imageWebCam;
        [SerializeField] private ElementLeaderboardRecord elementSource;
        [SerializeField] private RectTransform contentSpawn;

        
        [field: SerializeField] public Image Crosshair { get; private set; }
        
        
        public string NetworkIdentity => "PanelGameplay";


        public ObjectCallbackContainer handler;



        [SerializeField] private CanvasGroup dropBoxGroup;
        [SerializeField] private TextMeshProUGUI textDropName;
        [SerializeField] private TextMeshProUGUI textDropDescription;


        /// <summary>
        /// While this is true, Update fades the notice. DrawCollected sets it, and Update clears it
        /// once the timer runs out.
        /// </summary>
        private bool DropIsEnabled = false;
        public float timeDropDisplay;
        private float timerDrop;


        private readonly List<ElementLeaderboardRecord> elementInstances = new();



        private void Start()
        {
            handler = new(this);
            handler.Register<PacketUpdateLeaderBoards>(HandleLeaderboards);


            dropBoxGroup.alpha = 0f;
        }


        private void Update()
        {
            if (DropIsEnabled) {
                timerDrop -= Time.deltaTime;
                // Alpha falls linearly from 1 to 0. For example, with timeDropDisplay at 2, half a
                // second later timerDrop is 1.5 and alpha is 0.75.
                dropBoxGroup.alpha = timerDrop / timeDropDisplay;

                if (timerDrop <= 0f) {
                    dropBoxGroup.alpha = 0f;
                    DropIsEnabled = false;
                }
            }
        }


        private void HandleLeaderboards(ulong player, IPacketHeader header, PacketUpdateLeaderBoards packet)
        {
            // Rows from the previous packet are destroyed first, so each packet replaces the whole
            // board.
            foreach (ElementLeaderboardRecord element in elementInstances) {
                Destroy(element.gameObject);
            }

            elementInstances.Clear();


            foreach ((int place, LiveRecordLeaderboard leader) in packet.leaderboards) {
                // Entries with a blank nick get no row, but the other rows keep their own place
                // numbers.
                if (string.IsNullOrWhiteSpace(leader.nick)) {
                    continue;
                }

                ElementLeaderboardRecord element = Instantiate(elementSource, contentSpawn);
                element.SetRecord(place, leader);
                
                elementInstances.Add(element);
            }


            if (this.IsNotSparta()) {
                return;
            }

            // ReliableSequenced keeps relayed boards in send order, so an older board cannot
            // overwrite a newer one.
            handler.SendToOthers(packet, NetworkDelivery.ReliableSequenced);
        }

        
        public void SendLeaderBoards(List<(int place, LiveRecordLeaderboard record)> leaderboards)
        {
            PacketUpdateLeaderBoards packet = new() {
                Sender = this.SpartaId(),
                leaderboards = leaderboards,
            };
            
            handler.SendToServer(packet, NetworkDelivery.ReliableSequenced);
        }


        private void OnDestroy()
        {
            handler?.UnRegistry();
        }


        public override async void Open(bool silently = false, bool force = false)
        {
            base.Open(silently, force);


            // Stops the camera from an earlier Open before starting a new one on the default
            // device.
            if (webcam) {
                webcam.Stop();
            }
            webcam = new();
            webcam.Play();

            // Until the camera's first frame arrives, its size and pixels are placeholders.
            while (webcam.isPlaying && !webcam.didUpdateThisFrame) {
                await UnityExtension.WaitForNextFrameAsync();
            }

            // The loop also ends if the camera stops or fails to start, and in that case no image
            // is set.
            if (webcam.isPlaying == false) {
                return;
            }

            // Copies a single frame, so the image is a snapshot taken at Open, not a live feed.
            Texture2D texture = new(webcam.width, webcam.height);
            texture.SetPixels(webcam.GetPixels());
            texture.Apply();

            Rect rect = new(0.0f, 0.0f, texture.width, texture.height);
            Sprite sprite = Sprite.Create(texture, rect, Vector2.one * 0.5f);

            imageWebCam.sprite = sprite;
        }


        public void SetPlayer(Player player)
        {
            player.Health.ValueChange += HealthOnValueChange;
            player.Shield.ValueChange += ShieldOnValueChange;
            player.kills.ValueChange += KillsOnValueChange;
            player.Nick.ValueChange += NickOnValueChange;

            // Calling the handlers once fills the labels with the current values before any change
            // fires.
            HealthOnValueChange(player.Health);
            ShieldOnValueChange(player.Shield);
            KillsOnValueChange(player.kills);
            NickOnValueChange(player.Nick);
        }

    
        private void ShieldOnValueChange(float value)
        {
            // F0 rounds to whole numbers, so 57.6 shows as "Shield: 58".
            textShield.text = $"Shield: {value:F0}";
        }


        private void NickOnValueChange(string value)
        {
            textNickName.text = value;
        }


        private void KillsOnValueChange(int value)
        {
            textKills.text = $"Score: {value}";
        }


        private void HealthOnValueChange(float value)
        {
            textHealth.text = $"Health: {value:F0}";
        }


        public void DrawCollected(ICollectDescription element)
        {
            DropIsEnabled = true;

            textDropName.text = element.DisplayName;
            textDropDescription.text = element.DisplayDescription;
            
            // Restarting the timer lets a new pickup restart the fade, even partway through an
            // earlier one.
            timerDrop = timeDropDisplay;
        }
    }
}
