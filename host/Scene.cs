/*
 * Builds the game's scene in code and turns text commands into the clicks, key presses, typing and
 * remote-client actions a player would cause. Build resets the engine, then makes the player
 * prefab with its weapons and input actions, the NetworkManager that uses it, the power prefabs
 * handed to GameManager, three UI panels and a pickup spawner; buttons and actions are kept by
 * command word so Command can reach them. Command runs one engine frame after each accepted
 * command, and Screen renders the open panels, cursor, live players and pickup as text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Game;
using Game.Itemization;
using Game.Itemization.Powers;
using Game.Multiplayer;
using Game.UI;
using GameEngine.Utility;
using IxvoRo.Networking.Components;
using IxvoRo.UnityExtensions;
using IxvoRo.UnityExtensions.Components;
using TMPro;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace Host
{
    /// <summary>
    /// The game's scene built in code, as a scene file would set it, and the commands that stand in
    /// for a player's keys, clicks and typing.
    /// </summary>
    public class Scene
    {
        public NetworkManager Network { get; private set; }
        public GameObject PlayerPrefab { get; private set; }
        public PickupSpawner Spawner { get; private set; }
        public TMP_InputField Nick { get; private set; }
        /// <summary>
        /// Keyed by the word a click command uses; filled by Button.
        /// </summary>
        public readonly Dictionary<string, Button> Buttons = new Dictionary<string, Button>();
        /// <summary>
        /// Keyed by the action name that press, hold and release take; filled while building the
        /// player prefab.
        /// </summary>
        public readonly Dictionary<string, InputAction> Actions = new Dictionary<string, InputAction>();
        /// <summary>
        /// Every panel made by Panel, in creation order; Screen prints the open ones.
        /// </summary>
        readonly List<PanelBase> panels = new List<PanelBase>();
        /// <summary>
        /// The spawner's pickup child; Screen reports whether it is active.
        /// </summary>
        GameObject pickup;

        public static Scene Build()
        {
            Engine.Reset();
            var scene = new Scene();
            // The prefab is built first so it can be set as the NetworkManager's player prefab
            // right after.
            scene.PlayerPrefab = scene.BuildPlayerPrefab();

            scene.Network = new GameObject("NetworkManager").AddComponent<NetworkManager>();
            scene.Network.NetworkConfig.PlayerPrefab = scene.PlayerPrefab;
            var packets = new GameObject("CustomObjectPacketHandler", typeof(NetworkObject));
            packets.AddComponent<CustomObjectPacketHandler>();
            new GameObject("EventSystem").AddComponent<EventSystem>();

            // Each power type gets one prefab, in enum order; GameManager receives the filled
            // container through powerReferences.
            var powers = new EnumerableReferenceContainer<PowerType, BasePower>();
            // Heal's 25 and Shield's 50 match the descriptions shown when the power is collected.
            Power<PowerHeal>(powers, PowerType.Heal, "Heal", "Restores 25 health").Set("healLife", 25f);
            Power<PowerShield>(powers, PowerType.Shield, "Shield", "Absorbs 50 damage").Set("shieldStrength", 50f);
            Power<PowerJetpack>(powers, PowerType.Jetpack, "Jetpack", "Jump higher");
            Power<GetHat>(powers, PowerType.GetHat, "Party hat", "Look festive");
            Power<DeadManSwitch>(powers, PowerType.DeadManSwitch, "Dead man's switch", "Explodes on death");
            new GameObject("GameManager").AddComponent<GameManager>().Set("powerReferences", powers);

            var matchmaking = new GameObject("Matchmaking");
            var connect = matchmaking.AddComponent<NetworkConnect>();
            // The network panel is the only one opened at build time; gameplay and game over start
            // closed.
            var network = scene.Panel<PanelNetwork>("PanelNetwork", true, out var content);
            scene.Nick = Ui<TMP_InputField>("NickField", content);
            scene.Nick.text = "Player";
            // The panel gets the nick field, its button and a SimpleMatchmaking that joins or
            // creates through the NetworkConnect on the same object.
            network.Set("inputFieldNick", scene.Nick).Set("buttonCreateOrJoin", scene.Button("createorjoin", "Create or join", content))
                .Set("matchmaking", matchmaking.AddComponent<SimpleMatchmaking>().Set("networkConnect", connect));

            var gameplay = scene.Panel<PanelGameplay>("PanelGameplay", false, out content);
            // Template row for the leaderboard, its text drawer on the same object.
            var record = GameObject.CreateAsset("LeaderboardRecord").AddComponent<ElementLeaderboardRecord>();
            record.Set("textDrawer", record.gameObject.AddComponent<TextMeshProUGUI>());
            // The drop box holds the collected item's name and description; Screen prints its
            // alpha beside each text inside it.
            var dropBox = Ui<CanvasGroup>("DropBox", content);
            gameplay.Set("textNickName", Ui<TextMeshProUGUI>("Nick", content)).Set("textKills", Ui<TextMeshProUGUI>("Kills", content))
                .Set("textHealth", Ui<TextMeshProUGUI>("Health", content)).Set("textShield", Ui<TextMeshProUGUI>("Shield", content))
                .Set("imageWebCam", Ui<Image>("WebCam", content)).Set("Crosshair", Ui<Image>("Crosshair", content))
                .Set("elementSource", record).Set("contentSpawn", Ui<RectTransform>("Leaderboard", content))
                .Set("dropBoxGroup", dropBox).Set("textDropName", Ui<TextMeshProUGUI>("DropName", dropBox.transform))
                .Set("textDropDescription", Ui<TextMeshProUGUI>("DropDescription", dropBox.transform)).Set("timeDropDisplay", 3f);

            var gameOver = scene.Panel<PanelGameOver>("PanelGameOver", false, out content);
            Ui<TextMeshProUGUI>("Title", content).text = "Game over";
            gameOver.Set("manager", scene.Network).Set("buttonRespawn", scene.Button("respawn", "Respawn", content))
                .Set("buttonReturn", scene.Button("return", "Return", content)).Set("buttonExit", scene.Button("exit", "Exit", content))
                .Set("buttonUninstal", scene.Button("uninstall", "Uninstall", content));

            // The spawner sits at z 4 with a trigger sphere of radius 1 centred 1 unit above it,
            // so the trigger's centre is at (0, 1, 4).
            var spawner = new GameObject("PickupSpawner", typeof(NetworkObject));
            spawner.transform.position = new Vector3(0, 0, 4);
            var trigger = spawner.AddComponent<SphereCollider>();
            trigger.isTrigger = true;
            trigger.center = Vector3.up;
            trigger.radius = 1f;
            // The pickup starts inactive; Screen reports it as out only while it is active.
            var pickup = scene.pickup = new GameObject("Pickup");
            pickup.transform.SetParent(spawner.transform, false);
            pickup.SetActive(false);
            scene.Spawner = spawner.AddComponent<PickupSpawner>().Set("activePickupRepresentation", pickup);
            return scene;
        }

        /// <summary>
        /// Makes a networked prefab named after the display name, adds the power with its HUD name
        /// and description, files it under the type and returns it so more fields can be set.
        /// </summary>
        static T Power<T>(EnumerableReferenceContainer<PowerType, BasePower> powers, PowerType type, string displayName, string description) where T : BasePower
        {
            var prefab = GameObject.CreateAsset(displayName);
            prefab.AddComponent<NetworkObject>();
            var power = prefab.AddComponent<T>().Set("DisplayName", displayName).Set("DisplayDescription", description);
            powers.elements.Add(new UnityObjectEnumerableReference<PowerType, BasePower> { type = type, reference = power });
            return power;
        }

        static T Ui<T>(string name, Transform parent) where T : Component
        {
            var ui = new GameObject(name, typeof(RectTransform));
            ui.transform.SetParent(parent, false);
            // Asking for RectTransform returns the one the object already has instead of adding
            // another.
            return typeof(T) == typeof(RectTransform) ? (T)(Component)ui.transform : ui.AddComponent<T>();
        }

        /// <summary>
        /// Content's active state is the panel's open state at build time; the panel is given it
        /// and recorded for Screen.
        /// </summary>
        T Panel<T>(string name, bool open, out Transform content) where T : PanelBase
        {
            var panel = new GameObject(name, typeof(RectTransform)).AddComponent<T>();
            content = Ui<RectTransform>("Content", panel.transform);
            content.gameObject.SetActive(open);
            panels.Add(panel.Set("content", content.gameObject));
            return panel;
        }

        /// <summary>
        /// The button's object is named by its label and shows it as text; it is stored under the
        /// command word, replacing any earlier button with that word.
        /// </summary>
        Button Button(string command, string label, Transform parent)
        {
            var button = Ui<Button>(label, parent);
            button.gameObject.AddComponent<TextMeshProUGUI>().text = label;
            return Buttons[command] = button;
        }

        GameObject BuildPlayerPrefab()
        {
            var prefab = GameObject.CreateAsset("Player");
            prefab.AddComponent<NetworkObject>();
            var body = prefab.AddComponent<CharacterController>();
            body.center = Vector3.up;
            var sound = prefab.AddComponent<AudioSource>();
            var player = prefab.AddComponent<Player>();
            var equipment = prefab.AddComponent<PlayerEquipment>();
            prefab.AddComponent<NetworkTransformClient>();

            // Local helper for prefab children at a local position; children made inactive here
            // are later read through activeSelf.
            GameObject Child(string name, Transform parent, Vector3 position, bool active = true)
            {
                var child = GameObject.CreateAsset(name, parent);
                child.transform.localPosition = position;
                child.SetActive(active);
                return child;
            }

            // The weapons are listed in slot order: a weapon pickup rolls an element index and uses it as the slot.
            WeaponPistol Weapon(string name, WeaponType.WeaponSlotType slot, float damage, int clip, float fireRate, float reloadTime, string description)
            {
                // Every weapon hangs at the same point, 0.3 right, 1.4 up and 0.5 ahead of the
                // body.
                var weapon = Child(name, prefab.transform, new Vector3(0.3f, 1.4f, 0.5f)).AddComponent<WeaponPistol>();
                // Shots leave from 0.3 units in front of the weapon.
                var firePoint = Child("FirePoint", weapon.transform, new Vector3(0, 0, 0.3f));
                // Clip size, max clip and ammo in clip start equal, so each weapon starts full.
                weapon.Set("firePoint", firePoint.transform).Set("weaponAudioSource", weapon.gameObject.AddComponent<AudioSource>())
                    .Set("weaponAudioFireClip", AudioClip.Create("fire", 4410, 1, 44100, false))
                    .Set("weaponAudioReloadClip", AudioClip.Create("reload", 44100, 1, 44100, false))
                    .Set("weaponSlotType", slot).Set("weaponClipSize", clip).Set("weaponMaxClipSize", clip).Set("weaponAmmoInClip", clip)
                    .Set("weaponDamage", damage).Set("weaponFireRate", fireRate).Set("weaponReloadTime", reloadTime).Set("maxDistanceRay", 100f)
                    .Set("weaponName", name).Set("DisplayName", name).Set("DisplayDescription", description);
                // Filed under its slot in the equipment's container, which the container's indexer
                // searches by slot.
                equipment.weapons.elements.Add(new UnityObjectEnumerableReference<WeaponType.WeaponSlotType, WeaponType> { type = slot, reference = weapon });
                return weapon;
            }

            var camera = Child("Camera", prefab.transform, new Vector3(0, 1.6f, 0));
            var pistol = Weapon("Pistol", WeaponType.WeaponSlotType.pistol, 10f, 6, 0.3f, 1.5f, "Six shots, then reload");
            Weapon("Revolver", WeaponType.WeaponSlotType.weapon1, 25f, 4, 0.8f, 2f, "Four heavy shots, then reload");

            // The crosshair lives on the camera, aims with that camera and draws with a
            // LineRenderer there.
            var crosshair = camera.AddComponent<RaycastCrosshair>();
            crosshair.playerCamera = camera.AddComponent<Camera>();
            // The crosshair is tied to the pistol's object, not the revolver's.
            crosshair.gunObject = pistol.gameObject;
            crosshair.Set("lineRenderer", camera.AddComponent<LineRenderer>());

            // Every name here is a word that press, hold and release accept.
            foreach (var name in new[] { "move", "look", "jump", "next", "previous", "fire", "reload" }) Actions[name] = new InputAction(name);
            player.move = InputActionReference.Create(Actions["move"]);
            player.look = InputActionReference.Create(Actions["look"]);
            player.jump = InputActionReference.Create(Actions["jump"]);
            player.nextWeapon = InputActionReference.Create(Actions["next"]);
            player.previousWeapon = InputActionReference.Create(Actions["previous"]);
            player.weaponFire = InputActionReference.Create(Actions["fire"]);
            player.weaponReload = InputActionReference.Create(Actions["reload"]);
            // The children Shield, Jetpack and partyhat must keep these names: Screen finds them
            // by name and lists them while active.
            player.Set("speed", 5f).Set("rotationSpeed", 3f).Set("camera", crosshair.playerCamera).Set("equipment", equipment)
                .Set("audioPlayer", sound).Set("jumpClip", AudioClip.Create("jump", 22050, 1, 44100, false))
                .Set("shieldVisualRepresentation", Child("Shield", prefab.transform, Vector3.up, false))
                .Set("jetpackVisualRepresentation", Child("Jetpack", prefab.transform, Vector3.up, false))
                .Set("detonateOnDeathVisualRepresentation", Child("Detonate", prefab.transform, Vector3.up, false))
                .Set("partyHat", Child("partyhat", prefab.transform, new Vector3(0, 2.1f, 0), false));
            return prefab;
        }

        /// <summary>Runs one command of the host program; false when it asks to stop.</summary>
        public bool Command(string line)
        {
            // Splits on spaces, dropping empty words; rest is the trimmed text after the first
            // word, so "nick  Red Fox " gives rest "Red Fox".
            var words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // Blank lines are skipped and keep the loop running.
            if (words.Length == 0) return true;
            var rest = line.Trim().Substring(words[0].Length).Trim();
            switch (words[0])
            {
                case "quit":
                    return false;
                // Typing works only while the nick field is active; it sets the text, then fires
                // submit and end-edit in that order.
                case "nick" when Nick.isActiveAndEnabled:
                    Nick.text = rest;
                    Nick.onSubmit.Invoke(rest);
                    Nick.onEndEdit.Invoke(rest);
                    break;
                // Clicks reach only buttons that are registered and currently active and enabled.
                case "click" when Buttons.TryGetValue(rest, out var button) && button.isActiveAndEnabled:
                    button.onClick.Invoke();
                    break;
                // Press and release take the whole rest as the action name.
                case "press" when Actions.ContainsKey(rest):
                    Actions[rest].Press();
                    break;
                // hold needs exactly a name, X and Y: "hold move 0 1" holds move at (0, 1).
                case "hold" when words.Length == 4 && Actions.ContainsKey(words[1]) && Number(words[2], out var x) && Number(words[3], out var y):
                    Actions[words[1]].Hold(new Vector2(x, y));
                    break;
                case "release" when Actions.ContainsKey(rest):
                    Actions[rest].Release();
                    break;
                // Runs the engine for the given number of seconds, e.g. "wait 0.5".
                case "wait" when words.Length == 2 && Number(words[1], out var seconds):
                    Engine.Run(seconds);
                    break;
                // Only the server can add a client; given a nick, that client's player sends its
                // nick RPC as its own machine would.
                case "connect" when Network.IsServer:
                    var joined = Network.ConnectRemoteClient();
                    Console.WriteLine($"client {joined} joined");
                    if (rest.Length > 0) AsRemote(Remote(joined), "SendPlayerNickServerRpc", rest);
                    break;
                case "disconnect" when words.Length == 2 && ulong.TryParse(words[1], out var leaving):
                    Network.DisconnectClient(leaving);
                    break;
                // "remote ID fire" or "remote ID reload" runs that client's fire or reload handler
                // with a default callback context, as its key would.
                case "remote" when words.Length == 3 && ulong.TryParse(words[1], out var client) && Remote(client) is Player remote
                                   && (words[2] == "fire" || words[2] == "reload"):
                    AsRemote(remote, words[2] == "fire" ? "FireWeapon" : "ReloadWeapon", default(InputAction.CallbackContext));
                    break;
                // "remote ID at X Y Z" moves that client's player by setting its position
                // directly.
                case "remote" when words.Length == 6 && words[2] == "at" && ulong.TryParse(words[1], out var mover) && Remote(mover) is Player moved
                                   && Number(words[3], out var px) && Number(words[4], out var py) && Number(words[5], out var pz):
                    moved.transform.position = new Vector3(px, py, pz);
                    break;
                case "screen":
                    Console.Write(Screen());
                    break;
                // Unknown or unavailable commands print a message and return without running a
                // frame.
                default:
                    Console.WriteLine($"cannot do now: {line}");
                    return true;
            }
            // Every accepted command, screen included, is followed by one frame; a quit request
            // raised there ends the loop.
            Engine.RunFrame();
            return !Application.quitRequested;
        }

        /// <summary>
        /// Invariant culture, so "0.5" parses the same on any machine; exponents are accepted.
        /// </summary>
        static bool Number(string text, out float value) => float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out value);

        /// <summary>
        /// The live player owned by that client and not by this peer, skipping destroyed entries;
        /// null if there is none.
        /// </summary>
        static Player Remote(ulong client) => GameManager.Singleton.currentLivePlayers.FirstOrDefault(p => p && !p.IsOwner && p.OwnerClientId == client);

        /// <summary>
        /// What a remote client's machine does with its own player: sends its RPC, or runs the handler its key would.
        /// There the equipment that its weapons read as the local one is its own player's.
        /// </summary>
        static void AsRemote(Player remote, string method, object argument)
        {
            // The host's equipment is swapped out only for the call and put back in finally, even
            // if the handler throws.
            var local = GameManager.Singleton.CurrentEquipment;
            GameManager.Singleton.CurrentEquipment = remote.equipment;
            try
            {
                // Looks up the non-public instance method by name; if none has that name,
                // GetMethod gives null and the call throws.
                typeof(Player).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(remote, new[] { argument });
            }
            finally
            {
                GameManager.Singleton.CurrentEquipment = local;
            }
        }

        /// <summary>What a player would see.</summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            // Only open panels are listed, in creation order: network, gameplay, game over.
            foreach (var panel in panels.Where(p => p.IsOpen))
            {
                screen.AppendLine($"[{panel.name}]");
                // Input fields print their text in brackets.
                foreach (var field in panel.GetComponentsInChildren<TMP_InputField>()) screen.AppendLine($"  {field.name}: [{field.text}]");
                foreach (var text in panel.GetComponentsInChildren<TMP_Text>())
                {
                    // Texts under a CanvasGroup, such as the drop box's, also show the group's
                    // alpha to two decimals.
                    var alpha = text.GetComponentInParent<CanvasGroup>();
                    // Newlines become spaces so each text stays on one line.
                    screen.AppendLine($"  {text.name}: {text.text.Replace("\n", " ")}" + (alpha ? $" (alpha {alpha.alpha:F2})" : ""));
                }
                if (panel is PanelGameplay gameplay)
                {
                    // The webcam image is found by its name WebCam; First throws if no image has
                    // it.
                    var image = gameplay.GetComponentsInChildren<Image>().First(i => i.name == "WebCam");
                    screen.AppendLine($"  crosshair at {(Vector2)gameplay.Crosshair.rectTransform.position}, webcam image {(image.sprite ? "set" : "empty")}");
                }
            }
            // E.g. "cursor Locked, hidden" while locked and hidden.
            screen.AppendLine($"cursor {Cursor.lockState}{(Cursor.visible ? "" : ", hidden")}");
            // Destroyed or null entries in the live list are skipped.
            foreach (var player in GameManager.Singleton.currentLivePlayers.Where(p => p))
            {
                var shown = new[] { "partyhat", "Shield", "Jetpack" }.Where(part => player.gameObject.FindChildByName(part, true).gameObject.activeSelf);
                // Facing is the yaw in whole degrees; health and shield are rounded to whole
                // numbers.
                screen.AppendLine($"{player.name} owner {player.OwnerClientId} at {player.transform.position} facing {player.transform.eulerAngles.y:F0}: "
                                  + $"health {player.Health.Value:F0}, shield {player.Shield.Value:F0}, kills {player.kills.Value}, "
                                  + $"weapon {player.equipment.CurrentEquip}, shows [{string.Join(", ", shown)}]");
            }
            // "out" while the pickup child is active.
            screen.AppendLine($"pickup {(pickup.activeSelf ? "out" : "not out")}");
            return screen.ToString();
        }
    }
}
