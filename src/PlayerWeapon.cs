using UnityEngine;
using UnityEngine.InputSystem;

/// <summary>
/// Aims at the mouse and pushes the player away from the shot direction.
/// </summary>
public class PlayerWeapon : MonoBehaviour
{
	public bool Active;
	[SerializeField] private float KickbackForce = 10f;
	[SerializeField] private float Cooldown = 1f;
	[SerializeField] private SimpleSpriteAnimator Animator;
	[SerializeField] private SpriteRenderer Sprite;

	[SerializeField] private InputAction Fire;

	private PlayerController _playerController;
	private Rigidbody2D _rigidBody;

	float _coolDown;

	void OnEnable()
	{
		Fire.Enable();
		Fire.performed += DoFire;
	}
	void OnDisable ()
	{
		Fire.Disable();
		Fire.performed -= DoFire;
	}
	void Awake()
	{
		_playerController = GetComponentInParent<PlayerController>();
		_rigidBody = GetComponentInParent<Rigidbody2D>();
		Active = false;
	}

	void DoFire(InputAction.CallbackContext obj)
	{
		if (!Active)
		{
			return;
		}

		if (_coolDown > 0f)
		{
			return;
		}
		//if player is swimming, kick back opposite to direction
		Animator.Play("Fire",false, 1, true);
		Animator.Refresh(1, false);
		// Adds rather than assigns, so leftover negative cooldown shortens the next wait.
		_coolDown += Cooldown;

		if (_playerController.IsSwimming)
		{
			// In water the whole velocity is replaced by the kickback.
			_rigidBody.velocity = -transform.right * KickbackForce;
			return;
		}

		//if player is on the ground, kick back away from cursor

		float x = -transform.right.x;
		float y = -transform.right.y;

		// On land the vertical part goes to the rigidbody, while the horizontal part must go
		// through the controller, which would otherwise overwrite velocity.x next physics step.
		_rigidBody.velocity = new Vector2(0f, y * KickbackForce);
		_playerController._horizontalVelocity = x * KickbackForce;

	}

	void Update()
	{
		//cache current position
		if (_coolDown > 0f)
		{
			// Cooldown runs down even while inactive.
			_coolDown -= Time.deltaTime;
		}
		if (!Active) { return; }


		Vector2 currentPosition = transform.position;
		//convert mouse position from screen space to world space relative to player
		Vector2 direction = (Vector2)Camera.main.ScreenToWorldPoint(Mouse.current.position.ReadValue()) - currentPosition;
		//calculate angle player should rotate in
		float angle = Mathf.Rad2Deg * Mathf.Atan2(direction.y, direction.x);
		// The weapon's right axis points at the cursor, which DoFire uses for kickback.
		transform.rotation = Quaternion.AngleAxis(angle, Vector3.forward);

		//flip sprite bases on marker direction
		if (direction.x < 0f) { Sprite.flipY = true; }
		if (direction.x > 0f) { Sprite.flipY = false; }
	}
}
