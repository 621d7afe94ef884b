/*
 * Runs one networked player character, on both the owning client and remote copies. On spawn it
 * registers with the game manager. The owner then binds input actions, the cursor and the HUD
 * panels, while other peers drop the camera, and the server hands out a starting weapon. Damage
 * can be started on any peer. It goes through a server RPC to a client RPC, so every peer applies
 * shield, beginner reduction and health to its own copy. On death, the owner's peer asks the
 * server to credit the killer and despawn this object.
 */
using System;
using Game.Itemization;
using Game.UI;
using IxvoRo.Networking.Core;
using IxvoRo.UnityExtensions;
using IxvoRo.UnityExtensions.Components;
using Unity.Netcode;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.InputSystem;
using Random = UnityEngine.Random;

namespace Game
{
    public class Player : NetworkBehaviour, IDamageable, IDamageSource
    {
        /// <summary>
        /// Multiplier on damage left after the shield while the player has no kills, for example 50
        /// becomes 40.
        /// </summary>
        private const float NoobieDamageTakenModifier = 0.8f;
        /// <summary>
        /// Incremented once per powerup pickup through OnLevelUp.
        /// </summary>
        private int level = 0;
        /// <summary>
        /// Starts at 100 and is reduced on every peer by DealDamageClientRpc; zero or below
        /// triggers death.
        /// </summary>
        public Listenable<float> Health { get; private set; } = new(100f);
        public Listenable<float> Shield { get; set; } = new(0f);
        public Listenable<string> Nick { get; set; } = new(null);

        [SerializeField] 
        private CharacterController characterController;

        [SerializeField] 
        private Camera camera;

        [SerializeField] 
        public PlayerEquipment equipment;

        [SerializeField] private GameObject shieldVisualRepresentation;
        [SerializeField] private GameObject jetpackVisualRepresentation;
        [SerializeField] private GameObject detonateOnDeathVisualRepresentation;
        
        // Character movement variables
        [SerializeField] private float speed = 5.0f;
        [SerializeField] private float rotationSpeed = 3f;
        
        /// <summary>
        /// Raised by GiveKillClientRpc on every peer; it also decides IsNoobie and goes into the
        /// leaderboard record.
        /// </summary>
        public Listenable<int> kills = new (0);
        
        /// <summary>
        /// Kept between frames so vertical speed builds up under gravity while airborne; the
        /// horizontal part is replaced only on grounded frames.
        /// </summary>
        private Vector3 moveDirection = Vector3.zero;
        public float jumpSpeed = 8.0f;
        public float gravity = 20.0f;
        
        [SerializeField]
        private GameObject partyHat;
        
        private InputAction moveAction;
        private InputAction rotateAction;
        private InputAction jumpAction;
        
        // Weapon
        private InputAction nextWeaponAction;
        private InputAction previousWeaponAction;
        private InputAction weaponFireAction;
        private InputAction weaponReloadAction;
        
        // Input
        public InputActionReference move;
        public InputActionReference look;
        public InputActionReference jump;
        public InputActionReference nextWeapon;
        public InputActionReference previousWeapon;
        public InputActionReference weaponFire;
        public InputActionReference weaponReload;

        [SerializeField]
        AudioSource audioPlayer;
        
        [SerializeField]
        AudioClip jumpClip;
        
        /// <summary>
        /// Multiplies jumpSpeed, so at level 0 a jump adds no upward speed and plays no sound.
        /// </summary>
        public int JetpackLevel { get; set; }
        /// <summary>
        /// Accumulated in Update on every peer, not just the owner.
        /// </summary>
        public float lifeTime = 0f;

        private bool IsNoobie => kills < 1;

        private void OnValidate()
        {
            if (characterController == null)
            {
                characterController = GetComponent<CharacterController>();
            }
        }

        /// <summary>
        /// Snapshot of nick, kills and lifetime for the leaderboard, read at the moment of the
        /// call.
        /// </summary>
        public LiveRecordLeaderboard ToRecord()
        {
            return new LiveRecordLeaderboard()
            {
                nick = Nick.Value,
                kills = kills.Value,
                lifeTime = lifeTime
            };
        }

        private void Start()
        {
            // GiveHat depends on this lookup having found the hat child.
            partyHat = gameObject.FindChildByName("partyhat", true).gameObject;
        }

        public override void OnNetworkSpawn()
        {
            MonoSingleton<GameManager>.Singleton.RegistryPlayer(this);

            if (IsOwner)
            {
                // Each reference is turned into an action before it is enabled and before handlers
                // attach; OnNetworkDespawn undoes all three steps.
                moveAction = move.ToInputAction();
                rotateAction = look.ToInputAction();
                nextWeaponAction = nextWeapon.ToInputAction();
                previousWeaponAction = previousWeapon.ToInputAction();
                weaponFireAction = weaponFire.ToInputAction();
                weaponReloadAction = weaponReload.ToInputAction();
                jumpAction = jump.ToInputAction();

                moveAction.Enable();
                rotateAction.Enable();
                nextWeaponAction.Enable();
                previousWeaponAction.Enable();
                weaponFireAction.Enable();
                weaponReloadAction.Enable();
                jumpAction.Enable();
            
                nextWeaponAction.performed += SwitchToNextWeapon;
                previousWeaponAction.performed += SwitchToPreviousWeapon;
                weaponFireAction.performed += FireWeapon;
                weaponReloadAction.performed += ReloadWeapon;
            
                CursorController.LockCursor();

                // The nick goes to the server, which relays it to every client, so each peer's
                // copy of this player carries the same name.
                SendPlayerNickServerRpc(PanelNetwork.Singleton.GetPlayerNick);
                
                PanelGameplay.Singleton.SetPlayer(this);
                PanelGameplay.Singleton.Open(false, false);
                PanelGameOver.Singleton.Close(false, false);
            }
            else
            {
                // Remote copies lose their camera, so only the local player's camera renders on
                // this peer.
                Destroy(camera.gameObject);
            }

            if(IsServer)
            {
                // Server gives every newly spawned player one weapon pickup.
                OnPickupWeapon();
            }
        }
        
        [ServerRpc]
        [ServerProcess]
        private void SendPlayerNickServerRpc(string nick)
        {
            // Relay step: the server only forwards the nick to all clients.
            SendPlayerNickClientRpc(nick);
        }

        [ClientRpc]
        private void SendPlayerNickClientRpc(string nick)
        {
            Nick.Value = nick;
            // Renames the GameObject, so a nick of "Ala" gives "Player-Ala".
            name = $"Player-{Nick.Value}";
        }

        private void FireWeapon(InputAction.CallbackContext callbackContext)
        {
            // Uses CurrentEquip as an index into the weapons collection, so fire and reload act on
            // the selected weapon.
            equipment.weapons[equipment.CurrentEquip].Fire();
        }
        
        private void ReloadWeapon(InputAction.CallbackContext callbackContext)
        {
            equipment.weapons[equipment.CurrentEquip].Reload();
        }
        
        private void SwitchToPreviousWeapon(InputAction.CallbackContext callbackContext)
        {
            equipment.SwitchToPreviousWeapon();
        }
        
        private void SwitchToNextWeapon(InputAction.CallbackContext callbackContext)
        {
            equipment.SwitchToNextWeapon();
        }
        
        /// <summary>
        /// Mirrors OnNetworkSpawn for the owner. Handlers are removed from the same action
        /// instances created at spawn. Every peer removes the player from the game manager.
        /// </summary>
        public override void OnNetworkDespawn()
        {
            if (IsOwner)
            {
                moveAction?.Disable();
                rotateAction?.Disable();
                nextWeaponAction.Disable();
                previousWeaponAction.Disable();
                weaponFireAction.Disable();
                weaponReloadAction.Disable();
                jumpAction.Disable();
                
                CursorController.UnlockCursor();
                
                PanelGameplay.Singleton.Close(false, false);
                PanelGameOver.Singleton.Open(false, false);
                
                nextWeaponAction.performed -= SwitchToNextWeapon;
                previousWeaponAction.performed -= SwitchToPreviousWeapon;
                weaponFireAction.performed -= FireWeapon;
                weaponReloadAction.performed -= ReloadWeapon;
            }
            MonoSingleton<GameManager>.Singleton.RemovePlayer(this);
        }

        private void Update()
        {
            if (IsOwner)
            {
                // Input is read and applied only on the owning peer; remote copies skip movement
                // here.
                HandleMovementInput();
            
                HandleRotationInput();
            }

            if (IsOwner)
            {
                characterController.SimpleMove(Physics.gravity);
            }
            
            lifeTime += Time.deltaTime;
        }

        /// <summary>
        /// Passes old and new values so OnShieldChange can toggle the shield visual when the value
        /// crosses zero.
        /// </summary>
        public void IncreaseShield(float value)
        {
            var previousValue = Shield.Value;
            Shield.Value += value;
            OnShieldChange(previousValue, Shield.Value);
        }

        public void UpgradeJetpack()
        {
            // Any upgrade shows the jetpack model; each call raises the jump multiplier by one.
            jetpackVisualRepresentation.SetActive(true);
            JetpackLevel++;
        }

        public void GiveHat(bool given)
        {
            partyHat.SetActive(given);
        }
        
        /// <summary>
        /// Example: grounded, stick at (0,1), speed 5 gives 5 units per second along the player's
        /// local forward. Jumping with JetpackLevel 2 and jumpSpeed 8 sets the upward speed to 16,
        /// which then drops by 20 per second until landing.
        /// </summary>
        private void HandleMovementInput()
        {
            // Get input
            Vector2 moveValue = moveAction.ReadValue<Vector2>();
        
            // Apply input to move direction, keeping the y direction the same
            if (moveValue == Vector2.zero)
            {
                // With no input the horizontal speed is zeroed but the vertical speed is kept, so
                // releasing the stick mid-air stops drifting without cancelling a fall.
                moveDirection = new Vector3(0f, moveDirection.y, 0f);
            }
            
            if(characterController.isGrounded)
            {
                var direction = new Vector3(moveValue.x, 0, moveValue.y);
            
                direction = transform.TransformDirection(direction);
                direction *=  speed;

                moveDirection = direction;
            
                // Only checked while grounded, so a press in mid-air does nothing.
                if (jumpAction.WasPressedThisFrame())
                {
                    // Use JetpackLevel in jump
                    moveDirection.y = jumpSpeed * JetpackLevel;
                    
                    if (JetpackLevel > 0) {
                        audioPlayer.clip = jumpClip;
                        audioPlayer.Play();
                    }
                }
            }

            // Gravity is subtracted on every frame, grounded ones too; a grounded frame rebuilds
            // moveDirection with y at 0 before this line.
            moveDirection.y -= gravity * Time.deltaTime;

            characterController.Move(moveDirection * Time.deltaTime);
        }

        private void HandleRotationInput()
        {
            // Get input
            Vector2 rotateValue = rotateAction.ReadValue<Vector2>() * rotationSpeed;

            transform.Rotate(0, rotateValue.x, 0);
        }

        [ServerProcess]
        public void OnPickup()
        {
            // Even split: a value below 50 out of 0 to 100 gives a weapon, otherwise a powerup.
            if (Random.Range(0f, 100f) < 50f)
            {
                Debug.Log("Pickup to: Weapon");
                OnPickupWeapon();
            }
            else
            {
                Debug.Log("Pickup to: Powerup");
                OnPickupPowerup();
            }
        }
        
        [ServerProcess]
        private void OnPickupPowerup()
        {
            // Level rises before the powerup is applied.
            OnLevelUp();
            equipment.PickUpPowerUp(this);
        }
        
        private void OnLevelUp()
        {
            level++;
        }
        
        [ServerProcess]
        private void OnPickupWeapon()
        {
            equipment.PickUpWeapon();
        }

        [ServerProcess]
        public void RemovePowerUp(Itemization.Powers.BasePower power)
        {
            equipment.RemovePower(power, this);
        }
        
        public void InstantKill(IDamageSource source)
        {
            // Ten times health plus shield leaves more than health even after shield and beginner
            // reduction. For example, health 100 and shield 20 give 1200; the shield takes 20, and
            // 1180 times 0.8 is 944.
            var damageValue = (Health.Value + Shield.Value) * 10;

            var damage = new DamageAction()
            {
                Source = source,
                Damage = damageValue
            };
            
            DealDamage(damage);
        }

        #region IDamageable

            public void DealDamage(DamageAction damage)
            {
                // Stays empty unless the source object has a WeaponType whose root carries a
                // Player, so environmental or blast damage credits no kill.
                var playerNameSource = string.Empty;
                if (damage.Source.DamageSourceObject.TryGetComponent(out WeaponType weapon) && weapon.transform.root.TryGetComponent(out Player attacker))
                {
                    playerNameSource = attacker.Nick;
                }

                // Only names and numbers cross the network, not the source object;
                // RequireOwnership is off, so any peer may damage any player.
                DealDamageServerRpc(damage.Source.DamageSourceName, damage.Damage, playerNameSource);
            }
            
            [ServerRpc(RequireOwnership = false)]
            [ServerProcess]
            void DealDamageServerRpc(string sourceDamageSourceName, float damageValue, string playerNameSource)
            {
                // Server relays to all clients, so each peer applies the same damage to its copy.
                DealDamageClientRpc(sourceDamageSourceName, damageValue, playerNameSource);
            }
            
            [ClientRpc]
            void DealDamageClientRpc(string sourceDamageSourceName, float damageValue, string playerNameSource)
            {
                // Shield absorbs first. With shield 30 and damage 50, the shield goes to 0 and 20
                // passes on; with damage 10, the shield becomes 20 and nothing passes.
                if (Shield.Value > 0)
                {
                    var oldShield = Shield.Value;
                    if (Shield.Value <= damageValue)
                    {
                        damageValue -= Shield.Value;
                        Shield.Value = 0;
                        
                        OnShieldChange(oldShield, 0);
                    }
                    else
                    {
                        Shield.Value = Shield.Value - damageValue;
                        damageValue = 0;
                    
                        OnShieldChange(oldShield, Shield.Value);
                    }
                }

            // Reduction applies only to the part that got past the shield.
            if (IsNoobie)
            {
                damageValue *= NoobieDamageTakenModifier;
            }

            Debug.Log($"o nie dostłem damage od {sourceDamageSourceName} zadał aż {damageValue}");

            Health.Value -= damageValue;
            
            // Everything below runs only when health reaches zero or less.
            if (!(Health.Value <= 0)) return;
            
            // Only the victim's owner peer asks for kill credit, so the killer is credited once,
            // not once per peer.
            if(!string.IsNullOrWhiteSpace(playerNameSource) && IsOwner)
                SendGetKillServerRpc(playerNameSource);
            
            // Death effects play on every peer; despawn is requested once, by the owner.
            OnDeath(sourceDamageSourceName);

            if (IsOwner)
            {
                SendDeathServerRpc();
            }
        }
        
        [ServerRpc]
        [ServerProcess]
        private void SendGetKillServerRpc(string playerNameSource)
        {
            // Matches by nick among live players; with no match nothing is credited, and with a
            // shared nick the first found gets it.
            Player player = MonoSingleton<GameManager>.Singleton.currentLivePlayers.Find(x => x.Nick == playerNameSource);

            if (player)
            {
                player.GiveKillClientRpc();
            }
        }

        [ClientRpc]
        private void GiveKillClientRpc()
        {
            // Sent on the killer's object, so all peers raise that player's count.
            kills.Value += 1;
        }
        
        private void OnDeath(string killingBlowSource)
        {
            Debug.Log($"Śmierć od {killingBlowSource}!");

            // Number of DeadManSwitch powers sets the blast size. For example, a count of 2 gives
            // visual scale 2, sweep radius 12 and damage 100 to each hit damageable.
            var count = equipment.CountPower(PowerType.DeadManSwitch);
            if (count > 0)
            {
                detonateOnDeathVisualRepresentation.transform.localScale = Vector3.one * count;
                detonateOnDeathVisualRepresentation.SetActive(true);
                // Unparented so the effect outlives the despawning player; it is destroyed after 5
                // seconds.
                detonateOnDeathVisualRepresentation.transform.parent = null;
                Destroy(detonateOnDeathVisualRepresentation, 5f);
                
                foreach (var cast in Physics.SphereCastAll(transform.position, 4 * (1 + count), Vector3.up))
                {
                    var damage = new DamageAction()
                    {
                        Damage = 40 + 30 * count,
                        Source = this
                    };
                    
                    // The blast spares the player whose death set it off. Every peer shows it, and
                    // only the owner's peer deals its damage, once.
                    if (IsOwner && cast.collider.TryGetComponent(out IDamageable damageable) && !ReferenceEquals(damageable, this))
                    {
                        damageable.DealDamage(damage);
                    }
                }
            }
            
        }

        #endregion
        
        private void OnShieldChange(float oldValue, float newValue)
        {
            Debug.Log($"Tarcza została uszkodzona. {oldValue} -> {newValue}");
            // Visual is toggled only when the shield goes to or from zero; changes between
            // positive values leave it as is.
            if (newValue == 0 || oldValue == 0)
            {
                shieldVisualRepresentation.SetActive(newValue > 0);
            }
        }
        
        [ServerRpc]
        [ServerProcess]
        private void SendDeathServerRpc()
        {
            // Despawning on the server triggers OnNetworkDespawn on every peer, which swaps the
            // HUD for the game over panel on the owner.
            NetworkObject.Despawn();
        }

        /// <summary>
        /// Nick is used as the damage source name in logs and kill credit.
        /// </summary>
        public string DamageSourceName => Nick;
        public GameObject DamageSourceObject => gameObject;
    }
}
