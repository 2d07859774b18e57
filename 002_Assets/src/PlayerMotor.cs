/*
 * Moves a runner character along a multi-line track and positions a camera behind it. Init must
 * run first, then SetCamera; ManualUpdate, called from outside with a time step, does nothing
 * until both are done. The input methods (Jump, MoveToLeftLine, MoveToRightLine, TurnLeft,
 * TurnRight) only set flags or ask the TrackFollower to switch or turn, and ManualUpdate consumes
 * them each frame. Each frame it applies death slowdown and swaps in a straight fallback track
 * when the follower has no way on. It moves the CharacterController along an analytic jump arc,
 * then runs the finish or missing-enemy camera and returns, or applies run, turn and line-switch
 * roll, jump pitch, eased camera height and explosion shake. Position, direction and velocity are
 * published to App.LStates.
 */
using UnityEngine;

/// <summary>
/// Init fetches both required components, so they must exist on the same object.
/// </summary>
[RequireComponent(typeof(PlayerAnimation))]
[RequireComponent(typeof(CharacterController))]
public class PlayerMotor : MonoBehaviour
{
    public float Speed;
    public float SwitchLineSpeed;
    public float Gravity;
    public float JumpVelocity;
    /// <summary>
    /// Speed given to m_playerHeight when SetGroundLevel changes the ground, so the camera's
    /// reference height eases instead of snapping.
    /// </summary>
    public float _PlayerChangeHeightSpeed;
    /// <summary>
    /// Fraction of the player's height above the eased ground added to camera height; at 0.5 a
    /// 2-unit jump lifts the camera 1 unit.
    /// </summary>
    public float _CameraHeightMultiplier;
    /// <summary>
    /// Camera pitch in degrees at full jump height, scaled by jumpValue in ManualUpdate.
    /// </summary>
    public float _CameraJumpPitch;
    public float _CameraLineSwitchRoll;
    public float _CharacterLineSwitchRoll;
    public float _CameraTurnRoll;
    public float _CharacterTurnRoll;
    /// <summary>
    /// Run roll amplitude in degrees, used with _CameraRunRollFreq as cycles per unit of game time.
    /// </summary>
    public float _CameraRunRoll;
    public float _CameraRunRollFreq;
    /// <summary>
    /// Seconds over which a forward death slows the runner to a stop; Awake raises values at or
    /// below zero to 0.01.
    /// </summary>
    public float _ForwardDieMoveTime;
    public Transform _WallDieCameraPoint;
    /// <summary>
    /// Seconds over which a death fades camera roll and pitch after a wall hit and blends to
    /// _WallDieCameraPoint; Awake raises values at or below zero to 0.01.
    /// </summary>
    public float _WallDieCameraTime;
    /// <summary>
    /// Seconds over which a pit death fades roll and jump pitch.
    /// </summary>
    public float _PitDieCameraTime;
    /// <summary>
    /// Shake length used by SetOnExplosion; the offset fades linearly to zero over it.
    /// </summary>
    public float _CameraExplosionShackingDuration = 0.3f;
    public Vector3 _CameraExplosionShackingFreq;
    public Vector3 _CameraExplosionShackingAmp;
    /// <summary>
    /// During forward and wall deaths its position recentres the CharacterController horizontally.
    /// </summary>
    public Transform _PelvicBone;

    private static readonly float FINISH_CHAR_ROTATION_SPEED = 90f;

    /// <summary>
    /// Last base camera position; during a death it stays put, or blends toward
    /// _WallDieCameraPoint, instead of following the player.
    /// </summary>
    private Vector3 m_cameraPos = Vector3.zero;

    void Awake()
    {
        // These clamps keep the later divisions by these times from dividing by zero.
        if (_ForwardDieMoveTime <= 0f)
        {
            _ForwardDieMoveTime = 0.01f;
        }

        if (_WallDieCameraTime <= 0f)
        {
            _WallDieCameraTime = 0.01f;
        }

        m_jumpTime = 0f;
        m_jumpStartVelocity = 0f;
        m_jumpGravity = Gravity;
        // Peak height of the default jump, v²/(2g): v=10, g=20 gives t=0.5 and
        // 10·0.5−20·0.25/2=2.5. ManualUpdate uses it to normalise jump pitch, and overridden jumps
        // don't change it.
        m_jumpHeight = CalculateJumpHeight(
            CalculateHalfJumpDuration(JumpVelocity, Gravity),
            JumpVelocity,
            Gravity);
        m_onGround = false;
        m_switchToLeftLine = false;
        m_leftTurn = false;
        m_doJump = false;
        m_cameraRollTime = 0f;
        m_cameraAnimationOnDeath = false;
        m_lastLineSwitchCamShift = Vector3.zero;
        m_doCamSwitchShift = false;
        // The finisher and the interpolators are built here, so Finish and ManualUpdate can use
        // them without null checks.
        m_trackFollower = new dr.TrackFollower();
        m_noWay = false;
        m_onFinish = false;
        m_trackFinisher = new dr.TrackFinisher();
        m_finishCameraRotation = new dr.SlerpQuaternion();
        m_finishCameraPosition = new dr.LerpVector3();
        m_finishCharRotation = new dr.SlerpQuaternion();
        m_missingEnemyCameraPostion = new dr.LerpVector3();
        m_onTurn = false;
        m_turnBegun = false;
        m_distanceMoved = 0f;
        m_dieType = DieType.None;
        m_dieTime = 0f;
        m_playerHeight = new dr.LerpFloat();
        m_groundLevel = 0f;
        m_cameraHeightShift = 0f;
        m_started = false;
    }

    /// <summary>
    /// True from a successful TurnLeft or TurnRight until ManualUpdate sees the follower leave the
    /// turn segment it entered.
    /// </summary>
    public bool OnTurn
    {
        get { return m_started && m_onTurn; }
    }

    public bool TurnBegun
    {
        get { return m_started && m_onTurn && m_turnBegun; }
    }

    /// <summary>
    /// False until Finish has run; after that it reports whether the finisher reached its end
    /// point.
    /// </summary>
    public bool Finished
    {
        get { return m_started && m_onFinish ? m_trackFinisher.FinishPointReached : false; }
    }

    public bool FinishCameraDone
    {
        get { return m_started && m_onFinish && m_finishCameraPosition.OnEnd; }
    }

    public bool missingEnemyCameraDone
    {
        get { return m_started && m_onMissingEnemy && m_missingEnemyCameraPostion.OnEnd; }
    }

    /// <summary>
    /// While noWay is set, this returns the temporary straight follower, not the real one.
    /// </summary>
    public dr.TrackFollower TrackFollower
    {
        get { return m_trackFollower; }
    }
    public Vector3 middleTrackPoint
    {
        get { return m_started ? m_trackFollower.currentMiddlePoint : Vector3.zero; }
    }
    public bool noWay
    {
        get { return m_noWay; }
    }
    public float distanceMoved
    {
        get { return m_distanceMoved; }
    }
    public float deathTime
    {
        get { return m_dieTime; }
    }
    public float groundLevel
    {
        get { return m_groundLevel; }
    }

    // Interface

    public void Init(
        dr.LevelTrackPoint startPoint,
        int startLine,
        int lineCount,
        float lineDistace,
        float turnDistance,
        dr.SectorManager sectorManager)
    {
        // Only the first call has any effect; later calls are ignored.
        if (m_started)
        {
            return;
        }

        m_characterController = gameObject.GetComponent<CharacterController>();
        m_playerAnimation = GetComponent<PlayerAnimation>();

        m_trackFollower.Reset(startPoint, startLine, lineCount, lineDistace, turnDistance);
        m_transform = transform;
        m_transform.position = m_trackFollower.CurrentPosition;
        m_sectorManager = sectorManager;

        // Identity and zero until SetCamera records the real camera offsets.
        m_toCamRot = Quaternion.identity;
        m_toCamPos = Vector3.zero;

        m_playerAnimation.Run_NoTarget();

        m_started = true;
    }

    public void SetMovedDistance(float distance)
    {
        m_distanceMoved = distance;
    }

    /// <summary>
    /// Needs Init first, because the offsets are measured against the player's current transform;
    /// with the player at y=0 and the camera at y=3, m_cameraHeightShift becomes 3.
    /// </summary>
    public void SetCamera(Camera camera, bool animateOnDeath)
    {
        if (!m_started || !camera)
        {
            return;
        }

        m_camera = camera.transform;
        m_cameraAnimationOnDeath = animateOnDeath;
        m_cameraPos = m_camera.position;
        m_groundLevel = m_transform.position.y;
        m_playerHeight.SetValue(m_groundLevel);
        m_cameraHeightShift = m_camera.position.y - m_groundLevel;
        // Stores the camera rotation in the player's local frame, so rot * m_toCamRot in
        // ManualUpdate rebuilds it for any heading.
        m_toCamRot = Quaternion.Inverse(m_transform.rotation) * m_camera.rotation;
        m_toCamPos = m_camera.position - m_transform.position;
    }

    /// <summary>
    /// The ground value is set at once while the eased height moves toward it, so camera height and
    /// jumpValue change smoothly.
    /// </summary>
    public void SetGroundLevel(float groundLevel)
    {
        m_groundLevel = groundLevel;
        m_playerHeight.SetTo(groundLevel, _PlayerChangeHeightSpeed);
    }

    /// <summary>
    /// Starts the finish sequence once; later calls, and calls with a null start point, are
    /// ignored.
    /// </summary>
    public void Finish(Vector3 cameraFinishPoint, dr.TrackPoint startCharPoint)
    {
        if (!m_started)
        {
            return;
        }

        if (m_onFinish || startCharPoint == null)
        {
            return;
        }

        // Starts from the given point's forwardPoint when there is one.
        m_trackFinisher = new dr.TrackFinisher();
        if (startCharPoint.forwardPoint != null)
        {
            startCharPoint = startCharPoint.forwardPoint;
        }
        m_trackFinisher.Init(m_transform.position, startCharPoint);

        m_finishCharRotation.ResetSpeed(
            m_transform.rotation,
            Quaternion.identity,
            FINISH_CHAR_ROTATION_SPEED);

        if (m_camera)
        {
            m_finishCameraPosition.Reset(
                m_camera.transform.position,
                cameraFinishPoint,
                3f);

            Vector3 dir = m_trackFinisher.FinishPointPosition - m_camera.transform.position;
            dir.Normalize();
            Quaternion lookRot = Quaternion.LookRotation(dir);
            // Stores the camera's rotation relative to looking at the finish point; ManualUpdate
            // multiplies the look rotation by this value as it slerps to identity, so the camera
            // ends up aimed straight at the finish point.
            Quaternion camToPlayerRot = Quaternion.Inverse(lookRot) * m_camera.transform.rotation;
            m_finishCameraRotation.Reset(
                camToPlayerRot,
                Quaternion.identity,
                3f);

            // Unparenting lets the finish code place the camera in world space without the
            // player's motion carrying it along.
            m_camera.transform.parent = null;
        }

        m_onFinish = true;
    }

    /// <summary>
    /// Moves the camera toward enemyPoint once; ManualUpdate advances it with real time and leaves
    /// the camera's rotation unchanged.
    /// </summary>
    public void MissingEnemy(Vector3 enemyPoint)
    {
        if (!m_started)
        {
            return;
        }

        if (m_onMissingEnemy)
        {
            return;
        }

        if (m_camera)
        {
            m_missingEnemyCameraPostion.Reset(
                m_camera.transform.position,
                enemyPoint,
                2f);

            m_camera.transform.parent = null;
        }

        m_onMissingEnemy = true;
    }

    /// <summary>
    /// Only the first death type sticks; later OnDie calls are ignored until nothing resets
    /// m_dieType.
    /// </summary>
    public void OnDie_Forward()
    {
        if (!m_started || m_dieType != DieType.None)
        {
            return;
        }

        m_dieType = DieType.Forward;
        m_dieTime = 0f;

        if (m_camera)
        {
            m_camera.transform.parent = null;
        }
    }

    public void OnDie_Wall()
    {
        if (!m_started || m_dieType != DieType.None)
        {
            return;
        }

        m_dieType = DieType.Wall;
        m_dieTime = 0f;

        if (m_camera)
        {
            m_camera.transform.parent = null;
        }
    }

    public void OnDie_Pit()
    {
        if (!m_started || m_dieType != DieType.None)
        {
            return;
        }

        m_dieType = DieType.Pit;
        m_dieTime = 0f;

        if (m_camera)
        {
            m_camera.transform.parent = null;
        }
    }

    /// <summary>
    /// Swaps back the follower saved when the straight fallback track was installed. If that
    /// follower still reports NoWay, the next ManualUpdate installs a new fallback.
    /// </summary>
    public void RestoreTrackFollower()
    {
        if (m_savedTrackFollower == null)
        {
            return;
        }

        m_trackFollower = m_savedTrackFollower;
        m_savedTrackFollower = null;
        m_noWay = false;
    }

    /// <summary>
    /// Pushes the death timer to the end of its fade, so speed or camera effects reach zero on the
    /// next update; pit deaths are left alone.
    /// </summary>
    public void StopDeathMove()
    {
        if (!m_started || m_dieType == DieType.None)
        {
            return;
        }

        switch (m_dieType)
        {
            case DieType.Forward:
                if (m_dieTime < _ForwardDieMoveTime)
                {
                    m_dieTime = _ForwardDieMoveTime;
                }
                break;
            case DieType.Wall:
                if (m_dieTime < _WallDieCameraTime)
                {
                    m_dieTime = _WallDieCameraTime;
                }
                break;
        }
    }

    /// <summary>
    /// The random phase makes each shake start at a different point of its sine waves; how long it
    /// lasts comes from _CameraExplosionShackingDuration.
    /// </summary>
    public void SetOnExplosion(float duration)
    {
        m_onExplosion = true;
        m_explosionTime = 0f;
        m_explosionPhase = 2f * Mathf.PI * dr.Rand.value;
    }

    /// <summary>
    /// Only records the request. ManualUpdate clears it on its next run even when the player is
    /// airborne, so an early press is dropped rather than buffered.
    /// </summary>
    public void Jump()
    {
        if (!m_started || m_onFinish || m_noWay)
        {
            return;
        }

        m_doJump = true;
    }

    /// <summary>
    /// Applies to the next jump that starts from the ground, then is cleared; it needs neither Init
    /// nor a started motor.
    /// </summary>
    public void OverrideJump(float jumpVelocity, float gravity)
    {
        m_jumpOverride = new JumpOverride();
        m_jumpOverride.jumpVelocity = jumpVelocity;
        m_jumpOverride.gravity = gravity;
    }

    /// <summary>
    /// A successful switch shifts the camera only off turn segments; during a turn the last shift
    /// fades with the turn phase.
    /// </summary>
    public void MoveToLeftLine()
    {
        if (!m_started || m_onFinish || m_noWay)
        {
            return;
        }

        if (!m_trackFollower.SwitchLine(true))
        {
            return;
        }
        m_switchToLeftLine = true;
        if (!m_trackFollower.OnTurnSegment)
        {
            m_doCamSwitchShift = true;
        }
    }

    public void MoveToRightLine()
    {
        if (!m_started || m_onFinish || m_noWay)
        {
            return;
        }

        if (!m_trackFollower.SwitchLine(false))
        {
            return;
        }
        m_switchToLeftLine = false;
        if (!m_trackFollower.OnTurnSegment)
        {
            m_doCamSwitchShift = true;
        }
    }

    /// <summary>
    /// Returns false when a turn is already in progress or the follower refuses it; the sector
    /// manager gets false for left turns and true for right turns.
    /// </summary>
    public bool TurnLeft()
    {
        if (!m_started || m_onTurn || m_onFinish || m_noWay)
        {
            return false;
        }

        if (!m_trackFollower.Turn(dr.TrackFollower.NextPointSelector.left))
        {
            return false;
        }
        if (m_sectorManager != null)
        {
            m_sectorManager.BeginTurn(false);
        }
        m_leftTurn = true;
        m_onTurn = true;
        m_turnBegun = false;
        return true;
    }

    public bool TurnRight()
    {
        if (!m_started || m_onTurn || m_onFinish || m_noWay)
        {
            return false;
        }

        if (!m_trackFollower.Turn(dr.TrackFollower.NextPointSelector.right))
        {
            return false;
        }
        if (m_sectorManager != null)
        {
            m_sectorManager.BeginTurn(true);
        }
        m_leftTurn = false;
        m_onTurn = true;
        m_turnBegun = false;
        return true;
    }

    /// <summary>
    /// Acts only during a line switch and rolls it back whichever side was touched; if the rollback
    /// fails, it only logs a warning.
    /// </summary>
    public void OnTouchWall(WallTouch touch)
    {
        if (!m_started || m_onFinish || m_noWay)
        {
            return;
        }

        if (!m_trackFollower.OnLineSwitch)
        {
            return;
        }

        switch (touch)
        {
            case WallTouch.Left:
                // try to rollback
                if (!m_trackFollower.RollbackLineSwitch(m_transform.position))
                {
                    Debug.LogWarning("can't rollback line switch");
                    return;
                }
                break;
            case WallTouch.Right:
                // try to rollback
                if (!m_trackFollower.RollbackLineSwitch(m_transform.position))
                {
                    Debug.LogWarning("can't rollback line switch");
                    return;
                }
                break;
        }
    }

    /// <summary>
    /// Needs both Init and SetCamera; the order of steps below matters because camera roll and
    /// pitch read the state that the movement step just updated.
    /// </summary>
    public void ManualUpdate(float dt)
    {
        if (!m_started || !m_camera)
        {
            return;
        }

        // speedMultiplier scales track speed, and mutliplierCamShif fades rolls and jump pitch;
        // both stay at 1 while alive.
        float speedMultiplier = 1f;
        float mutliplierCamShif = 1f;

        switch (m_dieType)
        {
            case DieType.Forward:
                m_dieTime += dt;
                // Example: with _ForwardDieMoveTime 0.5, after 0.25 s speed is halved, and Lerp
                // clamps it at 0 from 0.5 s on.
                speedMultiplier = Mathf.Lerp(1f, 0f, m_dieTime / _ForwardDieMoveTime);
                mutliplierCamShif = speedMultiplier;
                break;

            case DieType.Wall:
                // A wall death stops movement at once, while camera effects fade over
                // _WallDieCameraTime.
                speedMultiplier = 0f;
                m_dieTime += dt;
                mutliplierCamShif = Mathf.Lerp(1f, 0f, m_dieTime / _WallDieCameraTime);
                break;

            case DieType.Pit:
                m_dieTime += dt;
                // A pit death brings speed to zero after 1/1.6 = 0.625 s.
                speedMultiplier = Mathf.Lerp(1f, 0f, m_dieTime * 1.6f);
                mutliplierCamShif = Mathf.Lerp(1f, 0f, m_dieTime / _PitDieCameraTime);
                break;
        }

        // When the follower runs out of track while alive and not finishing, a one-line straight
        // track 100 units long is laid along the current direction. The real follower is kept for
        // RestoreTrackFollower.
        if (m_trackFollower.NoWay && !m_noWay && !m_onFinish && m_dieType == DieType.None)
        {
            dr.TrackFollower noWayTrackFollower = new dr.TrackFollower();

            dr.LevelTrackPoint noWayStartPoint = new dr.LevelTrackPoint("@noway", string.Empty);
            dr.LevelTrackPoint noWayEndPoint = new dr.LevelTrackPoint("@noway_end", string.Empty);
            noWayEndPoint.ResetLevelTrackPoint(
                m_trackFollower.CurrentPosition + m_trackFollower.CurrentDirection * 100f,
                null, null, null,
                "@noway_end",
                string.Empty);
            noWayStartPoint.ResetLevelTrackPoint(
                m_trackFollower.CurrentPosition, null,
                noWayEndPoint, null,
                "@noway",
                string.Empty);
            noWayTrackFollower.Reset(
                noWayStartPoint,
                0,
                1, 1f, 1f);

            m_savedTrackFollower = m_trackFollower;
            m_trackFollower = noWayTrackFollower;
            m_noWay = true;
        }

        // Counts distance at the scaled speed, so it stops growing once a death has brought speed
        // to zero.
        m_distanceMoved += dt * Speed * speedMultiplier;

        // update position
        Vector3 nextPos = m_onFinish
            ? m_trackFinisher.Move(dt, Speed * speedMultiplier)
            : m_trackFollower.Move(dt, Speed * speedMultiplier, SwitchLineSpeed * speedMultiplier);
        // Only the horizontal step comes from the track; the vertical part is built below from the
        // jump arc or a ground push.
        Vector3 delta = nextPos - m_transform.position;
        delta.y = 0f;

        // jump
        bool onGround = m_characterController.isGrounded;
        // A jump starts only from the ground. Under an override the animation factor is the
        // default half-duration over the new one: default 0.5 s and override 1 s give 0.5.
        if (m_doJump && m_dieType == DieType.None)
        {
            if (onGround)
            {
                m_jumpTime = 0f;
                float skipDuration = 1f;
                if (m_jumpOverride == null)
                {
                    m_jumpStartVelocity = JumpVelocity;
                    m_jumpGravity = Gravity;
                }
                else
                {
                    m_jumpStartVelocity = m_jumpOverride.jumpVelocity;
                    m_jumpGravity = m_jumpOverride.gravity;
                    m_jumpOverride = null;

                    skipDuration = CalculateHalfJumpDuration(JumpVelocity, Gravity)
                            / CalculateHalfJumpDuration(m_jumpStartVelocity, m_jumpGravity);
                }
                // Setting both flags to false keeps the transition block below from seeing a
                // change, so it doesn't reset the new start velocity.
                m_onGround = onGround = false;
                m_playerAnimation.Jump(skipDuration);
            }
            m_doJump = false;
        }

        // Leaving the ground without a jump, as when walking off an edge, starts a fall from zero
        // vertical speed; landing ends the jump animation.
        if (onGround != m_onGround)
        {
            if (!m_characterController.isGrounded)
            {
                m_jumpTime = 0f;
                m_jumpStartVelocity = 0f;
            }
            else
            {
                m_playerAnimation.EndJump();
            }
            m_onGround = onGround;
        }

        if (!m_onGround)
        {
            // The vertical step is the difference of arc heights at t+dt and t, so the path
            // follows the exact parabola at any frame rate.
            delta.y += CalculateJumpHeight(
                    m_jumpTime + dt,
                    m_jumpStartVelocity,
                    m_jumpGravity)
                - CalculateJumpHeight(
                    m_jumpTime,
                    m_jumpStartVelocity,
                    m_jumpGravity);
            m_jumpTime += dt;

            if (dt > 0f)
            {
                App.LStates.Player_Velocity = delta / dt;
            }

            // During a pit death, vertical motion stops once the player is more than 10 units
            // below the eased ground.
            if (m_dieType == DieType.Pit)
            {
                if (m_transform.position.y < m_playerHeight.value - 10f)
                {
                    delta.y = 0f;
                }
            }
        }
        else
        {
            if (dt > 0f)
            {
                App.LStates.Player_Velocity = delta / dt;
            }
            // A small downward push keeps the CharacterController touching the ground, so
            // isGrounded stays true on flat track.
            delta.y += -0.1f;
            m_jumpTime = 0f;
        }

        // Living and pit-death players use Move; forward and wall deaths use SimpleMove, which
        // drops the y part and applies gravity itself.
        if (m_dieType == DieType.None || m_dieType == DieType.Pit)
        {
            m_characterController.Move(delta);
        }
        else
        {
            if (_PelvicBone)
            {
                // Recentres the capsule under the pelvis bone horizontally while keeping its
                // height.
                Vector3 center = m_transform.worldToLocalMatrix.MultiplyPoint(_PelvicBone.position);
                center.y = m_characterController.center.y;
                m_characterController.center = center;
            }
            // Guards the division that turns the step into the velocity SimpleMove expects.
            float safeDt = dt > 0f ? dt : 0.001f;
            Vector3 velocity = delta / safeDt;
            m_characterController.SimpleMove(velocity);
        }

        // The finish sequence drives the camera and character itself and returns before the normal
        // camera code.
        if (m_onFinish && m_dieType == DieType.None)
        {
            // after FINISH

            // finish camera
            // position
            m_finishCameraPosition.Update(dt);
            m_camera.transform.position = m_finishCameraPosition.Value;

            // direction
            m_finishCameraRotation.Update(dt);
            // The camera looks from its eased position at the finish point, then the stored
            // relative rotation, slerping to identity, is applied on top.
            Vector3 finishDir = m_trackFinisher.FinishPointPosition - m_finishCameraPosition.Value;
            finishDir.Normalize();
            Quaternion finishLookRot = Quaternion.LookRotation(finishDir);
            m_camera.rotation = finishLookRot * m_finishCameraRotation.Value;

            // finish char
            finishDir = m_trackFinisher.CurrentDirection;
            // The character turns toward the finisher's flat heading at a limited rate rather than
            // snapping.
            finishDir.y = 0f;
            finishDir.Normalize();
            m_finishCharRotation.SetTo(
                Quaternion.LookRotation(finishDir, Vector3.up),
                FINISH_CHAR_ROTATION_SPEED);
            m_finishCharRotation.Update(dt);
            m_transform.rotation = m_finishCharRotation.Value;

            App.LStates.Player_Direction = finishDir;
            App.LStates.Player_Position = m_transform.position;
            
            return;
        }
        else
        if(m_onMissingEnemy)
        {
            // after missing enemy
            // position
            m_missingEnemyCameraPostion.Update(dri.App.realDeltaTime);
            // Steps with real time rather than dt, and returns early, so the normal camera and
            // turn bookkeeping don't run meanwhile.
            m_camera.transform.position = m_missingEnemyCameraPostion.Value;
            return;
        }

        // normal move

        // transform position
        Vector3 pos = m_transform.position;

        // camera roll time
        m_cameraRollTime += dri.App.gameDeltaTime * _CameraRunRollFreq;
        // Keeps the roll phase in [0,1) so the value never grows without bound.
        m_cameraRollTime -= Mathf.Floor(m_cameraRollTime);

        // camera roll
        float cameraRoll = Mathf.Sin(m_cameraRollTime * 2f * Mathf.PI) * _CameraRunRoll;
        float characterRoll = 0f;

        // turn
        bool onTurn = m_trackFollower.OnTurnSegment;
        float turnPhase = 0f;
        if (onTurn)
        {
            turnPhase = m_trackFollower.TurnPhase;

            // Turns turn phase into a 0→1→0 hump eased by a sine: phase 0.25 and phase 0.75 both
            // give sin(π/4) ≈ 0.707.
            float valRoll = turnPhase * 2f;
            if (valRoll > 1f)
            {
                valRoll = 2f - valRoll;
            }
            valRoll = Mathf.Sin(valRoll * 0.5f * Mathf.PI);
            if (!m_leftTurn)
            {
                valRoll = -valRoll;
            }

            characterRoll += _CharacterTurnRoll * valRoll;
            // The camera already inherits characterRoll through rot, so adding the difference
            // brings its total turn roll to about _CameraTurnRoll.
            cameraRoll += (_CameraTurnRoll - _CharacterTurnRoll) * valRoll;
        }
        // line switch
        if (m_trackFollower.OnLineSwitch)
        {
            float switchPhase = m_trackFollower.LineSwitchPhase;
            // Off turns the camera follows an eased line-switch position, 1−cos(phase·π/2), which
            // starts slowly; on turns the last shift fades out as the turn goes on.
            if (!onTurn && m_doCamSwitchShift)
            {
                m_lastLineSwitchCamShift = m_trackFollower.GetPosWithLineSwitchPhase(
                    1f - Mathf.Cos(switchPhase * Mathf.PI * 0.5f)) - pos;
                pos += m_lastLineSwitchCamShift;
            }
            else
            {
                pos += Vector3.Lerp(m_lastLineSwitchCamShift, Vector3.zero, turnPhase);
            }

            // A linear 0→1→0 hump, negated for left switches, unlike the sine-eased turn roll.
            float valLineRoll = switchPhase * 2f;
            if (valLineRoll > 1f)
            {
                valLineRoll = 2f - valLineRoll;
            }
            if (m_switchToLeftLine)
            {
                valLineRoll = -valLineRoll;
            }

            characterRoll -= _CharacterLineSwitchRoll * valLineRoll;
            // Balances the character's opposite roll, so the camera's net line-switch roll is
            // about _CameraLineSwitchRoll.
            cameraRoll += (_CameraLineSwitchRoll + _CharacterLineSwitchRoll) * valLineRoll;
        }
        else
        if (onTurn)
        {
            pos += Vector3.Lerp(m_lastLineSwitchCamShift, Vector3.zero, turnPhase);
        }
        else
        {
            // The stored shift is cleared only when the player is neither switching lines nor
            // turning.
            m_doCamSwitchShift = false;
            m_lastLineSwitchCamShift = Vector3.zero;
        }

        // During a death these fade with the camera multiplier; alive, they are unchanged.
        characterRoll *= mutliplierCamShif;
        cameraRoll *= mutliplierCamShif;

        // transform direction
        Vector3 dir = m_trackFollower.CurrentDirection;
        dir.y = 0f;
        dir.Normalize();
        // The heading comes from the flattened track direction, with roll applied around the
        // character's own forward axis.
        Quaternion rot = Quaternion.LookRotation(dir, Vector3.up) * Quaternion.AngleAxis(characterRoll, Vector3.forward);
        m_transform.rotation = rot;

        // camera position
        m_playerHeight.Update(dt);
        float distHeight = m_transform.position.y - m_playerHeight.value;
        // Height above the eased ground, clamped to the jump peak and normalised to [0,1]: 1.25
        // over a 2.5 peak gives half of _CameraJumpPitch.
        float jumpValue = mutliplierCamShif * Mathf.Clamp(distHeight, 0f, m_jumpHeight) / m_jumpHeight;

        Quaternion camRot = rot * m_toCamRot;
        camRot *= Quaternion.AngleAxis(_CameraJumpPitch * jumpValue, Vector3.left);

        Quaternion camRollRot = Quaternion.AngleAxis(cameraRoll, Vector3.forward);
        camRot *= camRollRot;
        m_camera.rotation = camRot;

        if (m_dieType == DieType.None)
        {
            // The camera offset turns with the player. Its height is replaced: distHeight 1,
            // multiplier 0.5, eased ground 0 and shift 3 give y=3.5.
            pos += m_transform.rotation * m_toCamPos;
            pos.y = distHeight * _CameraHeightMultiplier + m_playerHeight.value + m_cameraHeightShift;
            m_cameraPos = pos;
        }
        else
        {
            // In any death the base position freezes, or with animateOnDeath and a target point
            // set, blends toward that point and reaches it once m_dieTime passes
            // _WallDieCameraTime.
            if (m_cameraAnimationOnDeath && _WallDieCameraPoint)
            {
                float val = m_dieTime / _WallDieCameraTime;
                m_camera.rotation = Quaternion.Slerp(m_camera.rotation, _WallDieCameraPoint.rotation, val);
                m_cameraPos = Vector3.Lerp(m_cameraPos, _WallDieCameraPoint.position, val);
            }
        }

        Vector3 explosionOffset = Vector3.zero;
        if (m_onExplosion)
        {
            m_explosionTime += dt;
            if (m_explosionTime >= _CameraExplosionShackingDuration)
            {
                m_onExplosion = false;
            }

            // Each axis shakes on its own sine from the random phase; the offset is turned into
            // the track heading and fades to zero by the end.
            float at = m_explosionTime + m_explosionPhase;
            Vector3 offset = new Vector3(
                Mathf.Sin(at * _CameraExplosionShackingFreq.x) * _CameraExplosionShackingAmp.x,
                Mathf.Sin(at * _CameraExplosionShackingFreq.y) * _CameraExplosionShackingAmp.y,
                Mathf.Sin(at * _CameraExplosionShackingFreq.z) * _CameraExplosionShackingAmp.z);

            offset = Quaternion.FromToRotation(Vector3.forward, dir) * offset;

            explosionOffset += Vector3.Lerp(
                offset,
                Vector3.zero,
                m_explosionTime / _CameraExplosionShackingDuration);
        }

        // The shake adds to m_cameraPos without changing it, so it leaves no lasting drift.
        m_camera.position = m_cameraPos + explosionOffset;

        // A turn counts as done only after the follower has been on a turn segment and then left
        // it; m_turnBegun keeps TurnDone from firing before the turn segment is entered.
        if (onTurn)
        {
            m_turnBegun = true;
        }
        else
        if (m_onTurn && m_turnBegun)
        {
            // turn done
            m_onTurn = false;
            m_turnBegun = false;

            if (m_sectorManager != null)
            {
                m_sectorManager.TurnDone();
            }
        }

        // Published after all movement, so readers see this frame's final heading and position.
        App.LStates.Player_Direction = dir;
        App.LStates.Player_Position = m_transform.position;
    }

    // Player state

    float m_groundLevel;

    dr.TrackFollower m_trackFollower;
    /// <summary>
    /// Non-null only while the straight no-way follower is in use.
    /// </summary>
    dr.TrackFollower m_savedTrackFollower;
    bool m_noWay;
    bool m_onFinish;
    bool m_onMissingEnemy;

    bool m_onTurn;
    bool m_turnBegun;

    float m_distanceMoved;
    DieType m_dieType;
    float m_dieTime;

    // Player components

    CharacterController m_characterController;
    PlayerAnimation m_playerAnimation;

    // Member objects

    Transform m_transform;
    dr.SectorManager m_sectorManager;

    // Camera

    Transform m_camera;

    /// <summary>
    /// Camera height over the ground at SetCamera time, added back every frame.
    /// </summary>
    float m_cameraHeightShift;

    bool m_cameraAnimationOnDeath;

    Quaternion m_toCamRot;
    Vector3 m_toCamPos;
    /// <summary>
    /// Eased copy of m_groundLevel; the camera height reference and the base for jumpValue.
    /// </summary>
    dr.LerpFloat m_playerHeight;

    // Jump

    float m_jumpHeight;
    /// <summary>
    /// Time since the current airborne phase began, jump or fall; reset whenever grounded.
    /// </summary>
    float m_jumpTime;
    float m_jumpStartVelocity;
    float m_jumpGravity;
    JumpOverride m_jumpOverride;
    bool m_onGround;

    // Line switching

    bool m_switchToLeftLine;

    // Turn

    bool m_leftTurn;

    // Jump

    bool m_doJump;

    // Roll

    float m_cameraRollTime;

    // Explosion

    bool m_onExplosion;
    float m_explosionTime;
    float m_explosionPhase;

    // Line switch

    Vector3 m_lastLineSwitchCamShift;
    /// <summary>
    /// Set by line switches made off a turn; it decides whether the camera follows the switch or
    /// fades the last shift.
    /// </summary>
    bool m_doCamSwitchShift;

    // Finish

    dr.TrackFinisher m_trackFinisher;
    dr.SlerpQuaternion m_finishCameraRotation;
    dr.LerpVector3 m_finishCameraPosition;
    dr.SlerpQuaternion m_finishCharRotation;

    // Missing enemy

    dr.LerpVector3 m_missingEnemyCameraPostion;

    // Private stuff

    bool m_started;

    /// <summary>
    /// Height of a ballistic arc after t seconds: v·t − g·t²/2.
    /// </summary>
    float CalculateJumpHeight(float t, float startVelocity, float gravity)
    {
        return startVelocity * t - gravity * t * t / 2f;
    }

    /// <summary>
    /// Time to the arc's peak, v/g; gravity at or below zero is treated as 1.
    /// </summary>
    float CalculateHalfJumpDuration(float jumpVelocity, float gravity)
    {
        return jumpVelocity / (gravity > 0f ? gravity : 1f);
    }

    /// <summary>
    /// One-shot jump settings, consumed by the next jump from the ground.
    /// </summary>
    class JumpOverride
    {
        public float jumpVelocity;
        public float gravity;
    }

    /// <summary>
    /// None means alive; the other values pick how ManualUpdate slows movement and fades the
    /// camera.
    /// </summary>
    enum DieType
    {
        None,
        Forward,
        Wall,
        Pit,
    }
}
