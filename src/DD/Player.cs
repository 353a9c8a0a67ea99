/*
 * Drives the player pawn from generated input actions: Update samples the move vector and fires
 * held attacks on a cooldown, while FixedUpdate turns the stored vector into Rigidbody2D velocity
 * and sets the animator flags. LastMoveValue and lastMoveDir are written in Update and read later
 * by FixedUpdate and PerformAttack. lastAttackTime is shared by OnAttack and Update so that
 * presses and held repeats obey one cooldown. Attacking can switch off player–enemy collisions,
 * and OnAttack release or OnDestroy must restore them. Room entry reframes the child camera, and
 * the remaining public methods forward values to the HUD.
 */
using UnityEngine.InputSystem;
using UnityEngine;
using PelraRix.Grid;
using System.Collections.Generic;
using DeepDarknessGame.Scripts.Enemies;


namespace DD
{
	/// <summary>
	/// Awake fetches this body with GetComponent, so the attribute guarantees it is there.
	/// </summary>
	[RequireComponent(typeof(Rigidbody2D))]
	public class Player : MonoBehaviour
	{
		[Header("Player Pawn settings")]
		[SerializeField]
		private float MoveSpeed = 0.5f;
		[SerializeField]
		private float MoveAcceleration = 0.25f;

        // 🎯 Refs
        private Rigidbody2D myRigidbody;
		private IA_Player myIAPlayer;

		private Camera myCamera;

		private Camera GridCamera;
		// ⚙️ Tweak
		[SerializeField] private float WalkStopThreshold = 0.01f; // sous ce mag, on considère l'arrêt

		
		
		[SerializeField] 
		private Animator myAnimator;
		[SerializeField]
		PlayerHUD MyPlayerHUD;

		[Header("Attack settings")]
		[SerializeField] private int attackDamage = 1;
		[SerializeField] private float attackRange = 0.8f;
		[SerializeField] private float attackCooldown = 0.3f;

		// État d'attaque et timers
		private bool IsAttacking = false;
		/// <summary>
		/// Far in the past, so the first attack press always passes the Time.time &gt;=
		/// lastAttackTime + attackCooldown check.
		/// </summary>
		private float lastAttackTime = -999f;
		/// <summary>
		/// Defaults to the right so an attack before any movement still aims somewhere.
		/// </summary>
		Vector2 lastMoveDir = Vector2.right; // 👈 dernière direction de déplacement

		// Pass-through handling
		[Header("Pass-through")] 
		[SerializeField] private bool passThroughEnemiesWhileAttacking = true;
		[SerializeField] private bool useLayerToggleForPassThrough = true;
		[SerializeField] private string playerLayerName = "Player";
		[SerializeField] private string enemyLayerName = "Enemy";
		private Collider2D _playerCollider;
		/// <summary>
		/// Records the exact pairs ignored in the fallback path, so re-enabling restores only those
		/// and a second EnablePassThrough skips them.
		/// </summary>
		private readonly HashSet<Collider2D> _ignoredEnemyColliders = new HashSet<Collider2D>();
		/// <summary>
		/// Stays -1 when layer toggling is off or NameToLayer finds no such name, which sends both
		/// pass-through methods to the pairwise fallback.
		/// </summary>
		private int _playerLayer = -1;
		private int _enemyLayer = -1;
		private bool bMapOpened;

		private DDRoom CurrentRoom;
		private float MaxHealthPoints = 100;
		private float HealthPoints;
		private Vector2 LastMoveValue;
		
		void Awake()
		{
			myRigidbody = GetComponent<Rigidbody2D>();
			myCamera = GetComponentInChildren<Camera>();
			// Looked up by name once, so a scene object called GridCamera must exist when Awake
			// runs.
			GridCamera = GameObject.Find("GridCamera").GetComponent<Camera>();
			_playerCollider = GetComponent<Collider2D>();
			if (useLayerToggleForPassThrough)
			{
				_playerLayer = LayerMask.NameToLayer(playerLayerName);
				_enemyLayer = LayerMask.NameToLayer(enemyLayerName);
			}
			MyPlayerHUD = GetComponentInChildren<PlayerHUD>();
			if (!MyPlayerHUD)
			{
				Debug.LogError("Can't found player hud, make sure it is in the scene.");
			}
			
			HealthPoints = MaxHealthPoints;
			MyPlayerHUD?.SetupHealthBar(HealthPoints, MaxHealthPoints);
			myIAPlayer = new IA_Player();
			// Performed/canceled pairs make these held states: the map shows only while the key is
			// down, and attacks repeat until release.
			myIAPlayer.Player.ToggleMap.performed += context => OnToggleMapKey(true);
			myIAPlayer.Player.ToggleMap.canceled += context => OnToggleMapKey(false);
			myIAPlayer.Player.Attack.performed += context => OnAttack(true);
			myIAPlayer.Player.Attack.canceled  += context => OnAttack(false);
			myIAPlayer.Player.UnlockRoom.performed += context => OnUnlockRoomKeyPressed();
			// The action value is scaled by 5, e.g. a reading of -1 removes 5 health.
			myIAPlayer.Player.ForceUpdateHealth.performed += context => UpdateHealthPoints(context.ReadValue<float>() * 5);

        }
		
		/// <summary>
		/// Unity runs Awake before OnEnable, so the input map already exists here.
		/// </summary>
		void OnEnable() => myIAPlayer?.Enable();
		void OnDisable() => myIAPlayer?.Disable();
		private void OnDestroy()
		{
			// Ensure collisions are restored if destroyed while attacking
			DisablePassThrough();
		}

		// 🕹️ Input continu, pas d'accumulation
		void Update()
		{
			if (myIAPlayer != null)
			{
				// Sampled every frame but applied only in FixedUpdate.
				LastMoveValue = myIAPlayer.Player.Move.ReadValue<Vector2>();

				// on mémorise la dernière vraie direction
				if (LastMoveValue.sqrMagnitude > 0.0001f)
				{
					lastMoveDir = LastMoveValue.normalized;

					// Exact equality means only pure left or right input flips the pawn; diagonals
					// keep the current facing.
					if (lastMoveDir == Vector2.left)
					{
						// regarde à gauche
						transform.rotation = Quaternion.Euler(0, 180, 0);
					}
					else if (lastMoveDir == Vector2.right)
					{
						// regarde à droite
						transform.rotation = Quaternion.Euler(0, 0, 0);
					}
				}
			}

			// 🔁 Attaque active (répétée avec cooldown)
			if (IsAttacking && Time.time >= lastAttackTime + attackCooldown)
			{
				// Stamped before attacking, so with a 0.3 cooldown an attack at 1.0 s allows the
				// next at 1.3 s or later.
				lastAttackTime = Time.time;
				PerformAttack();
			}
		}


		void FixedUpdate()
		{
			// With zero input OnMove is not called, so the Rigidbody2D keeps whatever velocity it
			// has.
			if (LastMoveValue != Vector2.zero)
			{
				OnMove(LastMoveValue);
				myAnimator.SetBool("IsWalking", true);
			}

			if (LastMoveValue == Vector2.zero)
			{
				myAnimator.SetBool("IsWalking", false);
			}

			if (IsAttacking)
			{
				myAnimator.SetBool("IsAttack", true);
			}
			else
			{
				myAnimator.SetBool("IsAttack", false);
			}
		}

		public void SetupBossBarHUD(float hp, float maxHP)
		{
			MyPlayerHUD?.SetupBossBar(hp, maxHP);
		}
		
		public void HideBossBarHUD()
		{
			MyPlayerHUD?.HideBossBar();
		}

		/// <summary>
		/// Called when the character enter new room.
		/// </summary>
		/// <param name="NewRoom"></param>
		public void OnEnterToRoom(DDRoom NewRoom)
		{
			// 👇 Règle le zoom (vue 2D)
			myCamera.orthographicSize = NewRoom.GetRoomArea().width * 0.5f;

			// 👇 Centre la caméra sur le milieu de la nouvelle salle
			myCamera.transform.position = new Vector3(
				NewRoom.GetRoomArea().center.x,
				NewRoom.GetRoomArea().center.y,
				-1.0f // Z constant pour 2D
			);

			// Parenting keeps the world position just set, so the camera moves with the room
			// afterwards.
			myCamera.transform.SetParent(NewRoom.transform, true);
			// The room is told before CurrentRoom changes, so CurrentRoom still holds the previous
			// room during that call.
			NewRoom.OnPlayerEnterInRoom(this);
			
			CurrentRoom = NewRoom;
		}

		public void UpdateHealthPoints(float InDelta)
		{
			// Kept within 0..MaxHealthPoints, e.g. 98 + 5 gives 100 and 3 - 5 gives 0.
			HealthPoints = Mathf.Clamp(HealthPoints + InDelta, 0, MaxHealthPoints);
			MyPlayerHUD.UpdateHealthBar(HealthPoints);
		}
		
		public void UpdateBossBarHUD(float InHealthPoints)
		{
			MyPlayerHUD?.UpdateBossBar(InHealthPoints);
		}

		public void UpdateStageHUD(int InStage)
		{
			MyPlayerHUD?.UpdateStage(InStage);
		}
		public void UpdateMessageHUD(string InMessage, float Duration)
		{
			MyPlayerHUD?.UpdateMessage(InMessage, Duration);
		}
		
		void OnMove(Vector2 moveValue)
		{
			// Velocity eases toward the target: input (1,0) at speed 0.5 targets (0.5,0), and with
			// acceleration 0.25 and a 0.02 s step the Lerp factor is 0.005, so from rest the first
			// step reaches 0.0025.
			moveValue *= MoveSpeed;

			// Interpole entre l’ancienne vélocité et la cible (acceleration affecte responsiveness)
			moveValue = Vector2.Lerp(
				myRigidbody.linearVelocity,
				moveValue,
				MoveAcceleration * Time.fixedDeltaTime
			);

			// Applique la vé­locité calculée au Rigidbody2D
			myRigidbody.linearVelocity = moveValue;
		}

		void OnToggleMapKey(bool value)
		{
			bMapOpened = value;
			if (bMapOpened)
			{
				// Only one camera renders at a time, and the HUD is hidden while the grid view is
				// shown.
				myCamera.enabled = false;
				GridCamera.enabled = true;
				MyPlayerHUD.gameObject.SetActive(false);
			}
			else
			{
				myCamera.enabled = true;
				GridCamera.enabled = false;
				MyPlayerHUD.gameObject.SetActive(true);
			}
		}

		void OnAttack(bool value)
		{
			IsAttacking = value;

			if (IsAttacking)
			{
				if (passThroughEnemiesWhileAttacking)
				{
					EnablePassThrough();
				}
				// A fresh press still honours the cooldown, so tapping cannot attack faster than a
				// held button.
				if (Time.time >= lastAttackTime + attackCooldown)
				{
					lastAttackTime = Time.time;
					PerformAttack();
					Debug.Log("Attack performed (initial)");
				}
			}
			else
			{
				if (passThroughEnemiesWhileAttacking)
				{
					DisablePassThrough();
				}
			}
		}

		// Enable ignoring collisions with enemies while attacking
		void EnablePassThrough()
		{
			if (_playerCollider == null) return;

			// Prefer layer-based approach if configured
			if (useLayerToggleForPassThrough && _playerLayer >= 0 && _enemyLayer >= 0)
			{
				// Layer-wide, so every collider on the two layers stops colliding, not just this
				// player.
				Physics2D.IgnoreLayerCollision(_playerLayer, _enemyLayer, true);
				return;
			}

			// Fallback: toggle collision ignore pairwise
			var enemies = UnityEngine.Object.FindObjectsByType<EnemyActor>(FindObjectsSortMode.None);
			// Covers only enemies present at the moment of the press; enemies spawned later still
			// collide.
			foreach (var enemy in enemies)
			{
				var cols = enemy.GetComponentsInChildren<Collider2D>(true);
				foreach (var col in cols)
				{
					if (col == null) continue;
					if (_ignoredEnemyColliders.Contains(col)) continue;
					Physics2D.IgnoreCollision(_playerCollider, col, true);
					_ignoredEnemyColliders.Add(col);
				}
			}
		}

		// Disable ignoring collisions with enemies when attack ends
		void DisablePassThrough()
		{
			// Also called from OnDestroy, so collisions come back even if the pawn is destroyed
			// mid-attack.
			if (_playerCollider == null) return;

			if (useLayerToggleForPassThrough && _playerLayer >= 0 && _enemyLayer >= 0)
			{
				Physics2D.IgnoreLayerCollision(_playerLayer, _enemyLayer, false);
				return;
			}

			// Fallback: re-enable pairwise collisions
			foreach (var col in _ignoredEnemyColliders)
			{
				if (col != null)
				{
					Physics2D.IgnoreCollision(_playerCollider, col, false);
				}
			}
			// Emptied so the next attack starts tracking afresh.
			_ignoredEnemyColliders.Clear();
		}

		/// <summary>
		/// Effectue l'attaque : inflige des dégâts aux ennemis dans une zone devant le joueur.
		/// </summary>
		void PerformAttack()
{
	// 1) On centre la zone légèrement DEVANT le joueur selon la dernière direction regardée
	Vector3 center = transform.position + (Vector3)(lastMoveDir.normalized * (attackRange * 0.6f));

	// 2) Rayon global de recherche
	float radius = attackRange;

	// 3) Récup cibles
	Collider2D[] cols = Physics2D.OverlapCircleAll(center, radius);
	// The circle sits 0.6 × range ahead of the last move direction, e.g. range 0.8 puts its centre
	// 0.48 units ahead with radius 0.8.
	if (cols == null || cols.Length == 0)
	{
		return;
	}

	// 4) Applique les dégâts
	for (int i = 0; i < cols.Length; i++)
	{
		Collider2D col = cols[i];
		if (col == null) continue;

		// Each overlapping collider is handled separately, so an enemy with several colliders in
		// the circle takes damage once per collider; Mathf.Max keeps each hit at 1 or more.
		EnemyActor enemy = col.GetComponent<EnemyActor>();
		if (enemy != null)
		{
			enemy.TakeDamage(Mathf.Max(1, attackDamage));
		}
	}
}
		private void OnUnlockRoomKeyPressed()
		{
			// Acts on the room most recently passed to OnEnterToRoom.
			CurrentRoom.UnlockRoom();
		}

	}
}
