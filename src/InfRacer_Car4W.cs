/*
 * Moves the player car sideways across the road and tilts its body, using either tilt
 * (accelerometer) input or on-screen left and right buttons. Forward speed lives in
 * InfRacer_GameManager: this component reads curSpeed and accelFactor from it and writes back
 * accelFactor, boostSpeed and brake calls. Start fetches the manager, the saved control mode and
 * the vehicle's handling, so it must run before Update does anything. Hitting traffic costs health
 * and either starts a blinking respawn or ends the game. Side trigger zones push the car back
 * toward the road and hold the brake while it stays in them.
 */
using System.Collections;
using UnityEngine;

public class InfRacer_Car4W : MonoBehaviour
{
    /// <summary>
    /// Half-width of the lateral range: tilt mode clamps x to plus or minus this value, and the
    /// touch moves head toward those edges.
    /// </summary>
    public float sideTargetPoint;

    [HideInInspector]
    public bool isMovingLeft = false;
    [HideInInspector]
    public bool isMovingRight = false;

    bool isSensorMoving;
    /// <summary>
    /// Only x is ever written, so y and z stay zero and the length checks in Update measure x
    /// alone.
    /// </summary>
    Vector3 dir;

    public float sideSpeed = 5.0f;
    public float turnSpeed = 5.0f;
    public float maxTurnAngle = 10.0f;
    float sideSpringSpeed = 5.0f;
    private float initZPos;
    float accel;

    public GameObject FullBody; 
    public GameObject CarBody;
    public GameObject[] Weapons;
    public GameObject[] SrcPoints;
    public GameObject[] Heroes;   
    private InfRacer_GameManager gameManager;
    bool isShooting;
    float defSpeed;

	public GameObject hitEffect;
	GameObject bgmObj;
	GameObject vfxObj;
	public GameObject NOS;
	public float boostSpeed = 1.2f;
	MyVehicleProp myVehProp;
	AudioSource carAudio;

	public GameObject DriverCam;
	public int health = 3;
	public float minEngineSoundPitch = 0.75f;
	public float maxEngineSoundPitch = 1.75f;

	/// <summary>
	/// Lean angle in degrees on CarBody's z axis; sideSpringSpeed is the Slerp rate used to reach
	/// it.
	/// </summary>
	float sideSpringFactor = 8.0f;
	float roundedAccelValue;

	float AccelerometerUpdateInterval = 1.0f / 60.0f;
	float LowPassKernelWidthInSeconds = 1.0f;
	/// <summary>
	/// Blend weight per call of LowPassFilterAccelerometer: 0.08 moves the stored value 8% of the
	/// way toward each new reading.
	/// </summary>
	float LowPassFilterFactor = 0.08f;	
	Vector3 lowPassValue = Vector3.zero;

	public GameObject LSkidEmitter;
	public GameObject RSkidEmitter;

	/// <summary>
	/// Tilt is the default until Start reads the saved preference; SetControl can change it later.
	/// </summary>
	int playerControl = GameData.CONTROL_TILT_ID;
	public GameObject LSparkEmitter;
	public GameObject RSparkEmitter;
	public GameObject CollisionSpark;

	float handlingFactor = 2.0f;
	float baseAdditionalHandling=0.1f;

	float myVehHandling;

	int VehId;

	public GameObject BrakeLight;


    // Use this for initialization
    void Start()
    {
        bgmObj = GameObject.FindGameObjectWithTag("bgm");
        vfxObj = GameObject.FindGameObjectWithTag("vfx");       
        myVehProp = this.gameObject.GetComponent<MyVehicleProp>();

		playerControl = PlayerPrefs.GetInt(GameData.PREFS_PLAYER_CONTROL_INF, GameData.CONTROL_TILT_ID);
		VehId = this.GetComponent<MyVehicleProp>().vehId;
		health = myVehProp.lives;

		float[] vehHandlingArray = PlayerPrefsX.GetFloatArray(GameData.PREFS_VEH_HANDLING);
		// VehId is 1-based here, so the saved array must hold at least VehId entries.
		myVehHandling = vehHandlingArray[VehId - 1];
		// Example: a handling of 5 gives 2.0 + (0.5 * 0.1) = 2.05, and a handling of 10 gives 2.1.
		handlingFactor = handlingFactor + ( ( myVehHandling / 10.0f ) * baseAdditionalHandling);                

        initZPos = this.transform.position.z;
        gameManager = GameObject.FindGameObjectWithTag("GameM").GetComponent<InfRacer_GameManager>();
        for (int i = 0; i < Heroes.Length; i++)
        {
            Heroes[i].SetActive(true);
        }
        defSpeed = gameManager.speed;         

		// Seeds the filter with the current reading so early filtered values don't climb up from
		// zero.
		lowPassValue = Input.acceleration;

		if (LSkidEmitter) {			
			LSkidEmitter.SetActive (true);
		}
		if (RSkidEmitter) {			
			RSkidEmitter.SetActive (true);
		}
    }

    // Update is called once per frame
    void Update()
    {        
        if (playerControl == GameData.CONTROL_TILT_ID)//utilize the gyro control
        {   
            dir.x = Input.acceleration.x;

            if (dir.sqrMagnitude > 1)
                dir.Normalize();

            // Example: tilt 0.5, deltaTime 0.016, sideSpeed 5 and accelFactor 1 give 0.5 * 0.016 *
            // 5 * 4 * 2 = 0.16 units this frame.
            dir *= Time.deltaTime * sideSpeed * 4.0f * (gameManager.accelFactor * 2.0f);

            // A stopped car does not slide sideways.
            if (gameManager.curSpeed > 0)
            {
                transform.Translate(dir.x, 0, 0);
            }

            // At either edge, x is pinned and the body straightens in world space instead of
            // leaning.
            if (transform.position.x >= sideTargetPoint)
            {
                transform.position = new Vector3(sideTargetPoint, transform.position.y, transform.position.z);

                Quaternion target = Quaternion.Euler(0, 0, 0);
                // Dampen towards the target rotation
                CarBody.transform.rotation = Quaternion.Slerp(CarBody.transform.rotation, target,Time.deltaTime * turnSpeed);

            }            
            else if (transform.position.x <= -sideTargetPoint)
            {
                transform.position = new Vector3(-sideTargetPoint, transform.position.y, transform.position.z);

                Quaternion target = Quaternion.Euler(0, 0, 0);
                // Dampen towards the target rotation
                CarBody.transform.rotation = Quaternion.Slerp(CarBody.transform.rotation, target, Time.deltaTime * turnSpeed);
            }
            else
            {
                // Used as the yaw (Euler y) below. Example: 2.05 * 10 * 0.3 = 6.15, which clamps
                // to 2.5, so any tilt above about 0.12 saturates.
                float zAngle = Mathf.Clamp(handlingFactor * maxTurnAngle * Input.acceleration.x, -2.5f, 2.5f);

                // Leaning needs speed 10 or more and a filtered tilt past the ±0.1 dead zone; each
                // filter call advances the average, so a frame that reaches the second test blends
                // twice.
                if (gameManager.curSpeed >= 10.0f && LowPassFilterAccelerometer().x > 0.1f)
                {
                    CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(CarBody.transform.localRotation.x, zAngle, sideSpringFactor), Time.deltaTime * sideSpringSpeed);
                }
                else if (gameManager.curSpeed >= 10.0f && LowPassFilterAccelerometer().x < -0.1f)
                {
                    CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(CarBody.transform.localRotation.x, zAngle, -sideSpringFactor), Time.deltaTime * sideSpringSpeed);
                }
                else if (gameManager.curSpeed > 1.0f) {
                    CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(CarBody.transform.localRotation.x, zAngle, 0), Time.deltaTime * sideSpringSpeed);                     
				}
                else
                {
                    // At speed 1 or less the whole body eases back to its rest rotation.
                    CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * sideSpringSpeed);                     
                }
            }

        } 
        else if (playerControl == GameData.CONTROL_TOUCH_ID)//utilize the touch control
        {
            // Left is tested first, so it wins when both buttons are held.
            if (InputControlButton.isLeftPressed)
            {
				MoveLeft();
            }
            else if (InputControlButton.isRightPressed)
            {
				MoveRight();
            }
            else
            {                                
                // localRotation.x and .y are quaternion components, not Euler angles, so used as
                // degrees they ease the pitch and yaw back nearly level along with the z lean.
                CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(CarBody.transform.localRotation.x, CarBody.transform.localRotation.y, 0), Time.deltaTime * sideSpringSpeed);                

                // Clearing both flags lets ChangeCarRotation ease the yaw back to straight.
                isMovingLeft = false;
                isMovingRight = false;
            }            

            if (gameManager.curSpeed > 1.0f)
            {
                ChangeCarRotation();
            }
        }
    }

	public void ApplyNOS(){
		// The game manager multiplies curSpeed by boostSpeed; StopNOS restores 1.0.
		gameManager.boostSpeed = boostSpeed;
		gameManager.TurnONNOSEffect ();
	}

	public void StopNOS(){
		gameManager.boostSpeed = 1.0f;
		gameManager.TurnOffNOSEffect ();
	}

	/// <summary>
	/// MoveTowards never overshoots, so x stops exactly at sideTargetPoint and this branch keeps
	/// running while the button is held, keeping the lean and the right flag. Example: 5 * 0.016 *
	/// (1 * 2.05) = 0.164 units per frame.
	/// </summary>
	public void MoveRight()
	{	
		if (transform.position.x <= sideTargetPoint )
		{
			CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(CarBody.transform.localRotation.x, CarBody.transform.localRotation.y, sideSpringFactor), Time.deltaTime * sideSpringSpeed);                

			isMovingLeft = false;
			isMovingRight = true;
			transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(sideTargetPoint, this.transform.position.y, this.transform.position.z), sideSpeed * Time.deltaTime * (gameManager.accelFactor * handlingFactor));  
		}
		else 
		{
			isMovingLeft = false;
			isMovingRight = false;
		}
	}


	/// <summary>
	/// Mirror of MoveRight, toward -sideTargetPoint with a negative lean.
	/// </summary>
	public void MoveLeft()
	{		
		if (transform.position.x >= -sideTargetPoint)
		{
			CarBody.transform.localRotation = Quaternion.Slerp(CarBody.transform.localRotation, Quaternion.Euler(CarBody.transform.localRotation.x, CarBody.transform.localRotation.y, -sideSpringFactor), Time.deltaTime * sideSpringSpeed);                

			isMovingLeft = true;
			isMovingRight = false;

			transform.position = Vector3.MoveTowards(this.transform.position, new Vector3(-sideTargetPoint, this.transform.position.y, this.transform.position.z), sideSpeed * Time.deltaTime * (gameManager.accelFactor * handlingFactor));  
		}
		else 
		{
			isMovingLeft = false;
			isMovingRight = false;
		}		
	}

    /// <summary>
    /// Yaws the whole car toward ±maxTurnAngle while a touch move is active, and toward straight
    /// otherwise, at a rate of deltaTime * 2.
    /// </summary>
    void ChangeCarRotation()
    {
        if (isMovingLeft)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, -maxTurnAngle, 0), Time.deltaTime * 2.0f);
        }
        else if (isMovingRight)
        {
            transform.rotation = Quaternion.Slerp(transform.rotation, Quaternion.Euler(0, maxTurnAngle, 0), Time.deltaTime * 2.0f);
        }
        else
        {
            transform.rotation = Quaternion.Lerp(transform.rotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * 2.0f);
        }
    }

    void ChangeCarZRotation()
    {
        if (isMovingLeft)
        {
            CarBody.transform.rotation = Quaternion.Slerp(CarBody.transform.rotation, Quaternion.Euler(0,0,-8), Time.deltaTime * 2.0f);
        }
        else if(isMovingRight)
        {
            CarBody.transform.rotation = Quaternion.Slerp(CarBody.transform.rotation, Quaternion.Euler(0, 0, 8), Time.deltaTime * 2.0f);
        }
        else
        {
            CarBody.transform.rotation = Quaternion.Lerp(CarBody.transform.rotation, Quaternion.Euler(0, 0, 0), Time.deltaTime * 2.0f);
        }
    }

    void OnCollisionEnter(Collision col)
    {
		foreach(ContactPoint contact in col.contacts) {
			// One spark is made at each contact point, and each is parented to the car so it moves
			// with it.
			GameObject spark = (GameObject)Instantiate (CollisionSpark, contact.point, CollisionSpark.transform.rotation);
			spark.transform.parent = this.transform;
		}

		// Only objects tagged "traffic_veh" cost health; other collisions only make sparks.
		if (col.transform.CompareTag("traffic_veh"))
		{
			health = health - 1;
			// Example: with 3 lives, the first two traffic hits take the respawn branch and the
			// third ends the run.
			if (health == 0) {				
				
				// In FreeRide the run continues with health at 0. The next hit takes it to -1,
				// which fails this test, so later hits take the respawn branch.
				if (gameManager.challengeType == InfRacer_GameManager.InfiniteRacer_ChallengeType.FreeRide) {

					gameManager.FreeRideRandomAd ();

					gameManager.accelFactor = 0.1f;
					StartCoroutine (ReSpawnEffect ());
				} else {
					
					gameManager.GameOver ();
				}
			} else {
				
				// Cuts accelFactor, which also scales sideways speed in both control modes.
				gameManager.accelFactor = 0.1f;
				StartCoroutine (ReSpawnEffect ());
			}
		}
    }

	/// <summary>
	/// Runs every physics step inside a trigger, so a wall zone pushes the car 0.1 units inward per
	/// step and keeps the brake applied. The left zone pushes toward +x and the right toward -x.
	/// </summary>
	void OnTriggerStay(Collider col){
		if (col.transform.CompareTag ("left")) {
			gameManager.OnBrakeApplied ();
			transform.position = new Vector3 (transform.position.x + 0.1f, transform.position.y, transform.position.z);
			LSparkEmitter.SetActive (true);
		} else if (col.transform.CompareTag ("right")) {
			gameManager.OnBrakeApplied ();
			transform.position = new Vector3 (transform.position.x - 0.1f, transform.position.y, transform.position.z);
			RSparkEmitter.SetActive (true);
		} else {			
			gameManager.OnBrakeReleased ();
			LSparkEmitter.SetActive (false);
			RSparkEmitter.SetActive (false);
		}
	}

	/// <summary>
	/// The zones are checked separately, so each exit releases only its own sparks.
	/// </summary>
	void OnTriggerExit(Collider col){
		if (col.transform.CompareTag ("left")) {
			gameManager.OnBrakeReleased ();
			LSparkEmitter.SetActive (false);
		}

		if (col.transform.CompareTag ("right")) {
			gameManager.OnBrakeReleased ();
			RSparkEmitter.SetActive (false);
		}
	}

    /// <summary>
    /// Six cycles of 0.1 s hidden and 0.1 s shown make the car blink for about 1.2 s.
    /// </summary>
    IEnumerator ReSpawnEffect()
    {
        int i = 0;

        while (i < 6)
        {
            FullBody.SetActive(false);
            yield return new WaitForSeconds(0.1f);
            FullBody.SetActive(true);
            yield return new WaitForSeconds(0.1f);
            i++;
        }

        // The car is left visible even if the last wait ended mid-cycle.
        FullBody.SetActive(true);
    }

	IEnumerator PlayHitEffect(){
		hitEffect.SetActive (true);
		yield return new WaitForSeconds (0.4f);
		hitEffect.SetActive (false);
	}


	/// <summary>
	/// Exponential moving average of the accelerometer. Example: stored 0 and reading 1 give 0.08,
	/// then 0.1536 on the next call.
	/// </summary>
	Vector3 LowPassFilterAccelerometer() {
		lowPassValue = Vector3.Lerp(lowPassValue, Input.acceleration, LowPassFilterFactor);
		return lowPassValue;
	}		

	/// <summary>
	/// Takes effect on the next Update, which branches on this value every frame.
	/// </summary>
	public void SetControl(int ctrl){
		playerControl = ctrl;
	}


	//------------------------------------------------------------------ BrakeLights

	public void TurnOnBrakeLights(){
		BrakeLight.SetActive (true);
	}

	public void TurnOffBrakeLights(){
		BrakeLight.SetActive (false);
	}
}
