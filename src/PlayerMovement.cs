/*
 * Moves a player object in the XY plane from the sum of joystick events and WASD keys, or toward a
 * clicked point. Without a 3D Rigidbody it steps the transform each frame; with one it applies
 * force in FixedUpdate. Update resolves all input into currentMoveDirection, which FixedUpdate
 * then reads, and uses it to drive DOTween squash tweens, throttled footsteps and a throttled box
 * or sphere boundary test that respawns the player. The squash tweens share one bounceSequence
 * handle, and each new tween kills the one before it. Show/hide events stay subscribed for the
 * object's whole lifetime, while movement events are subscribed only while the component is
 * enabled.
 */
using DG.Tweening;
using UnityEngine;

public class PlayerMovement : Singleton<PlayerMovement>
{
    [SerializeField]
    [Header("玩家对象")]
    public GameObject playerObject;
    
    [SerializeField]
    private SpriteRenderer spriteRenderer;
    public SpriteRendererGroup spriteRendererGroup;
    
    [Header("移动设置")]
    [SerializeField]
    private float moveSpeed = 5f;
    [SerializeField]
    private bool enableWASD = true;
    
    [Header("3D移动设置")]
    [SerializeField]
    private float force3DMultiplier = 10f;
    [SerializeField]
    private float maxSpeed3D = 5f;

    [Header("Q弹效果")]
    [SerializeField]
    private bool enableBounceEffect = true;
    [SerializeField]
    private float squashAmount = 0.15f;
    [SerializeField]
    private float squashDuration = 0.1f;
    [SerializeField]
    private float stretchAmount = 0.1f;

    [Header("范围管理")]
    [SerializeField]
    private bool enableBoundaryCheck = true;
    
    [Header("盒形边界设置")]
    [SerializeField]
    private Vector3 boundaryCenter = Vector3.zero;
    [SerializeField]
    private Vector3 boundarySize = new Vector3(20f, 20f, 20f);
    
    [Header("球形边界设置")]
    [SerializeField]
    private Vector3 sphereCenter = Vector3.zero;
    [SerializeField]
    private float sphereRadius = 10f;
    
    [Header("传送设置")]
    [SerializeField]
    private Vector3 respawnPosition = Vector3.zero;
    [SerializeField]
    private bool useRespawnEffect = true;
    [SerializeField]
    private float respawnEffectDuration = 0.3f;
    [SerializeField]
    private bool stopVelocityOnRespawn = true;
    
    [Header("边界检测频率")]
    [SerializeField]
    private float boundaryCheckInterval = 0.1f;
    
    [SerializeField]
    private AudioClip footstepClip;
    [Header("音效设置")]
    [SerializeField]
    private bool enableFootstepSound = true;
    [SerializeField]
    private bool use3DFootstepSound = false;
    /// <summary>
    /// Minimum number of seconds between footsteps while moving. SetFootstepInterval clamps it to
    /// at least 0.1, but the inspector value is not clamped.
    /// </summary>
    [SerializeField]
    private float footstepInterval = 0.3f;

    [Header("点击移动")]
    [SerializeField]
    private float clickMoveStoppingDistance = 0.1f;
    /// <summary>
    /// Set only by RequestClickMove. It is cleared on arrival, on input above 0.1, and by blocking,
    /// hiding, respawning, switching physics mode or CancelClickMove.
    /// </summary>
    private bool isClickMoving;
    private Vector3 clickMoveTarget = Vector3.zero;
    
    private Vector2 joystickDirection = Vector2.zero;
    private Vector2 keyboardDirection = Vector2.zero;
    /// <summary>
    /// Resolved in Update with magnitude at most 1; FixedUpdate reads the value left by the last
    /// Update.
    /// </summary>
    private Vector2 currentMoveDirection = Vector2.zero;
    /// <summary>
    /// Updated only on moving frames, so a turn of more than 90° is measured against the last real
    /// heading.
    /// </summary>
    private Vector2 lastMoveDirection = Vector2.zero;
    
    /// <summary>
    /// Rest scale captured once; every squash and respawn tween scales visualObject back to this
    /// value.
    /// </summary>
    private Vector3 originalScale;
    private bool wasMoving = false;
    private Sequence bounceSequence;
    private bool isMovementBlocked = false;
    private bool isPlayerVisible = true;

    public enum BoundaryType
    {
        Box,
        Sphere
    }

    [SerializeField]
    private BoundaryType boundaryType = BoundaryType.Box;
    
    [SerializeField]
    private GameObject visualObject;
    
    private float lastBoundaryCheckTime;
    private float lastFootstepTime;

    protected override void Awake()
    {
        base.Awake();
        // Falls back to the component's own object, so the rest of the code can treat playerObject
        // as the moved body.
        if (playerObject == null)
        {
            playerObject = this.gameObject;
        }
        originalScale = visualObject != null ? visualObject.transform.localScale : playerObject.transform.localScale;
        // These handlers are removed only in OnDestroy, so they still fire while the component is
        // disabled. If playerObject is this object and OnHidePlayer deactivated it, the show event
        // can still reactivate it.
        MovementEventHandler.ShowPlayerEvent += this.OnShowPlayer;
        MovementEventHandler.HidePlayerEvent += this.OnHidePlayer;
    }

    private void OnEnable()
    {
        // Movement events are dropped while disabled; OnDisable removes them again.
        MovementEventHandler.PlayerMoveEvent += this.OnJoystickMove;
        MovementEventHandler.PlayerStopMoveEvent += this.OnJoystickStopMove;
    }

    private void OnDisable()
    {
        MovementEventHandler.PlayerMoveEvent -= this.OnJoystickMove;
        MovementEventHandler.PlayerStopMoveEvent -= this.OnJoystickStopMove;
        // Stops any running squash so the visual does not keep scaling while the component is off.
        bounceSequence?.Kill();
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        MovementEventHandler.ShowPlayerEvent -= this.OnShowPlayer;
        MovementEventHandler.HidePlayerEvent -= this.OnHidePlayer;
    }

    private void Update()
    {
        // The block state is polled every frame; FixedUpdate and the public queries reuse this
        // value.
        UpdateMovementBlockState();
        if (isMovementBlocked)
        {
            // On the first blocked frame after moving, all input and click movement is cleared and
            // one stop bounce plays. After that, wasMoving is false, so later blocked frames do
            // nothing more.
            if (wasMoving)
            {
                bounceSequence?.Kill();
            }
            currentMoveDirection = Vector2.zero;
            joystickDirection = Vector2.zero;
            keyboardDirection = Vector2.zero;
            if (wasMoving && enableBounceEffect)
            {
                PlayStopBounce();
            }
            wasMoving = false;
            isClickMoving = false;
            return;
        }

        if (enableWASD)
        {
            HandleKeyboardInput();
        }

        // Joystick and keyboard add together. For example, joystick (1,0) plus key W (0,1) gives
        // (1,1), which is normalised to about (0.707, 0.707).
        Vector2 finalDirection = joystickDirection + keyboardDirection;
        if (finalDirection.magnitude > 1)
        {
            finalDirection = finalDirection.normalized;
        }

        // Any real manual input overrides a pending click move.
        if (isClickMoving && finalDirection.magnitude > 0.1f)
        {
            isClickMoving = false;
        }

        // Whether a Rigidbody is present picks the mode. Click moves are steered only without one;
        // with one, the motion comes from forces in FixedUpdate.
        Rigidbody rb = GetComponent<Rigidbody>();
        bool hasRigidbody = rb != null;
        if (isClickMoving && !hasRigidbody && playerObject != null)
        {
            Vector3 pos = playerObject.transform.position;
            // Distance is measured on X and Y only, so depth never keeps a click move from
            // finishing.
            Vector2 toTarget = new Vector2(clickMoveTarget.x - pos.x, clickMoveTarget.y - pos.y);
            float dist = toTarget.magnitude;
            // For example, with a target 3 units to the right and a stopping distance of 0.1, the
            // direction stays (1,0) until the player is within 0.1.
            if (dist <= clickMoveStoppingDistance)
            {
                isClickMoving = false;
                currentMoveDirection = Vector2.zero;
            }
            else
            {
                currentMoveDirection = toTarget.normalized;
            }
        }
        else
        {
            currentMoveDirection = finalDirection;
        }

        if (currentMoveDirection.magnitude > 1)
        {
            currentMoveDirection = currentMoveDirection.normalized;
        }

        hasRigidbody = GetComponent<Rigidbody>() != null;
        // 0.1 is the dead zone used throughout for "moving", for flipping and for cancelling click
        // moves.
        bool isMoving = currentMoveDirection.magnitude > 0.1f;

        // Only the 2D step happens here; the 3D push comes from FixedUpdate using the same
        // currentMoveDirection.
        if (!hasRigidbody && isMoving)
        {
            MovePlayer2D(currentMoveDirection);
        }

        if (isMoving)
        {
            FlipSprite(currentMoveDirection);
            PlayFootstepSound();
            
            if (enableBounceEffect)
            {
                if (!wasMoving)
                {
                    PlayStartBounce();
                }
                else if (Vector2.Angle(lastMoveDirection, currentMoveDirection) > 90f)
                {
                    PlayDirectionChangeBounce();
                }
            }
            lastMoveDirection = currentMoveDirection;
        }
        else if (wasMoving && enableBounceEffect)
        {
            PlayStopBounce();
        }

        // Stored for edge detection, so start and stop bounces fire once per transition.
        wasMoving = isMoving;

        // Boundary checks run on idle frames too, but not while blocked, because the blocked path
        // returns before this point.
        CheckBoundary();
    }

    private void UpdateMovementBlockState()
    {
        if (SceneLayerManager.Instance != null)
        {
            isMovementBlocked = SceneLayerManager.Instance.IsMovementBlocked();
        }
        else
        {
            isMovementBlocked = false;
        }
    }

    private void FixedUpdate()
    {
        if (isMovementBlocked)
        {
            return;
        }

        Rigidbody rb = GetComponent<Rigidbody>();
        // No force is applied when idle, and the body's existing velocity is not cleared here.
        if (rb != null && currentMoveDirection.magnitude > 0.1f)
        {
            MovePlayer3D(currentMoveDirection, rb);
        }
    }

    private void HandleKeyboardInput()
    {
        // Rebuilt from scratch each frame, so releasing the keys zeroes it. Opposite keys cancel
        // out: W+S gives y = 0.
        keyboardDirection = Vector2.zero;

        if (Input.GetKey(KeyCode.W))
            keyboardDirection.y += 1;
        if (Input.GetKey(KeyCode.S))
            keyboardDirection.y -= 1;
        if (Input.GetKey(KeyCode.A))
            keyboardDirection.x -= 1;
        if (Input.GetKey(KeyCode.D))
            keyboardDirection.x += 1;

        // Diagonals such as W+D give (1,1) and are scaled to about (0.707, 0.707) so they are not
        // faster.
        if (keyboardDirection.magnitude > 1)
        {
            keyboardDirection = keyboardDirection.normalized;
        }

        if (keyboardDirection.magnitude > 0.1f && isClickMoving)
        {
            isClickMoving = false;
        }
    }

    private void MovePlayer2D(Vector2 direction)
    {
        if (playerObject == null) return;

        // Scaled by the frame time: at speed 5 and a 0.02 s frame, the player moves 0.1 units. Z
        // stays unchanged.
        Vector3 moveVector = new Vector3(direction.x, direction.y, 0) * moveSpeed * Time.deltaTime;
        playerObject.transform.position += moveVector;
    }

    private void MovePlayer3D(Vector2 direction, Rigidbody rb3D)
    {
        if (playerObject == null || rb3D == null) return;

        Vector3 moveVector3D = new Vector3(direction.x, direction.y, 0);
        // A continuous force is added every physics step, so speed builds up until the cap below
        // trims it.
        rb3D.AddForce(moveVector3D * moveSpeed * force3DMultiplier, ForceMode.Force);

        // Only X and Y are measured. If their combined speed exceeds maxSpeed3D, they are scaled
        // down and Z is kept.
        Vector3 currentVelocity = new Vector3(rb3D.velocity.x, rb3D.velocity.y, 0);
        if (currentVelocity.magnitude > maxSpeed3D)
        {
            currentVelocity = currentVelocity.normalized * maxSpeed3D;
            rb3D.velocity = new Vector3(currentVelocity.x, currentVelocity.y, rb3D.velocity.z);
        }
    }

    private void FlipSprite(Vector2 direction)
    {
        if (spriteRenderer == null) return;

        // Near-vertical motion keeps the current facing rather than snapping to the right.
        if (Mathf.Abs(direction.x) < 0.1f) return;

        bool shouldFlip = direction.x < 0;
        // A flip bounce plays only when the facing actually changes.
        if (spriteRenderer.flipX != shouldFlip)
        {
            spriteRenderer.flipX = shouldFlip;
            if (enableBounceEffect)
            {
                PlayFlipBounce();
            }
        }
    }

    private void PlayFootstepSound()
    {
        if (!enableFootstepSound) return;
        if (AudioManager.Instance == null) return;
        if (footstepClip == null) return;

        // Throttled by game time: with a 0.3 s interval at 60 fps, a step plays about every 18
        // frames.
        if (Time.time - lastFootstepTime >= footstepInterval)
        {
            lastFootstepTime = Time.time;

            if (use3DFootstepSound && playerObject != null)
            {
                AudioManager.Instance.PlaySoundByClip(footstepClip, playerObject.transform.position, playerObject.transform);
            }
            else
            {
                AudioManager.Instance.PlaySoundByClip(footstepClip);
            }
        }
    }

    public void SetFootstepClip(AudioClip clip)
    {
        footstepClip = clip;
    }

    public void SetFootstepInterval(float interval)
    {
        // Values below 0.1 are raised to 0.1, so 0.05 becomes 0.1.
        footstepInterval = Mathf.Max(0.1f, interval);
    }

    public void SetFootstepSoundEnabled(bool enabled)
    {
        enableFootstepSound = enabled;
    }

    public void SetUse3DFootstepSound(bool use3D)
    {
        use3DFootstepSound = use3D;
    }

    /// <summary>
    /// Ignores enableFootstepSound and the interval, and does not reset lastFootstepTime.
    /// </summary>
    public void PlayFootstepSoundOnce()
    {
        if (AudioManager.Instance == null) return;
        if (footstepClip == null) return;

        if (use3DFootstepSound && playerObject != null)
        {
            AudioManager.Instance.PlaySoundByClip(footstepClip, playerObject.transform.position, playerObject.transform);
        }
        else
        {
            AudioManager.Instance.PlaySoundByClip(footstepClip);
        }
    }

    private void CheckBoundary()
    {
        if (!enableBoundaryCheck) return;
        if (playerObject == null) return;
        // A hidden player is never respawned by the boundary check.
        if (!isPlayerVisible) return;

        // Tests at most once per boundaryCheckInterval, so a player can stay outside for up to
        // that long before respawning.
        if (Time.time - lastBoundaryCheckTime < boundaryCheckInterval) return;
        lastBoundaryCheckTime = Time.time;

        bool isOutOfBounds = false;

        switch (boundaryType)
        {
            case BoundaryType.Box:
                isOutOfBounds = IsOutOfBoxBoundary();
                break;
            case BoundaryType.Sphere:
                isOutOfBounds = IsOutOfSphereBoundary();
                break;
        }

        if (isOutOfBounds)
        {
            RespawnPlayer();
        }
    }

    private bool IsOutOfBoxBoundary()
    {
        Vector3 playerPos = playerObject.transform.position;
        // With the center at 0 and a size of 20, min is -10 and max is 10 on each axis. Z is
        // included, and an axis of size 0 puts any off-center position out of bounds.
        Vector3 min = boundaryCenter - boundarySize * 0.5f;
        Vector3 max = boundaryCenter + boundarySize * 0.5f;

        return playerPos.x < min.x || playerPos.x > max.x ||
               playerPos.y < min.y || playerPos.y > max.y ||
               playerPos.z < min.z || playerPos.z > max.z;
    }

    private bool IsOutOfSphereBoundary()
    {
        // The 3D distance includes Z, so depth counts toward the radius.
        float distance = Vector3.Distance(playerObject.transform.position, sphereCenter);
        return distance > sphereRadius;
    }

    private void RespawnPlayer()
    {
        if (playerObject == null) return;

        // Clears whichever body is attached, 3D or 2D, so the player does not keep drifting after
        // the teleport.
        if (stopVelocityOnRespawn)
        {
            Rigidbody rb = GetComponent<Rigidbody>();
            if (rb != null)
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
            }

            Rigidbody2D rb2D = GetComponent<Rigidbody2D>();
            if (rb2D != null)
            {
                rb2D.velocity = Vector2.zero;
                rb2D.angularVelocity = 0;
            }
        }

        // Held keys rebuild keyboardDirection next frame, but the joystick stays zero until the
        // next move event.
        currentMoveDirection = Vector2.zero;
        joystickDirection = Vector2.zero;
        keyboardDirection = Vector2.zero;
        isClickMoving = false;

        if (useRespawnEffect)
        {
            PlayRespawnEffect();
        }
        else
        {
            playerObject.transform.position = respawnPosition;
        }
    }

    private void PlayRespawnEffect()
    {
        // With no visual to animate, the teleport happens immediately.
        if (visualObject == null)
        {
            playerObject.transform.position = respawnPosition;
            return;
        }

        // The respawn tween scales the same transform as the squash tweens, so the squash is
        // killed first. The respawn sequence itself is not kept in a field.
        bounceSequence?.Kill();
        Sequence respawnSequence = DOTween.Sequence();

        // With a duration of 0.3, the visual shrinks for 0.12 s, the teleport happens while it is
        // at zero scale, and it regrows for 0.18 s.
        respawnSequence.Append(visualObject.transform.DOScale(Vector3.zero, respawnEffectDuration * 0.4f)
            .SetEase(Ease.InBack));
        respawnSequence.AppendCallback(() => {
            playerObject.transform.position = respawnPosition;
        });
        respawnSequence.Append(visualObject.transform.DOScale(originalScale, respawnEffectDuration * 0.6f)
            .SetEase(Ease.OutBack));
        // Runs on unscaled time, so the effect plays even when Time.timeScale is 0.
        respawnSequence.SetUpdate(true);
    }

    public void SetBoxBoundary(Vector3 center, Vector3 size)
    {
        // Switches the type; the sphere settings are kept and come back with SetSphereBoundary.
        boundaryType = BoundaryType.Box;
        boundaryCenter = center;
        boundarySize = size;
    }

    public void SetSphereBoundary(Vector3 center, float radius)
    {
        boundaryType = BoundaryType.Sphere;
        sphereCenter = center;
        sphereRadius = radius;
    }

    public void SetRespawnPosition(Vector3 position)
    {
        respawnPosition = position;
    }

    public void SetBoundaryCheckEnabled(bool enabled)
    {
        enableBoundaryCheck = enabled;
    }

    public void ManualRespawn()
    {
        RespawnPlayer();
    }

    public BoundaryType GetBoundaryType()
    {
        return boundaryType;
    }

    public float GetDistanceToBoundaryCenter()
    {
        if (playerObject == null) return 0;

        // This is the distance to the active center, not to the nearest box face.
        Vector3 center = boundaryType == BoundaryType.Box ? boundaryCenter : sphereCenter;
        return Vector3.Distance(playerObject.transform.position, center);
    }

    public bool IsWithinBoundary()
    {
        // Returns true whenever checks are disabled, whatever the position. It skips the
        // visibility and interval gates that CheckBoundary uses.
        if (!enableBoundaryCheck) return true;
        if (playerObject == null) return true;

        switch (boundaryType)
        {
            case BoundaryType.Box:
                return !IsOutOfBoxBoundary();
            case BoundaryType.Sphere:
                return !IsOutOfSphereBoundary();
        }

        return true;
    }

    /// <summary>
    /// DestroyImmediate removes components at once rather than at the end of the frame. The old 2D
    /// or 3D parts are gone before the new ones are added and before Update next checks for a
    /// Rigidbody.
    /// </summary>
    public void SwitchPhysicsMode(bool is3D)
    {
        bounceSequence?.Kill();
        isClickMoving = false;

        if (is3D)
        {
            var collider2D = GetComponent<BoxCollider2D>();
            if (collider2D != null)
            {
                DestroyImmediate(collider2D);
            }
            var rb2D = GetComponent<Rigidbody2D>();
            if (rb2D != null)
            {
                DestroyImmediate(rb2D);
            }

            var sphereCollider = GetComponent<SphereCollider>();
            if (sphereCollider == null)
            {
                sphereCollider = gameObject.AddComponent<SphereCollider>();
            }
            sphereCollider.radius = 0.48f;
            sphereCollider.center = new Vector3(0f, 0.5f, 0f);

            var rb3D = GetComponent<Rigidbody>();
            if (rb3D == null)
            {
                rb3D = gameObject.AddComponent<Rigidbody>();
            }
            rb3D.useGravity = true;
            // FreezeRotation stops the movement forces and collisions from tipping the body over.
            rb3D.constraints = RigidbodyConstraints.FreezeRotation;
            rb3D.mass = 1f;
            rb3D.interpolation = RigidbodyInterpolation.Interpolate;
            rb3D.collisionDetectionMode = CollisionDetectionMode.Continuous;
        }
        else
        {
            var sphereCollider = GetComponent<SphereCollider>();
            if (sphereCollider != null)
            {
                DestroyImmediate(sphereCollider);
            }
            var rb3D = GetComponent<Rigidbody>();
            if (rb3D != null)
            {
                DestroyImmediate(rb3D);
            }

            var box2D = GetComponent<BoxCollider2D>();
            if (box2D == null)
            {
                box2D = gameObject.AddComponent<BoxCollider2D>();
            }
            box2D.size = new Vector2(1.03f, 0.75f);
            box2D.offset = new Vector2(0f, 0f);
            // A kinematic body with a trigger collider is moved only by MovePlayer2D's transform
            // steps and gets no collision response.
            box2D.isTrigger = true;

            var rb2D = GetComponent<Rigidbody2D>();
            if (rb2D == null)
            {
                rb2D = gameObject.AddComponent<Rigidbody2D>();
            }
            rb2D.bodyType = RigidbodyType2D.Kinematic;
        }
    }

    private void PlayStartBounce()
    {
        if (visualObject == null) return;

        bounceSequence?.Kill();

        // The squash depends on the direction of travel, unlike the other bounces, which use fixed
        // shapes.
        Vector3 squashScale = GetSquashScale(currentMoveDirection);

        bounceSequence = DOTween.Sequence();
        // Each half takes squashDuration × 0.5, so the default 0.1 gives 0.05 s down and 0.05 s
        // back.
        bounceSequence.Append(visualObject.transform.DOScale(squashScale, squashDuration * 0.5f).SetEase(Ease.OutQuad));
        bounceSequence.Append(visualObject.transform.DOScale(originalScale, squashDuration * 0.5f).SetEase(Ease.OutBack));
        bounceSequence.SetUpdate(true);
    }

    private void PlayStopBounce()
    {
        if (visualObject == null) return;

        bounceSequence?.Kill();

        // A wider, shorter stop pose. With squashAmount 0.15, X is × 1.12 and Y is × 0.88.
        Vector3 stretchScale = new Vector3(
            originalScale.x * (1f + squashAmount * 0.8f),
            originalScale.y * (1f - squashAmount * 0.8f),
            originalScale.z
        );

        bounceSequence = DOTween.Sequence();
        bounceSequence.Append(visualObject.transform.DOScale(stretchScale, squashDuration * 0.4f).SetEase(Ease.OutQuad));
        bounceSequence.Append(visualObject.transform.DOScale(originalScale, squashDuration * 0.6f).SetEase(Ease.OutElastic));
        bounceSequence.SetUpdate(true);
    }

    private void PlayDirectionChangeBounce()
    {
        if (visualObject == null) return;

        bounceSequence?.Kill();

        // A light narrow-and-tall pose: 0.3 × 0.15 gives X × 0.955 and Y × 1.045.
        Vector3 quickScale = new Vector3(
            originalScale.x * (1f - squashAmount * 0.3f),
            originalScale.y * (1f + squashAmount * 0.3f),
            originalScale.z
        );

        bounceSequence = DOTween.Sequence();
        bounceSequence.Append(visualObject.transform.DOScale(quickScale, squashDuration * 0.3f).SetEase(Ease.OutQuad));
        bounceSequence.Append(visualObject.transform.DOScale(originalScale, squashDuration * 0.4f).SetEase(Ease.OutBack));
        bounceSequence.SetUpdate(true);
    }

    private void PlayFlipBounce()
    {
        if (visualObject == null) return;

        bounceSequence?.Kill();

        // A stronger pose than the turn bounce: 0.5 × 0.15 gives X × 0.925 and Y × 1.075.
        Vector3 flipScale = new Vector3(
            originalScale.x * (1f - squashAmount * 0.5f),
            originalScale.y * (1f + squashAmount * 0.5f),
            originalScale.z
        );

        bounceSequence = DOTween.Sequence();
        bounceSequence.Append(visualObject.transform.DOScale(flipScale, squashDuration * 0.35f).SetEase(Ease.OutQuad));
        bounceSequence.Append(visualObject.transform.DOScale(originalScale, squashDuration * 0.5f).SetEase(Ease.OutBack));
        bounceSequence.SetUpdate(true);
    }

    private Vector3 GetSquashScale(Vector2 direction)
    {
        float absX = Mathf.Abs(direction.x);
        float absY = Mathf.Abs(direction.y);

        // Moving right (1,0) with stretch 0.1 and squash 0.15 gives X × 1.1 and Y × 0.85. On a
        // diagonal (0.707, 0.707), both axes become about × 0.965.
        Vector3 scale = new Vector3(
            originalScale.x * (1f + stretchAmount * absX - squashAmount * absY),
            originalScale.y * (1f + stretchAmount * absY - squashAmount * absX),
            originalScale.z
        );

        return scale;
    }

    private void OnShowPlayer()
    {
        // Repeated show events are ignored; this guard and the one in OnHidePlayer make the
        // handlers idempotent.
        if (isPlayerVisible) return;

        isPlayerVisible = true;

        if (playerObject != null)
        {
            playerObject.SetActive(true);
        }
    }

    private void OnHidePlayer()
    {
        if (!isPlayerVisible) return;

        isPlayerVisible = false;

        bounceSequence?.Kill();
        
        // If playerObject is this object, deactivating it also disables the component and
        // unsubscribes its movement events.
        playerObject.SetActive(false);
        
        currentMoveDirection = Vector2.zero;
        joystickDirection = Vector2.zero;
        keyboardDirection = Vector2.zero;
        wasMoving = false;
        isClickMoving = false;
    }

    private void OnJoystickMove(Vector2 direction)
    {
        // The direction is stored only when allowed, but strong joystick input still cancels a
        // click move even while blocked or hidden.
        if (!isMovementBlocked && isPlayerVisible)
        {
            joystickDirection = direction;
        }
        if (direction.magnitude > 0.1f)
        {
            isClickMoving = false;
        }
    }

    private void OnJoystickStopMove()
    {
        joystickDirection = Vector2.zero;
    }

    public void SetPlayerPosition(Vector3 position)
    {
        // Moves the component's own object, which is not the same as playerObject when a different
        // one was assigned.
        this.gameObject.transform.position = position;
    }

    public void SetMoveSpeed(float speed)
    {
        moveSpeed = speed;
    }

    public float GetMoveSpeed()
    {
        return moveSpeed;
    }

    public bool IsPlayerMoving()
    {
        return !isMovementBlocked && isPlayerVisible && currentMoveDirection.magnitude > 0.1f;
    }

    public Vector2 GetMoveDirection()
    {
        return currentMoveDirection;
    }

    public void PlayCustomBounce(float intensity = 1f)
    {
        if (visualObject == null) return;

        bounceSequence?.Kill();

        // With originalScale 1, squashAmount 0.15 and intensity 2, the punch is 0.3. The tween is
        // not stored in bounceSequence, so later bounces do not kill it.
        Vector3 punchScale = originalScale * squashAmount * intensity;
        // Punches the scale with 5 vibrations and elasticity 0.5, on unscaled time.
        visualObject.transform.DOPunchScale(punchScale, squashDuration, 5, 0.5f).SetUpdate(true);
    }

    public bool IsMovementBlocked()
    {
        return isMovementBlocked;
    }

    public bool IsPlayerVisible()
    {
        return isPlayerVisible;
    }

    public void SetPlayerVisibility(bool visible)
    {
        // Applies the state directly with no guard, rather than raising the show/hide events that
        // OnShowPlayer and OnHidePlayer answer.
        isPlayerVisible = visible;
        
        if (playerObject != null)
        {
            playerObject.SetActive(visible);
        }

        if (!visible)
        {
            bounceSequence?.Kill();
            currentMoveDirection = Vector2.zero;
            joystickDirection = Vector2.zero;
            keyboardDirection = Vector2.zero;
            wasMoving = false;
            isClickMoving = false;
        }
    }

    public void ShowPlayer()
    {
        // Goes through the event; this component answers through its Awake subscription even while
        // disabled.
        MovementEventHandler.CallShowPlayerEvent();
    }

    public void HidePlayer()
    {
        MovementEventHandler.CallHidePlayerEvent();
    }

    /// <summary>
    /// 请求世界坐标点击移动（需启用点击移动设置；物理模式下仅方向移动，不自动走到目标点）
    /// </summary>
    public void RequestClickMove(Vector3 worldPosition)
    {
        // Each guard silently drops the request: a missing save system, click-to-move disabled,
        // blocked or hidden, physics mode, or no player object.
        if (SaveSystem.Instance == null || SaveSystem.Instance.playerSettings == null)
        {
            return;
        }
        if (!SaveSystem.Instance.playerSettings.enableClickToMove)
        {
            return;
        }
        if (isMovementBlocked || !isPlayerVisible)
        {
            return;
        }
        // Matches Update, which steers click moves only when there is no Rigidbody.
        if (GetComponent<Rigidbody>() != null)
        {
            return;
        }
        if (playerObject == null)
        {
            return;
        }

        // Flattened to the player's depth so only X and Y decide arrival.
        worldPosition.z = playerObject.transform.position.z;
        clickMoveTarget = worldPosition;
        isClickMoving = true;
        // Clears the stored input so a leftover joystick value cannot cancel the click on the next
        // frame. Held WASD keys still cancel it, because they are re-read each frame.
        joystickDirection = Vector2.zero;
        keyboardDirection = Vector2.zero;
        currentMoveDirection = Vector2.zero;
        bounceSequence?.Kill();
    }

    public void CancelClickMove()
    {
        isClickMoving = false;
    }

    public bool IsClickMoving()
    {
        return isClickMoving;
    }
}
