/*
 * Spins the cursor at the song's rotation speed, computing its angle from audio time rather than
 * summing per frame. Every direction or speed change from RotationManager stores a checkpoint of
 * time, angle reached, direction and new speed. Update extrapolates from the latest checkpoint.
 * While failed, it keeps turning slowly on unscaled time, and on respawn it jumps back to the
 * angle held at the fail. The first computed angle becomes the zero offset.
 */
using System;
using Shapes;
using UnityEngine;
using UnityEngine.Serialization;
using UnityTemplateProjects;
using Random = UnityEngine.Random;

public class CursorRotator : MonoBehaviour
{
    [FormerlySerializedAs("songTime")]
    [SerializeField] private TimeManager timeManager;
    [SerializeField] private RotationManager rotationManager;
    [SerializeField] private bool debug = false;

    public bool rotate = false;
    public float currentAngle { get; set; } = 0;
    /// <summary>
    /// Stays null until first set, and Angle and OffsetAngle report 0 until then.
    /// </summary>
    private float? offsetAngle = null;

    private bool failed = false;
    private float failAngle = 0;

    public float OffsetAngle => offsetAngle == null ? 0 : (float)offsetAngle;
    public float Angle => offsetAngle == null ? 0 : (float)(currentAngle - offsetAngle);

    private struct RotationChange
    {
        public float time;
        public float angle;
        public int dir;
        public float speed;

        public RotationChange(float time, float angle, int dir, float speed)
        {
            this.time = time;
            this.angle = angle;
            this.dir = dir;
            this.speed = speed;
        }
    }

    private RotationChange lastRotationChange;

    private void Start()
    {
        // Debug mode takes the current z rotation as the offset and rotates at once, subscribing
        // to no events.
        if (debug)
        {
            offsetAngle = transform.eulerAngles.z;
            rotate = true;   
            return;
        }

        timeManager.OnStartPlaying += () => { rotate = true; };
        // The first checkpoint sits before song start: with preStartTime 2 and speed 90 it is time
        // −2, angle −180, direction −1, so at time 0 Update gives −180 + 2 × 90 × −1 = −360.
        lastRotationChange = new RotationChange(
            -timeManager.preStartTime,
            -timeManager.preStartTime * rotationManager.RotationSpeed,
            -1,
            rotationManager.RotationSpeed);
        rotationManager.OnDirChanged += DirChange;
        rotationManager.OnRotationSpeedChanged += RotationSpeedChange;

        failed = false;
        HealthManager.OnLose += Fail;
        HealthManager.OnContinue += Respawn;
    }

    private void OnDisable()
    {
        rotationManager.OnDirChanged -= DirChange;
        rotationManager.OnRotationSpeedChanged -= RotationSpeedChange;
        
        HealthManager.OnLose -= Fail;
        HealthManager.OnContinue -= Respawn;
    }

    private void Fail()
    {
        failed = true;
        failAngle = currentAngle;
    }

    private void Respawn()
    {
        failed = false;
        currentAngle = failAngle;
    }

    private void DirChange(float rotationTime)
    {
        UpdateLastRotationChange(rotationTime, true);
    }

    private void RotationSpeedChange(float time)
    {
        UpdateLastRotationChange(time);
    }

    private void UpdateLastRotationChange(float time, bool reverseDir = false)
    {
        RotationChange last = lastRotationChange;
        // Game Time
        var deltaTime = time - lastRotationChange.time;
        int dir = reverseDir ? lastRotationChange.dir * -1 : lastRotationChange.dir;
        lastRotationChange = new RotationChange(time,
            last.angle + deltaTime * lastRotationChange.speed * lastRotationChange.dir, dir,
            rotationManager.RotationSpeed);
    }

    private void Update()
    {
        // Keep rotating on failure
        if (failed)
        {
            // Turns at a quarter of the rotation speed on unscaled frame time, independent of the
            // audio clock.
            var dt = Time.unscaledDeltaTime * 0.25f;
            currentAngle += rotationManager.RotationSpeed * dt * lastRotationChange.dir;   
        }
        else
        {
            // Game Time
            var deltaTime = (float)timeManager.GetCurrentAudioTime() - lastRotationChange.time;
            currentAngle = lastRotationChange.angle + deltaTime * rotationManager.RotationSpeed * lastRotationChange.dir;
        }
            
        TrySetOffsetAngle();

        if (offsetAngle != null)
            transform.rotation = Quaternion.AngleAxis(To360Range(currentAngle - (float)offsetAngle), Vector3.forward);
    }

    /// <summary>
    /// The double modulo handles negatives: −30 % 360 is −30, plus 360 gives 330, and % 360 keeps
    /// 330.
    /// </summary>
    private float To360Range(float angle) => (angle % 360 + 360) % 360;

    public void TrySetOffsetAngle()
    {
        // ??= assigns only while null, so later calls keep the first angle.
        offsetAngle ??= currentAngle;
    }
}
