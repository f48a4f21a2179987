/*
 * Drives a rolling player character that skates on platforms, grinds along rails, performs mid-air
 * tricks, crashes into a ragdoll and finishes a timed collection run. Update runs the per-frame
 * steps in a fixed order: victory and restart input, camera, loop sounds, ground detection, then
 * (unless crashed) the timer, grind cooldown, either rail-following or free movement, animation
 * and the forward crash check. movementSpeed is the shared speed value that movement, grinding,
 * jumps, camera, sound and the crash impulse all read. Win and Crash switch the controller into
 * end states that stop normal input and later reload or leave the scene through fade-out
 * coroutines.
 */
using UnityEngine;
using System.Collections;

public class SausageControl : MonoBehaviour {
    
    /// <summary>
    /// Upper clamp for movementSpeed on the ground and in the air; grinding adds speed without
    /// applying this clamp.
    /// </summary>
    private float maxSpeed = 1.0f;
    /// <summary>
    /// Abstract speed; ApplyMovement turns it into world distance as speed × 30 per second, so 1.0
    /// moves 30 units per second.
    /// </summary>
    private float movementSpeed;
    
    private bool isOnFloor;
    /// <summary>
    /// Jump and trick inputs are edge-triggered: after a jump, grind start or grind exit the flag
    /// stays false until the jump axis reads 0, so a held button fires only once.
    /// </summary>
    private bool canJump = true;

    private Transform model;
    private Animator animator;

    private Transform mainCam;
    private Transform UICam;

    private AudioSource roller;
    private AudioSource grinder;

    public AudioClip landSound;
    private float timeOfLastLand;

    public AudioClip jumpSound;
    public AudioClip jumpSound2;

    public AudioClip crashSound;
    private float timeOfLastSquish;

    public AudioClip collectSound;
    private float timeOfLastCollect;

    public AudioClip crashSound2;
    public AudioClip crashSound3;
    
    public AudioClip[] trickSounds;

    public AudioClip[] deathSounds;

    private bool canStunt;
    private bool isStunting;
    /// <summary>
    /// Cycles 1..numberOfStunts to pick the next "Stunt N" animator state.
    /// </summary>
    private int lastStuntId;
    private int numberOfStunts = 3;

    private bool isGrinding;
    private Transform grindingOnThis;
    private int grindPartId;
    private int grindDirection = 1;
    /// <summary>
    /// Seconds left before OnTriggerEnter may start another grind; set to 0.5 on leaving a rail.
    /// </summary>
    private float grindCD;

    private int totalBoxes;
    private int collectedBoxes;
    /// <summary>
    /// Box transforms found at start; CollectItem removes entries, while the win check uses the
    /// collectedBoxes count.
    /// </summary>
    private ArrayList boxes;

    private float elapsedTime;
    /// <summary>
    /// -1 means no saved best time, matching the default passed to PlayerPrefs.GetFloat.
    /// </summary>
    private float bestTime;

    /// <summary>
    /// While positive, ManageMovement spends this time counting down instead of applying throttle
    /// and slope to speed; ApplyMovement sets it after bumping into a surface.
    /// </summary>
    private float timeOffControl;
    private bool hasCrashed;
    private bool hasWon;

    public Font myFont;
    /// <summary>
    /// canSkipScore, canLeaveGame and canReallyLeaveGame each wait for the jump axis to be released
    /// first, so one press skips the score and a separate later press restarts.
    /// </summary>
    private bool canSkipScore;
    private bool canLeaveGame;
    private bool canReallyLeaveGame;
    
    void Awake() {
        
        // Loaded before any run finishes so Win can compare against it.
        bestTime = PlayerPrefs.GetFloat("MSBTD_time", -1);
        
        // Resets the scale because a reload can happen while SlowDeath has time slowed to 0.5.
        Time.timeScale = 1;

        // Every child body except "Top" starts kinematic so the ragdoll parts follow the animation
        // until Crash releases them.
        foreach (Rigidbody part in transform.GetComponentsInChildren<Rigidbody>()) {
            if (part.transform.name != "Top") {
                part.isKinematic = true;
            }
        }
        // The root body is also returned by GetComponentsInChildren and made kinematic by the
        // loop, so it is switched back to physics afterwards.
        rigidbody.isKinematic = false;
        
        // Find all the boxes
        boxes = new ArrayList();
        foreach (GameObject box in GameObject.FindGameObjectsWithTag("MooBox")) {
            boxes.Add(box.transform);
        }
        // Fixed at load; CollectItem wins when collectedBoxes reaches this count.
        totalBoxes = boxes.Count;
        
        // Some references
        model = transform.Find("Model");
        animator = model.GetComponent<Animator>();
        
        mainCam = Camera.main.transform;
        UICam = GameObject.Find("UI cam").transform;
        
        roller = transform.Find("Roll sound").audio;
        grinder = transform.Find("Grind sound").audio;
    }

    void Update() {
        
        if (hasWon) {
            ManageVictory();
        }
        else {
            // JoystickButton7 mirrors Escape for a gamepad; during victory Escape instead leaves
            // the game through ManageVictory.
            if (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.JoystickButton7)) {
                StartCoroutine(RestartLevel());
            }
        }
        
        // The grind camera stays active only while grinding and not crashed; a crash always
        // returns to the normal camera's crash branch.
        if (isGrinding && !hasCrashed) {
            ManageCameraGrind();
        }
        else {
            ManageCamera();
        }
        ManageLoopSounds();
        // Runs before the crash early-return so isOnFloor keeps updating for the loop sounds even
        // after a crash.
        ManageAir();

        if (hasCrashed) {
            return; // Game is stopped, ignore
        }
        
        if (!hasWon) {
            ManageTime();
        }
        
        // grindCD may end slightly negative; OnTriggerEnter only tests for <= 0.
        if (grindCD > 0) {
            grindCD -= Time.deltaTime;
        }
        
        // Grinding replaces leaning and free movement entirely, and ManageCrash skips its checks
        // while grinding.
        if (isGrinding) {
            ManageGrinding();
        }
        else {
            ManageLeaning();
            ManageMovement();
        }

        ManageAnimation();
        
        if (!hasWon) {
            ManageCrash();
        }
    }
    
    void OnTriggerEnter(Collider other) {
        
        // A rail can only be picked up during live play, after the cooldown, and when not already
        // on a rail.
        if (!hasCrashed && !hasWon && grindCD <= 0) {
            if (other.tag == "Grind" && !isGrinding) {
                StartGrinding(other.transform);
            }
        }
    }
    
    private void ManageVictory() {
        
        // canLeaveGame is set once the score screen is skipped; this frame-by-frame check then
        // waits for the jump axis to return to 0 before restart input is accepted.
        if (canLeaveGame && !canReallyLeaveGame) {
            if (Input.GetAxis("Jump") == 0) {
                canReallyLeaveGame = true;
            }
        }
        
        if (!canSkipScore) {
            if (Input.GetAxis("Jump") == 0) {
                canSkipScore = true;
            }
        }
        
        if (canReallyLeaveGame) {
            if (Input.GetKeyDown(KeyCode.Escape)) {
                StartCoroutine(LeaveLevel());
            }
            // Any nonzero jump axis after the release restarts the level.
            if (Input.GetAxis("Jump") != 0) {
                StartCoroutine(RestartLevel());
            }
        }
    }
    
    private void ManageMovement() {
        // Don't move if in victory mode
        if (!hasWon) {
            // Throttle and slope only change speed once the post-bump timer has run out; the body
            // still moves at its current speed through ApplyMovement.
            if (timeOffControl < 0) {
                if (isOnFloor) {
                
                    // From a standstill, forward input jumps speed straight to 0.1 instead of
                    // building up from 0.
                    if (movementSpeed == 0) {
                        if (Input.GetAxis("Vertical") > 0) {
                            movementSpeed = 0.1f;
                        }
                    }
                    // At full forward input speed rises by 0.125 per second, so going from 0.1 to
                    // the 1.0 cap takes about 7.2 seconds.
                    movementSpeed = Mathf.Clamp(movementSpeed + Input.GetAxis("Vertical") * Time.deltaTime / 8f, 0, maxSpeed);
                    // eulerAngles.x above 45 is read as a negative pitch (angle − 360), i.e. nose
                    // up, which slows the board three times as fast per degree: at 350° speed
                    // drops by 10/30 ≈ 0.33 per second, while at 10° nose down it gains 10/120 ≈
                    // 0.083 per second.
                    if (transform.eulerAngles.x != 0) {
                        if (transform.eulerAngles.x > 45) {
                            movementSpeed = Mathf.Clamp(movementSpeed + (transform.eulerAngles.x - 360) * Time.deltaTime / 30f, 0, maxSpeed);
                        }
                        else {
                            movementSpeed = Mathf.Clamp(movementSpeed + transform.eulerAngles.x * Time.deltaTime / 120f, 0, maxSpeed);
                        }
                    }
                }
                else {
                    // In the air, add gravity to movementSpeed
                    if (rigidbody.velocity.y < 0)
                        movementSpeed = Mathf.Clamp(movementSpeed - Time.deltaTime * rigidbody.velocity.y * 0.01f, 0, maxSpeed);
                }
            }
            else {
                // Counts down only on frames where control is suspended; it crosses below 0 and
                // control returns the next frame.
                timeOffControl -= Time.deltaTime;
            }
        }
        else {    
            // Stop
            movementSpeed = Mathf.Lerp(movementSpeed, 0, Time.deltaTime * 3);
        }
        // Runs in victory mode too, so the Lerp above can ease the board to a stop.
        ApplyMovement();
        
        if (hasWon) {
         return;
        }
        if (Input.GetAxis("Horizontal") != 0) {
            // Turns at 180° per second on the ground and half that in the air.
            transform.eulerAngles = transform.eulerAngles + new Vector3(0, Input.GetAxis("Horizontal") * Time.deltaTime * 180 * (isOnFloor ? 1 : 0.5f), 0);
        }
        if (isOnFloor) {
            if (!canJump) {
                if (Input.GetAxis("Jump") == 0) {
                    canJump = true;
                }
            }
            else {
                if (Input.GetAxis("Jump") > 0) {
                    Jump();
                }
            }
        }
        // A trick can start only in the air, while no other trick is running, after the jump
        // button was released since the last jump or grind exit.
        if (!isStunting && !isOnFloor) {
            if (!canStunt) {
                if (Input.GetAxis("Jump") == 0) {
                    canStunt = true;
                }
            }
            else {
                if (Input.GetAxis("Jump") > 0) {
                    StartCoroutine(Stunt());
                }
            }
        }
    }
    
    private void ApplyMovement() {
        // Also skips the climb adjustment, so a stopped board never tilts onto a surface in front
        // of it.
        if (movementSpeed <= 0) { // No raycast if not moving
            return;
        }
        
        // At speed 1 and 60 frames per second this is 0.5 units for the frame.
        float moveBy = movementSpeed * Time.deltaTime * 30f;
        int distInfLoop = 0;
        // At most two passes: a hit uses up one pass and leaves a remainder, and whatever is still
        // left after the second pass is dropped for this frame.
        while (moveBy > 0 && distInfLoop < 2) {
            distInfLoop++;
            
            // Do a collision raycast and move slightly less
            RaycastHit hit;
            // Probes just above the pivot along forward on the Platform layer only, for exactly
            // the distance still to travel.
            if (Physics.Raycast(transform.position + transform.up * 0.01f, transform.forward, out hit, moveBy, LayerMask.GetMask("Platform"))) {
                // Stops at 70% of the hit distance so the board never reaches the surface it hit.
                transform.Translate(transform.forward * hit.distance * 0.7f, Space.World);
                moveBy -= hit.distance * 0.7f;
                
                // Climb the damn thing
                Vector3 normal = hit.normal;
                // Rotating the surface normal 90° about the right axis gives a direction along the
                // surface; its y value becomes the target upward slope for forward.
                normal = (Quaternion.AngleAxis(90, transform.right) * normal);
                // Blends 30% toward that slope each pass and suspends throttle for 0.3 s so the
                // board tips onto the step or ramp instead of stopping dead.
                transform.forward = Vector3.Lerp(transform.forward, new Vector3(transform.forward.x, normal.y, transform.forward.z), 0.3f);
                timeOffControl = 0.3f;
            }
            else {
                if (isOnFloor) {
                    transform.Translate(transform.forward * moveBy, Space.World);
                }
                else {
                    // Airborne travel halves the vertical part of forward so pitch does not carry
                    // the body up or down too fast.
                    transform.Translate(new Vector3(transform.forward.x, transform.forward.y / 2, transform.forward.z)  * moveBy, Space.World);
                }
                moveBy = 0;
            }
        }
    }
    
    private void ManageGrinding() {
        
        if (Input.GetAxis("Vertical") != 0) {
            // Throttle acts faster on rails than on the ground: 0.2 per second at full input.
            movementSpeed = Mathf.Clamp(movementSpeed + Input.GetAxis("Vertical") * Time.deltaTime / 5f, 0, maxSpeed);
        }
        
        // Braking to 0.02 or below drops off the rail without a jump impulse.
        if (movementSpeed <= 0.02f) {
            StopGrinding(false);               
            return;
        }
        
        // Rails add 1/15 per second of passive speed, and this gain is not limited by maxSpeed.
        movementSpeed += Time.deltaTime / 15f;
        
        Vector3 point = grindingOnThis.GetComponent<Grind>().GetPoint(grindPartId, grindDirection);
        // (-1, -1, -1) from GetPoint is treated as "no further point" and ends the grind.
        if (point == new Vector3(-1, -1, -1)) {
            StopGrinding(false); 
            return;
        }
        float mag = (transform.position - point).magnitude;
        
        // Step length is speed × 20 per second toward the current target point.
        Vector3 vectDep = (point - transform.position).normalized * movementSpeed * Time.deltaTime * 20;
        // Positive overFlow means the step passes the target; e.g. a 0.2 step with the point 0.15
        // away gives 0.05 left over.
        float overFlow = vectDep.magnitude - mag;
        
        if (overFlow > 0) {
            // Clamps the move so the body lands exactly on the target point.
            vectDep = vectDep.normalized * mag;
        }
        
        transform.Translate(vectDep, Space.World);
        
        if (overFlow > 0) {
            
            // Advances to the next point in the grind direction; running off either end yields the
            // sentinel and ends the grind.
            grindPartId += grindDirection;
            point = grindingOnThis.GetComponent<Grind>().GetPoint(grindPartId, grindDirection);
            if (point == new Vector3(-1, -1, -1)) {
                StopGrinding(false);               
                return;
            }
            
            // The leftover distance is applied along the previous segment's direction, not toward
            // the new point.
            vectDep = vectDep.normalized * overFlow;
            transform.Translate(vectDep, Space.World);
        }
        
        // The look target blends from straight ahead (at the old distance) toward the target point
        // by deltaTime × 2, so the heading eases round corners instead of snapping.
        transform.LookAt(Vector3.Lerp(transform.position + transform.forward * mag, point, Time.deltaTime * 2), Vector3.up);
        
        if (!canJump) {
            if (Input.GetAxis("Jump") == 0) {
                canJump = true;
            }
        }
        else {
            if (Input.GetAxis("Jump") > 0) {
                StopGrinding(true);
            }
        }
    }
    
    private void StartGrinding(Transform grind) {
        animator.CrossFade("Grind", 0.1f);
        // Blocks an immediate jump-off when the rail is reached with jump still held.
        canJump = false;
        
        isGrinding = true;
        
        grindingOnThis = grind;
        // Kinematic so gravity and collisions do not fight the scripted rail path.
        rigidbody.isKinematic = true;
        // The part index and travel direction come from the rail from the current position and
        // facing.
        grindPartId = grind.GetComponent<Grind>().GetGrindPartId(transform.position);
        grindDirection = grind.GetComponent<Grind>().GetGrindDirection(transform.forward, grindPartId);
        // When the chosen direction points off an end of the rail (backward from the first point
        // or forward from the last), the index is moved one step inward.
        if (grindDirection < 0 && grindPartId == 0) {
            grindPartId++;
        }
        if (grindDirection > 0 && grindPartId == grind.GetComponent<Grind>().GetNumberOfPoints() - 1) {
            grindPartId--;
        }
    }
    
    private void StopGrinding(bool jump) {
        animator.CrossFade("Air", 0.1f);
        
        // Both edge-triggered flags are cleared so the press that ended the grind cannot also jump
        // or start a trick.
        canJump = false;
        canStunt = false;
        isGrinding = false;
        
        grindingOnThis = null;
        rigidbody.isKinematic = false;
        
        // Blocks OnTriggerEnter from grabbing the same rail again as the body passes through its
        // trigger.
        grindCD = 0.5f;
        
        if (jump) {
            Vector3 f = transform.forward;
            Vector3 r = transform.right;
            if (Input.GetAxis("Horizontal") != 0 || Input.GetAxis("Vertical") != 0) {
                // The impulse is (input direction × speed capped at 0.5 + up × 2) × 3: a vertical
                // 6 plus up to 1.5 per input axis, letting input steer the exit.
                rigidbody.AddForce(((Input.GetAxis("Vertical") * f * Mathf.Clamp(movementSpeed, 0, 0.5f) + 
                                    Input.GetAxis("Horizontal") * r * Mathf.Clamp(movementSpeed, 0, 0.5f) + 
                                    Vector3.up * 2)) * 3, ForceMode.Impulse);
            }
            else {
                // With no directional input the exit goes forward along the rail.
                rigidbody.AddForce(((f * Mathf.Clamp(movementSpeed, 0, 0.5f) + 
                                    Vector3.up * 2)) * 3, ForceMode.Impulse);
            }
        }
    }
    
    private IEnumerator Stunt() {
        
        canStunt = false;
        isStunting = true;
        
        // Cycles 1, 2, 3, 1...: with 0 it gives 1, with 3 it gives 1.
        lastStuntId = (lastStuntId % numberOfStunts) + 1;
        
        animator.CrossFade("Stunt " + lastStuntId, 0.1f);
        audio.PlayOneShot(trickSounds[Random.Range(0, trickSounds.Length)], 0.7f);
        yield return new WaitForSeconds(0.2f);
        
        transform.Find("Particles").particleSystem.enableEmission = true;
        // Each trick takes 0.75 s off the run time; ManageTime clamps it back to 0 if it goes
        // negative.
        elapsedTime -= 0.75f;
        
        yield return new WaitForSeconds(0.2f);
        transform.Find("Particles").particleSystem.enableEmission = false;
        yield return new WaitForSeconds(0.2f);
        
        // isStunting stays true for 0.6 s in total; landing during that window makes ManageAir
        // call Crash.
        isStunting = false;
        canStunt = true;
    }
    
    private void Jump() {
        // Same impulse shape as a rail jump-off: horizontal part at most 0.5 × 3 = 1.5, vertical
        // 6.
        rigidbody.AddForce(((transform.forward * Mathf.Clamp(movementSpeed, 0, 0.5f) + 
                            Vector3.up * 2)) * 3, ForceMode.Impulse);
        // Tilts forward 5° upward around the right axis at take-off.
        transform.forward = Quaternion.AngleAxis(-5, transform.right) * transform.forward;
        canJump = false;
        canStunt = false;
        audio.PlayOneShot(jumpSound);
        audio.PlayOneShot(jumpSound2, 0.5f);
    }
    
    private void ManageAnimation() {
        animator.SetFloat("MovementSpeed", movementSpeed);
        animator.SetBool("InAir", !isOnFloor);
    }
    
    private void ManageCamera() {
        if (!hasCrashed) {
            // Camera sits 4 behind and 6 − min(2·speed, 2) above, so it drops from 6 at rest to 4
            // at speed 1 or more, easing in at deltaTime × 4 per frame.
            mainCam.position = Vector3.Lerp(mainCam.position, transform.position - transform.forward * 4 + transform.up * (6 - Mathf.Clamp(movementSpeed * 2, 0, 2)), Time.deltaTime * 4f);
        }
        else {  
            mainCam.position = Vector3.Lerp(mainCam.position, transform.position - transform.forward * 5 + transform.up * 5, Time.deltaTime * 4f);
        }
        // The field of view widens with speed: 60 at rest, 65 at speed 1.
        mainCam.camera.fieldOfView = Mathf.Lerp(60, 70, movementSpeed * 0.5f);
        
        // fCast is the point the camera currently looks at, at the player's distance; blending it
        // toward the new target smooths the turn.
        Vector3 fCast = mainCam.position + mainCam.forward * Vector3.Distance(mainCam.position, transform.position);
        if (!hasCrashed) {
            // The blend factor deltaTime × 50 (about 0.83 at 60 fps) makes the normal camera turn
            // almost at once.
            mainCam.LookAt(Vector3.Lerp(fCast, transform.position + transform.forward * 3, Time.deltaTime * 50f), Vector3.up);
        }
        else {
            // After a crash the camera tracks the ragdoll's Center bone, since the root no longer
            // moves with the body.
            mainCam.LookAt(Vector3.Lerp(fCast, model.Find("Armature").Find("Center").position, Time.deltaTime * 50f), Vector3.up);
        }
    }
    
    private void ManageCameraGrind() {
        if (!hasCrashed) {
            // While grinding the camera also pulls back up to 2 more units with speed.
            mainCam.position = Vector3.Lerp(mainCam.position, transform.position - transform.forward * (4 + Mathf.Clamp(movementSpeed * 2, 0, 2)) + transform.up * (6 - Mathf.Clamp(movementSpeed * 2, 0, 2)), Time.deltaTime * 4f);
        }
        else {  
            mainCam.position = Vector3.Lerp(mainCam.position, transform.position - transform.forward * 5 + transform.up * 5, Time.deltaTime * 4f);
        }
        mainCam.camera.fieldOfView = Mathf.Lerp(60, 70, movementSpeed * 0.5f);
        
        Vector3 fCast = mainCam.position + mainCam.forward * Vector3.Distance(mainCam.position, transform.position);
        if (!hasCrashed) {
            // deltaTime × 5 turns ten times slower than the normal camera, so rail corners sweep
            // more gently.
            mainCam.LookAt(Vector3.Lerp(fCast, transform.position + transform.forward * 3, Time.deltaTime * 5f), Vector3.up);
        }
        else {
            mainCam.LookAt(Vector3.Lerp(fCast, model.Find("Armature").Find("Center").position, Time.deltaTime * 5f), Vector3.up);
        }
    }
    
    private void ManageLeaning() {
        if (isOnFloor) {
            float frontDist = 0;
            float rearDist = 0;
            float rightDist = 0;
            float leftDist = 0;
            RaycastHit hit;
            // Four downward rays from 0.8 above, offset 0.1 front, back, right and left, each 1.6
            // long; hit distance − 0.8 is how far that ground lies below the pivot, and a miss
            // leaves 0.
            if (Physics.Raycast(transform.position + transform.forward * 0.1f + transform.up * 0.8f, Vector3.down, out hit, 1.6f, LayerMask.GetMask("Platform"))) {
                frontDist = hit.distance - 0.8f;
            } 
            if (Physics.Raycast(transform.position - transform.forward * 0.1f + transform.up * 0.8f, Vector3.down, out hit, 1.6f, LayerMask.GetMask("Platform"))) {
                rearDist = hit.distance - 0.8f;
            } 
            if (Physics.Raycast(transform.position + transform.right * 0.1f + transform.up * 0.8f, Vector3.down, out hit, 1.6f, LayerMask.GetMask("Platform"))) {
                rightDist = hit.distance - 0.8f;
            } 
            if (Physics.Raycast(transform.position - transform.right * 0.1f + transform.up * 0.8f, Vector3.down, out hit, 1.6f, LayerMask.GetMask("Platform"))) {
                leftDist = hit.distance - 0.8f;
            } 
            
            // Pitch comes from the front/rear height difference over a 0.2 base: front 0.05 lower
            // than rear gives atan(0.05 / 0.2) ≈ 14° nose down.
            Vector3 angl = new Vector3(0.2f, frontDist - rearDist, 0);
            float yAngl = Vector3.Angle(angl, Vector3.right) * (angl.y < 0 ? -1 : 1);
            angl = new Vector3(0.2f, rightDist - leftDist, 0);
            // Roll uses the right/left difference with the opposite sign, and the yaw target below
            // also has the roll subtracted, so a sideways slope also turns the board.
            float zAngl =  Vector3.Angle(angl, Vector3.right) * (angl.y > 0 ? -1 : 1);
            
            // On victory the board is eased flat.
            if (hasWon) {
                yAngl = 0;
                zAngl = 0;
            }
            
            transform.eulerAngles = Utility.RotSlerp(transform.eulerAngles, new Vector3(yAngl, transform.eulerAngles.y - zAngl, zAngl), Time.deltaTime * 5);
            // Purely visual: the model rolls up to 15° against the steering input, easing at
            // deltaTime × 5.
            model.localEulerAngles = Utility.RotSlerp(model.localEulerAngles, new Vector3(0, 0, hasWon ? 0 : -Input.GetAxis("Horizontal") * 15) , Time.deltaTime * 5);
        }
        else {
            Vector3 angl = new Vector3(rigidbody.velocity.x, -5, rigidbody.velocity.z);
            // Airborne pitch follows velocity: rising at (3, 4, 0) gives an angle of about 112° to
            // (3, −5, 0), divided by 9 and negated, so about 12° nose up.
            float yAngl = (Vector3.Angle(angl, rigidbody.velocity) / 9) * (rigidbody.velocity.y > 0 ? -1 : 1);
            transform.eulerAngles = Utility.RotSlerp(transform.eulerAngles, new Vector3(yAngl, transform.eulerAngles.y, 0), Time.deltaTime * 5);
        }
    }
    
    private void ManageCrash() {
        // No checks on rails or after a crash has already happened.
        if (hasCrashed || isGrinding) {
            return;
        }
        
        Debug.DrawRay(transform.position + transform.up * 0.3f, transform.forward * 0.8f, Color.black);
        // Four forward probes at heights 0.3, 0.7, 1.4 and 2.0 hit Platform and Obstacle layers;
        // only the lowest ApplyMovement ray at 0.01 is used for climbing, so anything reaching 0.3
        // up within 0.8 ends the run.
        if (Physics.Raycast(transform.position + transform.up * 0.3f, transform.forward, 0.8f, LayerMask.GetMask("Platform", "Obstacle"))) {
            Crash();
            return;
        }
        Debug.DrawRay(transform.position + transform.up * 0.7f, transform.forward * 0.5f, Color.black);
        if (Physics.Raycast(transform.position + transform.up * 0.7f, transform.forward, 0.5f, LayerMask.GetMask("Platform", "Obstacle"))) {
            Crash();
            return;
        }
        Debug.DrawRay(transform.position + transform.up * 1.4f, transform.forward * 0.5f, Color.black);
        if (Physics.Raycast(transform.position + transform.up * 1.4f, transform.forward, 0.5f, LayerMask.GetMask("Platform", "Obstacle"))) {
            Crash();
            return;
        }
        Debug.DrawRay(transform.position + transform.up * 2, transform.forward * 0.5f, Color.black);
        if (Physics.Raycast(transform.position + transform.up * 2, transform.forward, 0.5f, LayerMask.GetMask("Platform", "Obstacle"))) {
            Crash();
            return;
        }
    }
    
    private void ManageAir() {
        if (!hasCrashed) {
            // isOnFloor still holds last frame's value here, so this branch fires only on the
            // frame the ground is reached again.
            if (!isOnFloor && !IsInAir()) {
                if (isStunting) {
                         // Touching down while a trick is still running counts as a crash.
                         Crash();
                } else {
                    Land();
                }
            }
        }
        isOnFloor = !IsInAir();
    }
    
    private void ManageLoopSounds() {
        // Rolling volume is (speed + 0.5) × 2 and only while rolling on the ground; the grind loop
        // fades in by 10% per frame and cuts out at once.
        roller.volume = !isGrinding && isOnFloor && !hasCrashed ? (movementSpeed + 0.5f) * 2 : 0;
        grinder.volume = isGrinding ? Mathf.Lerp(grinder.volume, 1f, 0.1f) : 0;
    }
    private void Land() {
        // Landing sounds are limited to one every 0.5 s of level time, so bouncing on uneven
        // ground does not stack them.
        if (Time.timeSinceLevelLoad - timeOfLastLand > 0.5f) {
            timeOfLastLand = Time.timeSinceLevelLoad;
            audio.PlayOneShot(landSound);
        }
    }
    
    private void ManageTime() {
        elapsedTime += Time.deltaTime;
        // 5999.4 s is 99:59.4, the largest value the mm:ss.s display fits; the lower bound absorbs
        // trick bonuses that would push time negative.
        elapsedTime = Mathf.Clamp(elapsedTime, 0.0f, 5999.4f); // keep time between 0 and 99:59.4
    }
    
    public void CollectItem(Transform whichOne) {
        // Pickups after a crash are ignored entirely, so they cannot finish the run.
        if (hasCrashed) return;
        collectedBoxes++;
        
        boxes.Remove(whichOne);
        
        // Win runs on the call that brings the count to totalBoxes.
        if (collectedBoxes == totalBoxes) {
            Win();
        }
        if (Time.timeSinceLevelLoad - timeOfLastCollect > 0.5f) {
            timeOfLastCollect = Time.timeSinceLevelLoad;
            audio.PlayOneShot(collectSound);
        }
    }
    
    public void Win() {
        hasWon = true;
        // Leaving the rail with a jump restores physics so the body can settle.
        if (isGrinding) {
            StopGrinding(true);
        }
        // Writing scoreboard
        float seconds = Mathf.FloorToInt(elapsedTime * 10) / 10f - Mathf.FloorToInt(elapsedTime / 60.0f) * 60;
        float minutes = Mathf.FloorToInt(elapsedTime / 60.0f);
        UICam.Find("Victory").Find("Score").GetComponent<TextMesh>().text = 
                            (minutes > 0 ? (minutes >= 10 ? "" + minutes : "0" + minutes) : "00") +
                            ":" +
                            (seconds > 0 ? (seconds >= 10 ? "" + seconds : "0" + seconds) : "00");
        UICam.Find("Victory").Find("Score").Find("Shadow").GetComponent<TextMesh>().text = 
                            (minutes > 0 ? (minutes >= 10 ? "" + minutes : "0" + minutes) : "00") +
                            ":" +
                            (seconds > 0 ? (seconds >= 10 ? "" + seconds : "0" + seconds) : "00");
        
        // The -1 check stores the first finished run as the best even though -1 is smaller than
        // any time.
        if (elapsedTime < bestTime || bestTime == -1) {
            bestTime = elapsedTime;
            PlayerPrefs.SetFloat("MSBTD_time", bestTime);
        }
        
        seconds = Mathf.FloorToInt(bestTime * 10) / 10f - Mathf.FloorToInt(bestTime / 60.0f) * 60;
        minutes = Mathf.FloorToInt(bestTime / 60.0f);
        UICam.Find("Victory").Find("Best score").GetComponent<TextMesh>().text = 
                            (minutes > 0 ? (minutes >= 10 ? "" + minutes : "0" + minutes) : "00") +
                            ":" +
                            (seconds > 0 ? (seconds >= 10 ? "" + seconds : "0" + seconds) : "00");
        UICam.Find("Victory").Find("Best score").Find("Shadow").GetComponent<TextMesh>().text = 
                            (minutes > 0 ? (minutes >= 10 ? "" + minutes : "0" + minutes) : "00") +
                            ":" +
                            (seconds > 0 ? (seconds >= 10 ? "" + seconds : "0" + seconds) : "00");

        // The record label shows only when this run's time became the stored best.
        UICam.Find("Victory").Find("New record").gameObject.SetActive(bestTime == elapsedTime);
        
        UICam.GetComponent<Animator>().CrossFade("Victory", 0.1f);
        StartCoroutine(QuickishVictoryAnim());
    }
    
    public IEnumerator QuickishVictoryAnim() {
        float timeElapsed = 0;
        yield return new WaitForSeconds(0.5f);
        while (timeElapsed < 0.45f) {
            yield return null;
            // canSkipScore is set by ManageVictory once jump is released, so the press that
            // collected the last box cannot skip the score screen; skipping sets canLeaveGame,
            // which starts the second release gate.
            if (Input.GetAxis("Jump") != 0 && canSkipScore) {
                UICam.GetComponent<Animator>().CrossFade("Aftervictory", 0.1f);
                canLeaveGame = true; 
                yield break;
            }
        }
    }
    
    public void Crash() {
        hasCrashed = true;
        isGrinding = false;
        audio.PlayOneShot(deathSounds[Random.Range(0, deathSounds.Length)], 0.7f);
        // All child bodies, the root included, switch to physics to form the ragdoll.
        foreach (Rigidbody part in transform.GetComponentsInChildren<Rigidbody>()) {
            part.isKinematic = false;
            if (part.transform.name == "Center") {
               if (isStunting) {
                   // The Center bone is flung forward with (1 + speed)² × 15, or × 50 during a
                   // trick: at speed 1 that is 60 or 200.
                   part.velocity = transform.forward * Mathf.Pow(1 + movementSpeed, 2) * 50;
               }
               else {
                    part.velocity = transform.forward * Mathf.Pow(1 + movementSpeed, 2) * 15;
               }
            }
            if (part.transform.name == "Skate") {
                 // The skate is thrown backward in proportion to speed with a small upward kick.
                 part.velocity = -transform.forward * movementSpeed * 5 + transform.up;
            }
        }
        movementSpeed = 0;
        // The animator is disabled so it stops posing the ragdoll bones.
        animator.enabled = false;

        UICam.GetComponent<Animator>().CrossFade("Wasted", 0.2f);
        mainCam.GetComponent<GrayscaleEffect>().enabled = true;
        
        StartCoroutine(SlowDeath());

        audio.PlayOneShot(crashSound);
        audio.PlayOneShot(crashSound2);
    }
    
    public IEnumerator SlowDeath() {
        // Half-speed time stretches this loop's one scaled second to about two real seconds.
        Time.timeScale = 0.5f;
        float timeElapsed = 0;
        Projector proj = transform.Find("Shadow").GetComponent<Projector>();
        while (timeElapsed < 1) {
            // The shadow projector fades out over the first half of the loop; Mathf.Lerp clamps
            // its factor at 1 after that.
            proj.farClipPlane = Mathf.Lerp(8, 0, timeElapsed * 2);
            yield return null;
            timeElapsed += Time.deltaTime;
        }
        audio.PlayOneShot(crashSound3);
        // Normal speed returns before the 3 s wait, so that wait is real time.
        Time.timeScale = 1;
        yield return new WaitForSeconds(3);
        StartCoroutine(RestartLevel());
    }
    
    private IEnumerator RestartLevel() {
        UICam.GetComponent<Animator>().Play("Fade out");
        // The fade animation gets 0.5 s of scaled time before the current scene reloads.
        yield return new WaitForSeconds(0.5f);
        Application.LoadLevel(Application.loadedLevel);
    }
    
    private IEnumerator LeaveLevel() {
        UICam.GetComponent<Animator>().Play("Fade out");
        yield return new WaitForSeconds(0.5f);
        // Loads the scene named "Exit" after the same fade.
        Application.LoadLevel("Exit");
    }
    
    public void SquishPart() {
        // Only makes sound after a crash, limited to one every 0.2 s.
        if (!hasCrashed) return;
        if (Time.timeSinceLevelLoad - timeOfLastSquish > 0.2f) {
            timeOfLastSquish = Time.timeSinceLevelLoad;
            audio.PlayOneShot(crashSound);
        }
    }
    
    void OnGUI() {
        // A new style is built on each OnGUI call, so the size and alignment changes below do not
        // carry over between calls.
        GUIStyle style = new GUIStyle();
        style.font = myFont;
        if (!hasWon) {
            style.alignment = TextAnchor.MiddleLeft;
            LabelShadow(new Rect(Screen.width * 0.03f, Screen.height * 0.8f, 300, Screen.height * 0.2f),
                "WASD/ZQSD to move, space to jump.\nPress space in-air to do a trick and win some time!\nPress escape to restart.",
                style);
            
            style.alignment = TextAnchor.UpperRight;
            // The box counter uses 7% of screen height as the font size, and the time labels below
            // use a third of that.
            style.fontSize = Mathf.RoundToInt(Screen.height * 0.07f);
            LabelShadow(new Rect(Screen.width * 0.8f, Screen.height * 0.85f, Screen.width * 0.17f, Screen.height * 0.2f), 
                collectedBoxes + "/" + totalBoxes, 
                style);
            
            // Same mm and ss.s split as Win: 125.0 s gives 2 minutes and 5.0 seconds, shown as
            // "02" and "05".
            float seconds = Mathf.FloorToInt(elapsedTime * 10) / 10f - Mathf.FloorToInt(elapsedTime / 60.0f) * 60;
            float minutes = Mathf.FloorToInt(elapsedTime / 60.0f);
            style.alignment = TextAnchor.LowerLeft;
            style.fontSize = style.fontSize / 3;
            LabelShadow(new Rect(Screen.width * 0.85f, Screen.height * 0.8f, Screen.width * 0.1f, Screen.height * 0.18f), 
                "Time:", 
                style);
            style.alignment = TextAnchor.LowerRight;
            LabelShadow(new Rect(Screen.width * 0.822f, Screen.height * 0.8f, Screen.width * 0.1f, Screen.height * 0.18f), 
                (minutes > 0 ? (minutes >= 10 ? "" + minutes : "0" + minutes) : "00"), 
                style);
            style.alignment = TextAnchor.LowerLeft;
            LabelShadow(new Rect(Screen.width * 0.925f, Screen.height * 0.8f, Screen.width * 0.1f, Screen.height * 0.18f), 
                ":", 
                style);
            LabelShadow(new Rect(Screen.width * 0.93f, Screen.height * 0.8f, Screen.width * 0.1f, Screen.height * 0.18f), 
                (seconds > 0 ? (seconds >= 10 ? "" + seconds : "0" + seconds) : "00"), 
                style);
        }
        else {
            style.alignment = TextAnchor.MiddleLeft;
            LabelShadow(new Rect(Screen.width * 0.03f, Screen.height * 0.8f, 300, Screen.height * 0.2f),
                "Press space to restart,\nor escape to quit.",
                style);
        }
    }
    
    private void LabelShadow(Rect where, string what, GUIStyle style) {
        // Draws black first, then light grey shifted 1 px right and 2 px up, giving a drop shadow;
        // the style is left set to light grey.
        style.normal.textColor = Color.black;
        GUI.Label(where, what, style);
        style.normal.textColor = new Color(0.9f, 0.9f, 0.9f);
        where.x += 1;
        where.y -= 2;
        GUI.Label(where, what, style);
    }
    
    public bool IsInAir() {
        // Counts as grounded when Platform lies within 0.15 below the pivot (a 0.3 ray cast down
        // from 0.15 above).
        return !Physics.Raycast(transform.position + Vector3.up * 0.15f, Vector3.down, 0.3f, LayerMask.GetMask("Platform"));
    }
}
