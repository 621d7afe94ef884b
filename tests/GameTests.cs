/*
 * Drives a whole game scene end to end. Each test hosts and plays through the same text commands a
 * player would give (nick, click, hold/release, press), adds simulated peers (connect, remote N,
 * disconnect) and advances time with Engine.Run and Engine.RunFrame. It then checks the result
 * through public state, private fields read by reflection with Field, console output captured by
 * Log, and the screen text. Host seeds UnityEngine.Random with 1 and clears the leaderboard file
 * and Application.quitRequested, so random drops and quit checks repeat from test to test. Tests
 * share singletons and files, so each relies on the engine reset that EngineTest's Dispose
 * performs afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Game;
using Game.Itemization;
using Game.Itemization.Powers;
using Game.UI;
using GameEngine.Utility;
using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static Tests.Helpers;

namespace Tests
{
    public class GameTests : EngineTest
    {
        /// <summary>
        /// Looked up on each access, so after a respawn it yields the new instance; a local copy
        /// such as me keeps the old one, which is how a dead player is later compared with null.
        /// </summary>
        static Player Me => GameManager.Singleton.CurrentPlayerInstance;
        static float DropAlpha => Field<CanvasGroup>(PanelGameplay.Singleton, "dropBoxGroup").alpha;

        /// <summary>
        /// One frame runs before the first command, and 0.1 s after createorjoin is enough for the
        /// fallback to hosting that the first test checks; only the leaderboard test keeps the
        /// file, after seeding it itself.
        /// </summary>
        static Scene Host(string nick = "Ala", bool keepLeaderboards = false)
        {
            if (!keepLeaderboards && File.Exists(LeaderboardFile)) File.Delete(LeaderboardFile);
            UnityEngine.Random.InitState(1);
            Application.quitRequested = false;
            var scene = Scene.Build();
            Engine.RunFrame();
            scene.Command("nick " + nick);
            scene.Command("click createorjoin");
            Engine.Run(0.1f);
            return scene;
        }

        /// <summary>
        /// Single throws when no live player, or more than one, has this nick, so joining the
        /// default nick twice while the first is still live fails here.
        /// </summary>
        static Player Remote(Scene scene, string nick = "Bob")
        {
            scene.Command("connect " + nick);
            return GameManager.Singleton.currentLivePlayers.Single(p => p.Nick.Value == nick);
        }

        /// <summary>Walks forward from the spawn point, into the line of fire of a remote player who spawned there.</summary>
        static void StepIntoLineOfFire(Scene scene)
        {
            // Holding move 0 -1 for 1 s ends near z = -5 in the movement test, about 5 units a
            // second, so this 0.3 s walk covers about 1.5 units and Target's 0.6 s backstep about
            // 3.
            scene.Command("hold move 0 1");
            Engine.Run(0.3f);
            scene.Command("release move");
        }

        /// <summary>Remote client 1 fires, and reloads once its clip is empty, as its keys would.</summary>
        static void RemoteShoots(Scene scene, int times)
        {
            for (var i = 0; i < times; i++)
            {
                scene.Command("remote 1 fire");
                scene.Command("remote 1 reload");
                Engine.Run(0.3f);
            }
        }

        /// <summary>Steps back from the spawn point and lets a remote player join in front of the gun.</summary>
        static Player Target(Scene scene)
        {
            scene.Command("hold move 0 -1");
            Engine.Run(0.6f);
            scene.Command("release move");
            return Remote(scene);
        }

        static void Shoot(Scene scene, int times)
        {
            for (var i = 0; i < times; i++)
            {
                scene.Command("press fire");
                // Each press is followed by 0.3 s: the cooldown test shows a press straight after
                // a shot deals nothing, while presses spaced this way each land.
                Engine.Run(0.3f);
            }
        }

        [Fact]
        public void CreateOrJoinHostsWhenNoGameAnswersAndOpensTheHud()
        {
            var scene = Scene.Build();
            Engine.RunFrame();
            scene.Command("nick Ala");
            // Only the click and the time after it are captured, so the log holds the join attempt
            // and its fallback to hosting.
            var log = Log(() =>
            {
                scene.Command("click createorjoin");
                Engine.Run(0.1f);
            });
            Assert.Contains("no server answered", log);
            Assert.True(scene.Network.IsHost);
            var screen = scene.Screen();
            Assert.DoesNotContain("[PanelNetwork]", screen);
            foreach (var text in new[] { "Nick: Ala", "Health: Health: 100", "Shield: Shield: 0", "Kills: Score: 0" }) Assert.Contains(text, screen);
            // The HUD locks the cursor; the game-over test expects it unlocked again.
            Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        }

        [Fact]
        public void SpawnGivesAWeaponWithAFadingNotice()
        {
            Host();
            // Weapon slot 0 starts at 1 and the drop notice names the pistol.
            Assert.Equal(1, Me.equipment.equippedWeapons[0]);
            Assert.Equal("Pistol", Field<TMPro.TextMeshProUGUI>(PanelGameplay.Singleton, "textDropName").text);
            Assert.InRange(DropAlpha, 0.9f, 1f);
            // The notice starts nearly opaque and has faded completely after 3.1 s.
            Engine.Run(3.1f);
            Assert.Equal(0f, DropAlpha);
        }

        [Fact]
        public void MoveLookAndJumpWithAJetpack()
        {
            var scene = Host();
            var me = Me;
            scene.Command("hold move 0 -1");
            Engine.Run(1);
            scene.Command("release move");
            // Backward input moves along -z at about 5 units a second.
            Assert.InRange(me.transform.position.z, -5.5f, -4.5f);
            scene.Command("hold look 10 0");
            scene.Command("release look");
            // A look of 10 turns the player 30 degrees, three per unit, so the 60 used in later
            // tests is a half turn.
            Assert.InRange(me.transform.eulerAngles.y, 29f, 31f);
            Assert.Contains("facing 30", scene.Screen());
            scene.Command("press jump");
            // Without a jetpack the jump command leaves the player at height 0, while after
            // UpgradeJetpack the same command lifts it above 0.1 at once and starts the jetpack
            // sound.
            Assert.Equal(0f, me.transform.position.y, 3);
            me.UpgradeJetpack();
            scene.Command("press jump");
            Assert.True(me.transform.position.y > 0.1f);
            Assert.True(Field<AudioSource>(me, "audioPlayer").isPlaying);
            Engine.Run(2);
            // Two seconds bring the player back onto the ground.
            Assert.True(me.GetComponent<CharacterController>().isGrounded);
        }

        [Fact]
        public void FireHitsAPlayerWithCooldownAmmoAndLevelScaling()
        {
            var scene = Host();
            // Target puts Bob in front of the gun, so the first press hits: level 1 takes 8 of his
            // 100 health.
            var bob = Target(scene);
            var log = Log(() => scene.Command("press fire"));
            Assert.Contains("You got a Hit to Player-Bob", log);
            Assert.Equal(92f, bob.Health.Value);
            // Pressed again with no time in between, the shot deals nothing because of the
            // cooldown.
            scene.Command("press fire");
            Assert.Equal(92f, bob.Health.Value);
            Engine.Run(0.3f);
            while (Me.equipment.equippedWeapons[0] < 2) Me.equipment.PickUpWeapon();
            // With slot 0 raised to 2 each hit deals 16, so five spaced shots take Bob from 92 to
            // 92 - 80 = 12.
            Shoot(scene, 5);
            Assert.Equal(92f - 5 * 16, bob.Health.Value, 3);
            // One press more leaves Bob at 12, so it deals no damage; only after the reload below
            // does the next shot land and kill him.
            Shoot(scene, 1);
            Assert.Equal(12f, bob.Health.Value, 3);

            // Bob dies with a dead man's switch: his own machine deals the blast, not this copy of him.
            Rpc(bob.equipment, "PowerUpCommandClientRpc", GameManager.Singleton.CreatePowerUp(PowerType.DeadManSwitch, bob).NetworkObjectId);
            // The reload takes less than the 1.6 s given, as the reload test shows, and the
            // killing shot is logged with the weapon's name.
            scene.Command("press reload");
            Engine.Run(1.6f);
            Assert.Contains("Śmierć od Pistol", Log(() => Shoot(scene, 1)));
            Assert.Equal(100f, Me.Health.Value);
        }

        [Fact]
        public void ReloadRefillsAnEmptyClipAfterTheReloadTime()
        {
            var scene = Host();
            var bob = Target(scene);
            var pistol = Me.equipment.weapons[WeaponType.WeaponSlotType.pistol];
            var sound = Field<AudioSource>(pistol, "weaponAudioSource");
            scene.Command("press reload");
            // With a full clip a reload request starts nothing.
            Assert.False(pistol.weaponReloading);
            Shoot(scene, 6);
            scene.Command("press reload");
            // After six shots the request starts a reload that plays the clip named reload.
            Assert.True(pistol.weaponReloading);
            Assert.Equal("reload", sound.clip.name);
            Assert.True(sound.isPlaying);
            Engine.Run(1.6f);
            Assert.False(pistol.weaponReloading);
            var health = bob.Health.Value;
            Shoot(scene, 1);
            // Back at level 1, one hit deals 8.
            Assert.Equal(health - 8, bob.Health.Value, 3);
            // A look of 60 is a half turn, so the five shots that follow miss Bob; with the one
            // before they make six since the refill, the count that allowed the first reload, so
            // reloading starts again.
            scene.Command("hold look 60 0");
            scene.Command("release look");
            Shoot(scene, 5);
            scene.Command("press reload");
            Assert.True(pistol.weaponReloading);
        }

        [Fact]
        public void SwitchingWeaponsReturnsAndMovesBetweenPickedUpWeapons()
        {
            var scene = Host();
            var unarmed = UnityEngine.Object.Instantiate(scene.PlayerPrefab).GetComponent<PlayerEquipment>();
            // Switching on a freshly instantiated player runs on a worker thread and must finish
            // within 5 s, so a call that never returns fails the test instead of hanging the run;
            // IsCompletedSuccessfully also fails it when a call throws.
            var switching = System.Threading.Tasks.Task.Run(() =>
            {
                unarmed.SwitchToNextWeapon();
                unarmed.SwitchToPreviousWeapon();
            });
            Assert.True(System.Threading.SpinWait.SpinUntil(() => switching.IsCompletedSuccessfully, 5000));
            // With only the starting weapon, next then previous lands back on the pistol.
            scene.Command("press next");
            scene.Command("press previous");
            Assert.Equal(WeaponType.WeaponSlotType.pistol, Me.equipment.CurrentEquip);
            var equipment = Me.equipment;
            while (equipment.equippedWeapons[1] == 0) equipment.PickUpWeapon();
            // Handlers are added only now, so the earlier switches leave no events.
            var events = new List<string>();
            equipment.onEquip += weapon => events.Add("equip " + weapon.name);
            equipment.onUnequip += weapon => events.Add("unequip " + weapon.name);
            scene.Command("press next");
            Assert.Contains("weapon weapon1", scene.Screen());
            scene.Command("press previous");
            // Each switch unequips the old weapon before equipping the new one.
            Assert.Equal(new[] { "unequip Pistol", "equip Revolver", "unequip Revolver", "equip Pistol" }, events);
        }

        [Fact]
        public void PickupSpawnerShowsAfterItsTimeAndGivesAPickup()
        {
            var scene = Host();
            // The spawner's private model object tells whether a pickup is out.
            var pickup = Field<GameObject>(scene.Spawner, "activePickupRepresentation");
            // At 14.9 s after hosting starts (0.1 + 14.8) nothing is out; at 35.1 s (adding 20.2)
            // the screen reports the pickup, the same 35.1 s each round below waits for it to
            // return.
            Engine.Run(14.8f);
            Assert.False(pickup.activeSelf);
            Engine.Run(20.2f);
            Assert.Contains("pickup out", scene.Screen());
            Engine.Run(3.1f);
            // Walking forward 0.6 s, about 3 units, reaches the pickup; taking it hides the model
            // and brings up a fresh drop notice.
            scene.Command("hold move 0 1");
            Engine.Run(0.6f);
            scene.Command("release move");
            Assert.False(pickup.activeSelf);
            Assert.True(DropAlpha > 0.5f);
            var me = Me;
            // The pickup's kind is random, so any of its effects passes: a second weapon level,
            // health over 100, shield, a jetpack level or an active power.
            Assert.True(me.equipment.equippedWeapons.Sum() == 2 || me.Health.Value > 100 || me.Shield.Value > 0 || me.JetpackLevel > 0 || me.equipment.activePowers.Count > 0);

            // A remote player's pickups, power-ups among them, reach its copy here, and the pickup comes back each time.
            var bob = Remote(scene);
            // Each round waits for the pickup to return, puts Bob on it at z = 4.2 and back at the
            // origin, so the next round needs a fresh entry.
            for (var round = 0; round < 4; round++)
            {
                Engine.Run(35.1f);
                Assert.True(pickup.activeSelf);
                scene.Command("remote 1 at 0 0 4.2");
                Engine.Run(0.2f);
                Assert.False(pickup.activeSelf);
                scene.Command("remote 1 at 0 0 0");
            }
            // Only non-weapon effects are checked for Bob, so four rounds must yield at least one
            // of them.
            Assert.True(bob.Health.Value > 100 || bob.Shield.Value > 0 || bob.JetpackLevel > 0 || bob.equipment.activePowers.Count > 0);
        }

        [Fact]
        public void PowerUpsComeFromTheirReferencesWithTheirEffects()
        {
            var scene = Host();
            var me = Me;
            // Every PowerType value must build a power-up that reports that same type.
            foreach (PowerType type in Enum.GetValues(typeof(PowerType)))
                Assert.Equal(type, GameManager.Singleton.CreatePowerUp(type, me).GetPowerType);
            // Forty random power-up pickups; with Random seeded to 1 by Host, every effect checked
            // below turns up.
            for (var i = 0; i < 40; i++) me.equipment.PickUpPowerUp(me);
            Assert.True(me.Health.Value > 100);
            Assert.True(me.Shield.Value >= 50);
            Assert.True(me.JetpackLevel > 0 && Field<GameObject>(me, "jetpackVisualRepresentation").activeSelf);
            Assert.Contains("shows [partyhat, Shield, Jetpack]", scene.Screen());
            Assert.True(me.equipment.CountPower(PowerType.DeadManSwitch) > 0);
            // Only the hat and the dead man's switch stay in activePowers; heal, shield and
            // jetpack show up in the player's stats instead.
            Assert.All(me.equipment.activePowers, power => Assert.Contains(power.GetPowerType, new[] { PowerType.GetHat, PowerType.DeadManSwitch }));
            // The drop notice names whichever power-up came last.
            Assert.Contains(Field<TMPro.TextMeshProUGUI>(PanelGameplay.Singleton, "textDropName").text, new[] { "Heal", "Shield", "Jetpack", "Party hat", "Dead man's switch" });
        }

        [Fact]
        public void RemoteShotsGoThroughTheShieldAndDeathCreditsTheShooter()
        {
            var scene = Host();
            var me = Me;
            var bob = Remote(scene);
            // Bob joins at the spawn point first, then the local player walks in front of his gun.
            StepIntoLineOfFire(scene);
            while (me.equipment.equippedWeapons[0] < 2) me.equipment.PickUpWeapon();
            me.IncreaseShield(45);
            var detonator = GameManager.Singleton.CreatePowerUp(PowerType.DeadManSwitch, me);
            Rpc(me.equipment, "PowerUpCommandClientRpc", detonator.NetworkObjectId);
            // Four hits take the shield from 45 to 5, 10 each, and leave health alone; the fifth
            // empties the shield and takes 4 from health, 100 to 96.
            RemoteShoots(scene, 4);
            Assert.Equal((5f, 100f), (me.Shield.Value, me.Health.Value));
            RemoteShoots(scene, 1);
            Assert.Equal((0f, 96f), (me.Shield.Value, me.Health.Value));
            // The local player dies and the kill goes to Bob, whom nobody shot, yet who ends at 30
            // health: the dead man's switch set off by the death took 70 from him.
            RemoteShoots(scene, 40);
            Assert.Equal(1, bob.kills.Value);
            Assert.Equal(30f, bob.Health.Value);
            // The switch's visual is detached from the player before the player object goes.
            Assert.Null(Field<GameObject>(me, "detonateOnDeathVisualRepresentation").transform.parent);
            Assert.False(me.IsSpawned);
            // IsSpawned drops at once, but the player compares equal to null only after one more
            // frame.
            Engine.RunFrame();
            Assert.True(me == null);
            var screen = scene.Screen();
            Assert.Contains("[PanelGameOver]", screen);
            Assert.DoesNotContain("[PanelGameplay]", screen);
            // Game over swaps the HUD panel for the game-over panel and frees the cursor.
            Assert.Equal(CursorLockMode.None, Cursor.lockState);
        }

        [Fact]
        public void LeaderboardShowsTheTopAndTheOwnRankAndKeepsLeavers()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LeaderboardFile));
            // Six saved records, P0 to P5 with 10 down to 5 kills, one JSON object per line.
            File.WriteAllLines(LeaderboardFile, Enumerable.Range(0, 6).Select(i => $"{{\"nick\":\"P{i}\",\"kills\":{10 - i},\"lifeTime\":1}}"));
            var scene = Host(keepLeaderboards: true);
            // The host loads all six at start.
            Assert.Equal(6, GameManager.Singleton.leaderboards.Count);
            Remote(scene);
            Engine.RunFrame();
            // Each row's text up to the first colon is its rank and nick.
            var rows = Field<RectTransform>(PanelGameplay.Singleton, "contentSpawn").GetComponentsInChildren<TMPro.TMP_Text>().Select(t => t.text.Split(':')[0]);
            // The six saved players take ranks 1 to 6, so Ala with no kills is 7th; the panel
            // lists the top four and then the own row.
            Assert.Equal(new[] { "1. P0", "2. P1", "3. P2", "4. P3", "7. Ala" }, rows);
            // Bob's record is added when he leaves, six plus one.
            scene.Command("disconnect 1");
            Assert.Equal(7, SavedRecords(7).Length);
        }

        [Fact]
        public void GameOverPanelRespawnsReturnsAndQuits()
        {
            var scene = Host();
            Remote(scene);
            StepIntoLineOfFire(scene);
            // Forty rounds from Bob kill the local player and bring up the game-over panel.
            RemoteShoots(scene, 40);
            scene.Command("click respawn");
            Assert.True(Me.IsSpawned);
            Assert.Contains("[PanelGameplay]", scene.Screen());
            StepIntoLineOfFire(scene);
            RemoteShoots(scene, 40);
            // Both exit and uninstall make Command return false; quitRequested is reset in between
            // so the second click starts from the state Host sets up.
            Assert.False(scene.Command("click exit"));
            Application.quitRequested = false;
            Assert.False(scene.Command("click uninstall"));
            // Return stops the network and shows the network panel first, from which createorjoin
            // hosts and spawns again.
            scene.Command("click return");
            Assert.False(scene.Network.IsListening);
            Assert.Equal("[PanelNetwork]", scene.Screen().Split('\n')[0]);
            scene.Command("click createorjoin");
            Engine.Run(0.1f);
            Assert.True(Me.IsSpawned);
        }

        [Fact]
        public void CrosshairFollowsTheGunsRay()
        {
            var scene = Host();
            var crosshair = Me.GetComponentInChildren<RaycastCrosshair>();
            var line = Field<LineRenderer>(crosshair, "lineRenderer");
            Assert.True(line.enabled);
            // The line's far end is the ray's hit, 1 unit from the point 1 unit above the spawner.
            var hit = line.GetPosition(1);
            Assert.Equal(1f, Vector3.Distance(hit, scene.Spawner.transform.position + Vector3.up), 2);
            // The HUD crosshair sits at the screen projection of that hit; the Vector2 casts drop
            // depth so only x and y are compared.
            Assert.Equal((Vector2)crosshair.playerCamera.WorldToScreenPoint(hit), (Vector2)PanelGameplay.Singleton.Crosshair.rectTransform.position);
            // After a half turn, held without release, the line is turned off.
            scene.Command("hold look 60 0");
            Assert.False(line.enabled);
        }

        [Fact]
        public void HudShowsTheWebcamPicture()
        {
            Host();
            // The webcam image on the HUD carries a texture 320 pixels wide.
            Assert.Equal(320, Field<Image>(PanelGameplay.Singleton, "imageWebCam").sprite.texture.width);
        }

        [Fact]
        public void RemotePlayersJoinAndLeave()
        {
            var scene = Host();
            var bob = Remote(scene);
            // A remote player's object is named Player- plus its nick, and it gets the starting
            // weapon.
            Assert.Equal("Player-Bob", bob.name);
            Assert.Equal(2, GameManager.Singleton.currentLivePlayers.Count);
            Assert.Equal(1, bob.equipment.equippedWeapons[0]);
            // After one frame its camera is gone, and the local player remains the current one.
            Engine.RunFrame();
            Assert.Null(bob.GetComponentInChildren<Camera>());
            Assert.Same(Me, GameManager.Singleton.CurrentPlayerInstance);

            // While the local player is dead, a joining player still gets its weapon and loses its camera; leavers go quietly.
            StepIntoLineOfFire(scene);
            RemoteShoots(scene, 40);
            var carl = Remote(scene, "Carl");
            Engine.RunFrame();
            Assert.Equal(1, carl.equipment.equippedWeapons.Sum());
            Assert.Null(carl.GetComponentInChildren<Camera>());
            // disconnect 1 still means Bob, the first remote, after Carl joined; removing him logs
            // no exception.
            Assert.DoesNotContain("Exception", Log(() => scene.Command("disconnect 1")));
            Assert.True(bob == null);
            Assert.Single(GameManager.Singleton.currentLivePlayers);
            // Bob's record is saved on leaving; SavedRecords waits until two lines exist.
            Assert.Contains(SavedRecords(2), record => record.Contains("\"nick\":\"Bob\""));
            // Each command that names a missing peer or carries a non-number is reported as cannot
            // do now instead of throwing.
            foreach (var line in new[] { "remote 1 fire", "disconnect abc", "wait x", "hold move a b", "remote 2 at 0 x 0" })
                Assert.Contains("cannot do now", Log(() => scene.Command(line)));
        }
    }
}
