/*
 * Drives a camera rig that, every frame, smooths toward a pivot point, a yaw and pitch, and a
 * distance, then places itself on a sphere around the pivot with shake and wobble added. The mode
 * picks where input comes from: FollowTarget only tracks the target, OrbitTarget adds zoom and
 * right-drag rotation, and NoTarget moves a free pivot with the Pitch, Yaw and Roll axes.
 * Assigning target recomputes the mode, the distance limits and the Rigidbody used for the pivot.
 * Shake and ShakeWithBlur raise amplitudes that Update then decays. Smoothing and input use
 * unscaled delta time, so they keep running when the time scale changes.
 */
using UnityEngine;

public class MouseOrbit : MonoBehaviour {

    [SerializeField]
    Camera cam;

    public enum ECamMode{
        FollowTarget,
        OrbitTarget,
        NoTarget
    }
 
    /// <summary>
    /// A _target assigned only in the Inspector skips the setter, so mode stays FollowTarget until
    /// target or receiveInput is set from code.
    /// </summary>
    ECamMode mode = ECamMode.FollowTarget;
    bool receiveInput_ = true;

    public bool receiveInput{
        set{
            // Re-running the target setter switches mode between OrbitTarget and FollowTarget;
            // offset is saved first because that setter zeroes it.
            receiveInput_ = value;

            Vector3 offsetTemp = offset;
            target = _target;
            offset = offsetTemp;
        }
        get{
            return receiveInput_;
        }
    }

    [SerializeField]
    Transform _target;
    public Transform target{
        set{
            _target = value;
            offset = Vector3.zero;

            // Uses Unity's object truth test, so a destroyed Transform counts as no target.
            if(value){
                if (receiveInput){
                    mode = ECamMode.OrbitTarget;
                }else{
                    mode = ECamMode.FollowTarget;
                }

                _body = value.GetComponent<Rigidbody>();
                Ship s = value.GetComponent<Ship>();

                if(s){
                    // Limits follow ship size: radius 3 gives 5 to 100, and radius 20 gives 22 to
                    // 200.
                    distanceMin = s.radius+2;
                    distanceMax = Mathf.Max(100, s.radius*10);
                }
                offset = Vector3.zero;
            }else{
                mode = ECamMode.NoTarget;
                _body = null;
                offset = Vector3.zero;

                // The clamp range collapses to about 0.0001, so the camera sits almost on its
                // pivot and acts as a free-flying camera.
                distanceMin = 0.0001f;
                distanceMax = 0.00011f;
            }
        }
        get{
            return _target;
        }
    }
    
    public Vector3 offset = Vector3.zero;

    [Header("Rotation")]
    public float xSpeed = 250;
    public float ySpeed = 120;    
    [SerializeField]
    float yMinLimit = -80;
    [SerializeField]
    float yMaxLimit = 80;
    /// <summary>
    /// x and y are the wanted yaw and pitch; lastX and lastY hold the smoothed values that were
    /// last passed to LookAt.
    /// </summary>
    float xVelocity = 0;
    float yVelocity = 0;
    float x = 0;
    float y = 0;
    float lastX = 0;
    float lastY = 0;
    
    [Header("Distance")]
    public float distanceSpeed = 5;
    [SerializeField]
    float _distance = 10;
    public float distanceMin = 10;
    public float distanceMax = 50;
    float distVelocity = 0;
    public float distance{
        get{
            return _distance;
        }set{
            _distance = value;
        }
    }
    /// <summary>
    /// Starts at 0, so on the first frames the camera eases out from the pivot to the clamped
    /// distance.
    /// </summary>
    public float lastDist = 0;

    [Header("FOV")]
    public float fovTarget = 60;
    [SerializeField]
    float fovSpeed = 90;
    public float fov{
        get{
            return cam.fieldOfView;
        }
        set{
            cam.fieldOfView = value;
        }
    }


    /// <summary>
    /// Starts at the world origin, so the smoothed pivot glides in from there on the first frames.
    /// </summary>
    Vector3 lastPos = Vector3.zero;
    Vector3 targetPos = Vector3.zero;
    Vector3 velocity = Vector3.zero;

    [Header("Shaking")]
    public float shakeAmp = 0;
    public float maxShakeAmp = 25;
    public float shakeDecay = 0.1f;
    public float shakeDecayConst = 10;
    Vector3 shake = Vector3.zero;
    
    public RadialBlur radialBlur;
    [SerializeField]
    float maxRadialBlur = 5;
    [SerializeField]
    float radialBlurDecaySpeed = 3;
    Vector3 radialPos;

    public float wobbleAmp = 0.1f;
    public float wobbleFrequency = 1;

    [Header("Sound")]
    public AudioSource sound;
    public float minSoundDelta = 1;
    public float maxSoundDelta = 10;

    public float smoothing;

    void Update () {
        
        // FOV moves linearly at fovSpeed degrees per second, so at 90 a change of 30 degrees takes
        // a third of a second.
        fov = Mathf.MoveTowards(fov, fovTarget, fovSpeed * Time.unscaledDeltaTime);

        if(shakeAmp > 0){
            // The decay has a proportional part and a constant part. At amp 25, decay 0.1, const
            // 10 and dt 0.016 it drops by 0.04 + 0.16 = 0.2 per frame, so it reaches zero in
            // finite time. Any overshoot below zero is reset by the else branch on the next frame.
            shakeAmp -= shakeAmp * shakeDecay * Time.unscaledDeltaTime + Time.unscaledDeltaTime * shakeDecayConst;
        }else{
            shakeAmp = 0;
        }

        if(radialBlur){
            // Blur fades linearly and stays clamped to the range 0 to maxRadialBlur. Its world
            // point is projected again each frame because the camera keeps moving.
            radialBlur.blurStrength = Mathf.Clamp( radialBlur.blurStrength - Time.unscaledDeltaTime * radialBlurDecaySpeed, 0, maxRadialBlur);
            radialBlur.point = Cameras.main.WorldToViewportPoint(radialPos);
        }

        // The camera's own position is the default pivot, used when no case below replaces it.
        targetPos = transform.position;

        Vector3 rotationOffset = offset;
        // With a Rigidbody, the pivot offset becomes the center of mass rotated into world space,
        // and offset is ignored.
        if(_body && target){
            rotationOffset = target.TransformDirection(_body.centerOfMass);
        }

        switch(mode){
        case ECamMode.FollowTarget:
            if(target){
                targetPos = target.transform.position;
            }
            break;
        case ECamMode.OrbitTarget:
            float delta = 0;
            // Zoom is ignored while the ship library is open; the Zoom axis is weighted at 0.05 of
            // the scroll wheel.
            if(!Game.shipLibrary.visible){
                delta = Input.GetAxis("Mouse ScrollWheel") + Input.GetAxis("Zoom") * 0.05f;
            }

            // A positive scroll lowers distance, so the camera zooms in.
            distance -= delta * distanceSpeed * Time.unscaledDeltaTime;

            if (Input.GetMouseButton(1) && !Game.shipLibrary.visible){
                x += Input.GetAxis("Mouse X")*xSpeed * Time.unscaledDeltaTime;
                y -= Input.GetAxis("Mouse Y")*ySpeed * Time.unscaledDeltaTime;
                y = ClampAngle(y, yMinLimit, yMaxLimit);
            }

            if(target){
                targetPos = target.transform.position;
            }

            break;
        case ECamMode.NoTarget:

            if (Input.GetMouseButton(1) && !Game.shipLibrary.visible){
                x += Input.GetAxis("Mouse X")*xSpeed * Time.unscaledDeltaTime;
                y -= Input.GetAxis("Mouse Y")*ySpeed * Time.unscaledDeltaTime;
                y = ClampAngle(y, yMinLimit, yMaxLimit);
            }
            
            // Holding Left Shift triples the free-move speed.
            float mod = Input.GetKey(KeyCode.LeftShift) ? 3 : 1;
            // offset is rebuilt every frame as this frame's movement only. Added to the camera's
            // own position, with distance near zero, it moves the free camera.
            offset = Vector3.zero;

            if(!Game.shipLibrary.visible){

                // Axis values of 0.1 or less are a dead zone.
                if(Mathf.Abs(Input.GetAxisRaw("Pitch")) > 0.1f){
                    offset += transform.forward * Input.GetAxisRaw("Pitch")/3f * distanceSpeed * Time.unscaledDeltaTime * mod;
                }
                if(Mathf.Abs(Input.GetAxisRaw("Yaw")) > 0.1f){
                    offset += transform.right * Input.GetAxisRaw("Yaw")/3f * xSpeed * Time.unscaledDeltaTime * mod;
                }
                if(Mathf.Abs(Input.GetAxisRaw("Roll")) > 0.1f){
                    offset += Vector3.up * Input.GetAxisRaw("Roll")/3f * ySpeed * Time.unscaledDeltaTime * mod;
                }
            }

            rotationOffset = offset;
            break;
        }

        targetPos += rotationOffset;
        // The clamp runs after input, so zooming past a limit does nothing.
        distance = Mathf.Clamp(distance, distanceMin, distanceMax);

        // Each SmoothDamp keeps its own velocity field between frames; the results become the next
        // frame's last values.
        float tDist = Mathf.SmoothDamp(lastDist, distance, ref distVelocity, smoothing, Mathf.Infinity, Time.unscaledDeltaTime);
        float tX = Mathf.SmoothDamp (lastX, x, ref xVelocity, smoothing, Mathf.Infinity, Time.unscaledDeltaTime);
        float tY = Mathf.SmoothDamp (lastY, y, ref yVelocity, smoothing, Mathf.Infinity, Time.unscaledDeltaTime);
        
        Vector3 tPos = Vector3.SmoothDamp(lastPos, targetPos, ref velocity, smoothing, Mathf.Infinity, Time.unscaledDeltaTime);

        LookAt(tPos, tX, tY, tDist);
            
        lastX = tX;
        lastY = tY;
        lastDist = tDist;
        lastPos = tPos;

        if(sound){
            // velocity is the pivot's SmoothDamp velocity, so the sound follows how fast the
            // camera's pivot moves.
            float speed = velocity.magnitude;

            float soundTarget = 0;

            if(speed > minSoundDelta){
                // With min 1 and max 10, a speed of 4.5 gives t = 0.5 and a volume target of 0.05;
                // the volume then moves toward it at 0.2 per second.
                soundTarget = Mathf.Clamp(Mathf.Lerp (0.0f, 0.1f, speed / (maxSoundDelta - minSoundDelta)), 0.0f, 0.1f);
            }
            
            sound.volume = Mathf.MoveTowards(sound.volume, soundTarget, 0.2f * Time.unscaledDeltaTime);

        }

    }

    /// <summary>
    /// Places the camera dist units back along its view direction from pos. The shake offset has a
    /// random direction and a size scaled by shakeAmp and dist. For amp 25 and dist 10 the base
    /// size is 12.5 to 25, then scaled again by 0.5 to 1. MoveTowards caps the change at 0.9 per
    /// frame.
    /// </summary>
    public void LookAt(Vector3 pos, float x_ang, float y_ang, float dist){
        
        float shakeDir = Random.Range(-1.0f,1.0f) * Mathf.PI;

        float shakeDist = shakeAmp * dist * Random.Range(0.5f, 1f) / 10.0f;

        Vector3 off = new Vector3(Mathf.Cos(shakeDir), Mathf.Sin(shakeDir), 0) * shakeDist * Random.Range(0.5f, 1f);
        shake = Vector3.MoveTowards(shake, off, 0.9f );

        Vector3 wob = new Vector3(Mathf.Sin(wobbleFrequency * Time.time), Mathf.Cos(wobbleFrequency * Time.time * 0.5f), 0) * wobbleAmp;

        transform.rotation = Quaternion.Euler(y_ang, x_ang, 0);
        // Shake and wobble are multiplied by Time.timeScale, so they disappear while time is
        // stopped.
        transform.position = -transform.forward * dist + pos + (shake.x+wob.x)*transform.right * Time.timeScale + (shake.y+wob.y) * transform.up * Time.timeScale;

    }

    /// <summary>
    /// Wraps at most one turn and then clamps: 370 becomes 10, which stays 10 instead of clamping
    /// to 80.
    /// </summary>
    static float ClampAngle (float angle, float min, float max) {
        
        if (angle < -360F){
            angle += 360F;
        }
        if (angle > 360F){
            angle -= 360F;
        }
        
        return Mathf.Clamp (angle, min, max);
    }

    /// <summary>
    /// Blur strength is set straight from amp, not scaled by maxShakeAmp, and it replaces any blur
    /// already running.
    /// </summary>
    public void ShakeWithBlur(float amp, Vector3 pos){
        Shake(amp);

        if(radialBlur){
            radialBlur.blurStrength = Mathf.Clamp(amp, 0, maxRadialBlur);
            radialPos = pos;
        }
    }

    public void Shake(float ampPercent){
        
        // The current amplitude is the lower bound, so a weaker call never cuts an ongoing shake
        // short. With max 25 and current 10, Shake(0.2) gives 5, which is raised to 10.
        shakeAmp = Mathf.Clamp(ampPercent * maxShakeAmp, shakeAmp, maxShakeAmp);
    }

    [UnityEngine.ContextMenu("MaxShake")]
    public void MaxShake(){
        Shake (1);
    }


    /// <summary>
    /// Set by the target setter; Update uses it to find the target's center of mass.
    /// </summary>
    [SerializeField]
    Rigidbody _body;
}
