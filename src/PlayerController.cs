/*
 * Physics-driven player controller with two modes, chosen each physics step by the Water and
 * Ground probes: swimming, which uses forces and drag, and platforming. Platforming sets the
 * horizontal velocity directly and applies its own gravity, jump boost and ledge help. Input
 * actions feed jump start and release through callbacks, while movement is polled each step. Game
 * start and end events toggle Active on this controller and on the child weapon.
 */
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

public class PlayerController : MonoBehaviour
{
	/// <summary>
	/// Gates all of FixedUpdate; Awake and the game-end event set it false, and game start sets it
	/// true.
	/// </summary>
	public bool Active = false;

	[Header("Input")]
	public InputAction Move;
	public InputAction Jump;

	[Header("Movement")]
	public float Gravity = 10f;
	[Tooltip("How quickly player accelerates from idle")]
	public float Acceleration = 6f;
	[Tooltip("How quickly player deccelerates into idle or to change direction")]
	public float Decceleration = 6f;
	[Tooltip("Max horizontal speed")]
	public float MovementSpeed = 6f;
	[Tooltip("Minimum speed under which velocity get set to 0")]
	public float StopThreshold = 0.01f;
	[Header("Jumping")]
	[Tooltip("Minimum height the player will jump with no additional force applied")]
	public float JumpHeight = 4f;
	[Tooltip("How much upwards force can player additionaly add while jumping to reach higher")]
	public float JumpForce = 1f;
	[Tooltip("For how long in seconds can player add additional upwards force while jumping")]
	public float JumpLength = 1f;
	[Tooltip("Delay between jumps")]
	public float JumpDelay = 0.3f;
	[Tooltip("How much assistance upward force player gets on ledges")]
	public float LedgeClimbForce = 10f;

	[Header("Swimming")]
	public float SwimmingGravity = 4f;
	[Tooltip("Max swimming speed")]
	public float SwimmingSpeed = 4f;
	[Tooltip("Additional push the player receives when leaving water while moving upwards")]
	public float SwimmingJumpForce = 5f;
	public float SwimmingDrag = 4f;

	[Tooltip("How quickly player turns while swimming")]
	[Range(0.01f, 1f)]
	public float SwimRotationSpeed = 0.2f;

	[Tooltip("How quickly player returns to stand upright")]
	[Range(0.01f, 1f)]
	public float StandRotationSpeed = 0.1f;

	[Header("Checks")]
	public ObstacleCheck Ground;
	public ObstacleCheck Left;
	public ObstacleCheck Right;
	public ObstacleCheck Top;
	public ObstacleCheck Water;
	public ObstacleCheck LeftLedge;
	public ObstacleCheck RightLedge;

	[Header("Debug")]
	[SerializeField] private InputAction Restart;

	[Header("Visuals")]
	public SpriteRenderer Sprite;
	public SimpleSpriteAnimator Animator;

	float _timeSinceJump;
	bool _jumping;

	bool _wasSwimmingLastFrame;

	/// <summary>
	/// Public because PlayerWeapon writes kickback into it. HandleMovement copies this value into
	/// the rigidbody each step, so any x velocity written straight to the rigidbody would be
	/// overwritten.
	/// </summary>
	public float _horizontalVelocity;
	float _rotation;
	float _rotationVelocity;

	Rigidbody2D _rigidbody;
	BulletCollider2D _platformerCollider;
	CircleCollider2D _swimCollider;

	PlayerWeapon _weapon;

	/// <summary>
	/// Ground contact takes priority over water, so standing on a floor inside water still uses
	/// platforming.
	/// </summary>
	public bool IsSwimming => Water.IsHit && !Ground.IsHit;
	public bool Grounded => Ground.IsHit;
	public bool Landed => Ground.HitNow;

	void OnEnable()
	{
		Move.Enable();
		Jump.Enable();
		Restart.Enable();

		// Press starts a jump and release cuts the held boost short, which gives variable jump
		// height.
		Jump.started += BeginJump;
		Jump.canceled += EndJump;
		Restart.performed += RestartLevel;

		GameEvents.OnLevelShift += OnLevelShift;
		GameEvents.OnGameStart += EnableControls;
		GameEvents.OnGameEnd += DisableControls;
	}

	void OnDisable()
	{
		Move.Disable();
		Jump.Disable();
		Restart.Disable();

		Jump.started -= BeginJump;
		Jump.canceled -= EndJump;
		Restart.performed -= RestartLevel;

		GameEvents.OnLevelShift -= OnLevelShift;
		GameEvents.OnGameStart -= EnableControls;
		GameEvents.OnGameEnd -= DisableControls;
	}

	void OnLevelShift(Vector2Int offset)
	{
		// Follows the level when it is moved by a whole-unit offset; z is left unchanged.
		transform.position += (Vector3Int)offset;
	}

	void EnableControls()
	{
		// Also switches the weapon found in Awake, so aiming and firing follow the same game
		// state.
		Active = _weapon.Active = true;
	}

	void DisableControls()
	{
		Active = _weapon.Active = false;
	}

	void RestartLevel(InputAction.CallbackContext obj)
	{
		// Restart works only in the editor or in development builds.
		if (Application.isEditor || Debug.isDebugBuild)
		{
			SceneManager.LoadScene(SceneManager.GetActiveScene().buildIndex);
		}
	}

	void Awake()
	{
		_rigidbody = GetComponent<Rigidbody2D>();
		// Gravity is applied by ApplyGravity and SwimmingGravity, so the rigidbody's own gravity
		// would be counted twice.
		if (_rigidbody.gravityScale != 0f)
		{
			Debug.LogWarning("Player's rigidbody still has gravity turned on. This will mess with the controller", this);
		}

		_swimCollider = GetComponentInChildren<CircleCollider2D>(true);
		_platformerCollider = GetComponentInChildren<BulletCollider2D>(true);
		_weapon = GetComponentInChildren<PlayerWeapon>();

		Active = false;
	}

	void FixedUpdate()
	{
		if (!Active)
		{
			return;
		}

		// Mode changes are found by comparing against the previous step, so StartSwimming and
		// StopSwimming each run once per transition.
		if (!_wasSwimmingLastFrame && IsSwimming)
		{
			StartSwimming();
		}

		if (_wasSwimmingLastFrame && !IsSwimming)
		{
			StopSwimming();
		}

		_wasSwimmingLastFrame = IsSwimming;

		if (IsSwimming)
		{
			HandleSwimming();
		}
		else
		{
			HandlePlatforming();
		}
	}

	void StartSwimming()
	{
		_jumping = false;
		// Drag provides the water resistance. The stored platforming speed is cleared so it cannot
		// come back on exit.
		_rigidbody.drag = SwimmingDrag;
		_horizontalVelocity = 0f;
		_platformerCollider.enabled = false;
		_swimCollider.enabled = true;
	}

	void StopSwimming()
	{
		_rigidbody.drag = 0f;
		// Leaving water carries the rigidbody's current x speed into platforming, so the player
		// does not stop dead.
		_horizontalVelocity = _rigidbody.velocity.x;

		// Holding jump while leaving water sets the upward speed to SwimmingJumpForce, for example
		// 5 units per second, replacing any smaller or larger y speed.
		if (Jump.ReadValue<float>() > 0f)
		{
			Vector3 velocity = _rigidbody.velocity;
			velocity.y = SwimmingJumpForce;
			_rigidbody.velocity = velocity;
		}

		_platformerCollider.enabled = true;
		_swimCollider.enabled = false;
	}

	void HandleSwimming()
	{

		float xInput = Move.ReadValue<float>();
		float yInput = Jump.ReadValue<float>();

		// Normalising keeps diagonal input from swimming faster: (1, 1) becomes about (0.707,
		// 0.707).
		Vector2 direction = new Vector2(xInput, yInput).normalized;

		_rigidbody.AddForce(direction * SwimmingSpeed);

		// The player sinks only while not pressing up.
		if (yInput == 0f)
		{
			_rigidbody.AddForce(Vector2.down * SwimmingGravity);
		}

		UpdateVisuals();
	}

	/// <summary>
	/// Order matters. Movement writes the x velocity, jump adds its boost, ledge help and ceiling
	/// checks adjust the boost, and gravity comes last.
	/// </summary>
	void HandlePlatforming()
	{
		HandleMovement();
		HandleJump();
		HandleLedgeClimb();
		HandleCeiling();
		ApplyGravity();
	}

	void HandleLedgeClimb()
	{
		// A wall probe touching while the ledge probe above it is clear means the top of the wall
		// is close, so the player gets pushed up over it.
		if ((Left.IsHit && !LeftLedge.IsHit) ||
			(Right.IsHit && !RightLedge.IsHit))
		{
			_rigidbody.AddForce(Vector3.up * LedgeClimbForce);
			Debug.DrawRay(transform.position, Vector3.up, Color.green);
		}
	}

	void HandleCeiling()
	{
		// Bumping a ceiling ends the held boost so the player does not press against it.
		if (Top.IsHit && _jumping)
		{
			_jumping = false;
		}
	}

	void HandleMovement()
	{
		// Example: with Acceleration 6 and a 0.02 s physics step, each step adds 0.12. Reaching
		// MovementSpeed 6 from rest takes 50 steps, about one second. Pushing against the current
		// direction uses Decceleration instead.
		float moveInput = Move.ReadValue<float>();

		//if player is holding left or right buttons
		if (moveInput != 0f)
		{
			//get direction of movement
			float moveSign = Sign(moveInput);
			//get current direction
			float velocitySign = Sign(_horizontalVelocity);
			//find to which power of wait to accelerate with
			float acceleration = Mathf.Approximately(moveSign, velocitySign) || velocitySign == 0f
								? moveSign * Acceleration
								: moveSign * Decceleration;
			//add velocity based on find power
			_horizontalVelocity += acceleration * Time.fixedDeltaTime;

		}
		else
		{
			//cache current direction
			float sign = Sign(_horizontalVelocity);
			//slow down player depending on direction and time
			_horizontalVelocity -= sign * Decceleration * Time.fixedDeltaTime;

			//if directions flip, we need to stop since there is no inputs
			if (Sign(_horizontalVelocity) != sign)
			{
				_horizontalVelocity = 0f;
			}

		}

		//set max movement speed before hitting walls
		_horizontalVelocity = Mathf.Clamp(_horizontalVelocity, -MovementSpeed, MovementSpeed);
		//if velocity is too small, turn it to 0
		if (Mathf.Abs(_horizontalVelocity) < StopThreshold)
		{
			// Clears the tiny leftovers that acceleration steps can leave near zero.
			_horizontalVelocity = 0f;
		}

		//if player hit wall, make velocity 0
		if (Right.IsHit && _horizontalVelocity > 0f ||
			Left.IsHit && _horizontalVelocity < 0f)
		{
			// Moving into a touching wall is stopped here, while moving away from it is allowed.
			_horizontalVelocity = 0f;
		}

		// Only x is replaced; y is left to gravity, jumps and other forces.
		Vector3 velocity = _rigidbody.velocity;
		velocity.x = _horizontalVelocity;
		_rigidbody.velocity = velocity;

		UpdateVisuals();
	}

	/// <summary>
	/// Mathf.Sign returns 1 for zero, so this wrapper returns 0 instead. Without it, a stopped
	/// player would count as moving right and take Decceleration on every step.
	/// </summary>
	float Sign(float number)
	{
		if (number == 0f)
		{
			return 0f;
		}
		else
		{
			return Mathf.Sign(number);
		}
	}

	void UpdateVisuals()
	{
		//if player is swimming, attempt to rotate them in the direction they are swimmingm
		if (IsSwimming)
		{
			Vector2 velocity = _rigidbody.velocity;
			// Subtracting 90 degrees aligns the sprite's up axis with the velocity; moving
			// straight right gives -90.
			float angle = Mathf.Atan2(velocity.y, velocity.x) * Mathf.Rad2Deg - 90f;
			// SmoothDampAngle takes the short way around the 360-degree wrap. The speed field is
			// its smooth time in seconds, so smaller values turn faster.
			_rotation = Mathf.SmoothDampAngle(transform.eulerAngles.z, angle, ref _rotationVelocity, SwimRotationSpeed);
			Animator.Play("Swim");
			Animator.Refresh(1, false);
		}
		else
		{
			//otherwise return rotation to 0
			_rotation = Mathf.SmoothDampAngle(transform.eulerAngles.z, 0, ref _rotationVelocity, StandRotationSpeed);
			//if player is on the ground, play run animation
			if (Ground.IsHit)
			{
				Animator.Play("Run");
			}
			else
			{
				Animator.Play("Jump");
			}
			//freeze animation if player is not moving
			bool freezeAnimation = _rigidbody.velocity.sqrMagnitude < StopThreshold * StopThreshold;
			Animator.Refresh(1, freezeAnimation);
		}

		// Rotation goes through the rigidbody so physics and visuals agree.
		_rigidbody.rotation = _rotation;

		//flip sprite if player is turning around
		if (_rigidbody.velocity.x > 0f)
		{
			Sprite.flipX = false;
		}

		if (_rigidbody.velocity.x < 0f)
		{
			Sprite.flipX = true;
		}
	}

	void BeginJump(InputAction.CallbackContext context)
	{
		//if player is not hitting the ground, they can't initialize the jump
		if (context.ReadValue<float>() < 0f) { return; }
		if (!Ground.IsHit) { return; }
		// _timeSinceJump grows only during platforming steps, so time spent swimming does not
		// count toward this delay.
		if (_timeSinceJump <= JumpDelay) { return; }

		_jumping = true;
		_timeSinceJump = 0f;

		// v = sqrt(2gh): JumpHeight 4 and Gravity 10 give about 8.94 up. ApplyGravity adds Gravity
		// as a force, so the peak matches JumpHeight, before any boost, only when mass is 1 and
		// there is no drag.
		float force = Mathf.Sqrt(2f * JumpHeight * Gravity);
		Vector3 velocity = _rigidbody.velocity;
		velocity.y = force;
		_rigidbody.velocity = velocity;
	}

	void HandleJump()
	{
		//initial jumping force is handled in BeginJump method
		//this method if going to handle additional force applied while player is holding jump button

		_timeSinceJump += Time.deltaTime;

		// The boost can last at most JumpLength seconds after the jump started.
		if (_timeSinceJump > JumpLength)
		{
			_jumping = false;
		}

		if (!_jumping)
		{
			return;
		}

		// A steady force for as long as the button is held, adding height beyond the base jump.
		_rigidbody.AddForce(Vector2.up * JumpForce);
	}

	void EndJump(InputAction.CallbackContext context)
	{
		// Releasing the button ends the boost early; the base jump velocity is kept.
		_jumping = false;
	}

	void ApplyGravity()
	{
		_rigidbody.AddForce(Vector2.down * Gravity);
	}
}
