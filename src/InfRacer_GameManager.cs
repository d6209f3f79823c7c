using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.UI;

public class InfRacer_GameManager : MonoBehaviour {

    public InfiniteRacer_GameEnvironments gameEnvis;
    public InfiniteRacer_ChallengeType challengeType;
    public InfiniteRacer_DirType dirType;
    public TwoWaySide drivingSide;

    public enum InfiniteRacer_GameEnvironments
    {
        BeachDay, BeachEvening, BeachNight, BeachRain,
        ECRDay, ECREvening, ECRNight, ECRRain,
        OMRDay, OMREvening, OMRNight, OMRRain
    }

    public enum InfiniteRacer_ChallengeType
    {
        Endless, TimerMode, FreeRide, ZombieAttack
    }

    public enum InfiniteRacer_DirType
    {
        OneWay, TwoWay
    }

    public enum TwoWaySide
    {
        LeftHandDriving, RightHandDriving
    }

    public int VehId = 1;

    public bool DisableTraffic = false;    
    public float[] LanePoints;
    public GameObject[] TrafficVehs;

    public Vector3 initRoadPos;
    public Quaternion initRoadRot;

    InfRacer_Car4W vehScript;
    public float speed = 80f;
    public float boostSpeed = 1f;
    public float shiftZPos = -800f;
    public float curSpeed = 1f;

	public Quaternion initRot;
    public Vector3 initPos;

    private float playerBoostSpeed = 1f;
    private Transform playerVeh;

    private bool hasMagnet = false;
    private int bulletCnt = 6;

    public bool isReady = false;
    public GameObject PanelIntro;
	public GameObject PanelBlack;
    public GameObject PanelGame;
    public GameObject PanelResult;
    public GameObject PanelPause;
	public GameObject PanelControl;

    public Texture NOSTexture;

    float scorePts = 0f;    
    float dist;

    public GameObject ButtonAccel;
    public GameObject ButtonBrake;

    public Text labelScore;
    public Text labelCloseCalls;
    public Text labelDist;
    public Text labelSpeed;
    public Text labelHiSpeedTimer;
    public Text labelOppLaneTimer;
    public Text labelGameTimer;
    public GameObject highScoreBatch;

    public Text labelResScore;
    public Text labelResCloseCalls;
    public Text labelResDist;
    public Text labelResHiSpeed;
    public Text labelResTrafficViolation;
	public Text labelResScorePts;
	public Text labelResCloseCallsPts;
	public Text labelResDistPts;
	public Text labelResHiSpeedPts;
	public Text labelResTrafficViolationPts;
    public Text labelResCoinsEarned;
    public Text labelResTotCoins;
    public Text labelResHighScore;
    public Text labelResExtraCash;
    public Text labelResDecalBonus;

    public Text labelInfo;
    private bool isGameOver = false;
    public GameObject HideObjs;

    GameObject bgmObj;
    GameObject sfxObj;

    private float trafficDenDist = 150f;
    private int currentWeaponId;
    private bool isPC;
    int playCnt;

    public Text labelTemp;

    [HideInInspector]
    public float accelFactor = 0;
    
    public GameObject TopCam, RearCam;
    private GameObject DriverCam;
    GameObject[] Cams;
    int camIndex = 0;

    public Text debugText;
    public bool isAccelApplied = false;
	public bool isLeftControlPressed =false;
	public bool isRightControlPressed = false;

	public bool isTrafficSignalRed = false;
	bool isAlreadyCalled = false;

	public GameObject UISignal, UISignalRed, UISignalGreen;

	int trafficViolationCnt = 0;
	float hiSpeedTimer = 0;
	float wrongWayTimer = 0;
    float gameTimer = 0;
    private float levelTimer = 90;

	int closeCalls = 0;
    public GameObject GameTimerPanel, HiSpeedTimerPanel, OppLaneTimerPanel, ScorePanel, CloseCallsPanel;
	bool isHiSpeedCalled = false;
	bool isOppLaneCalled = false;

	public Image PopupInfoPanel;
	public Sprite spriteStop, spriteGo, spriteTrafficViolated;

	public Text TextCloseCalls;
	public GameObject PlayerVFXObj;
	AudioSource[] playerAudioSrcs; 
	public AudioClip brakeClip;
	public AudioClip[] hornClip;
	public AudioClip closeCallsClip;

	public float pitchMultiplier = 1f;
	public float lowPitchMin = 1f;
	public float lowPitchMax = 6f;
	public float highPitchMultiplier = 0.25f;
	public float maxRolloffDistance = 500;
    public float dopplerLevel = 1;
	public bool useDoppler = true;
	float pitchIncr = 2f;

	float carEngineSoundVal = 0.1f;

    float myVolSFX = 1f;
    float myVolBGM = 1f;

	bool isBrakeSkidPlayed;

    public RectTransform UI_Element;
    public RectTransform CanvasRect;
    private bool isRightHandDriving = false;
    private float minhighSpeed = 110f;

    private float baseAdditionalSpeed = 20f;
    private float power = 0.1f;
    private float baseAdditionalPower = 0.05f;
    private float brakePower = 1.2f;
    private float baseBrakePower = 0.1f;

    public GameObject PanelTilt, PanelTouch;
    public Button[] controlButtons;
    public Button[] tutoControlButtons;

    private float myVehPower;
    private float myVehSpeed;
    private float myVehBraking;
    private float myVehHandling;
    private int maxTrafficVehs = 6;

    public Material[] weatherMaterials;
    public GameObject rainParticle;
    public Light dirLight;
    public GameObject daySkybox, eveSkybox, nightSkybox, overcastSkybox;

    int challengeTypeId = 1;
    int dirTypeId = 1;
    int envId = 1;
    int weatherId = 1;
    int enviWeatherId = 1;

    float remTime;
    int PtsHiSpeedBonus = 10;
    int PtsOppLaneBonus = 10;
    int PtsCloseCallsBonus = 25;
    int PtsScoreBonus = 2;
    int PtsDistBonus = 25;
    int PtsTimerBonus = 15;
    int PtsTrafficViolation = -100;

    int coinsEarned;
    int updatedCoinsEarned;
    private GameObject plugObj;
    private int isDblCashPurchased;
    public GameObject buttonDoubleCash;
    private int coinsDblBonus = 1;
    
    public AudioClip[] driverVoices;

    void Start () {

        playCnt = PlayerPrefs.GetInt("PREFS_PLAY_COUNT", 0);
        playCnt++;
        PlayerPrefs.SetInt("PREFS_PLAY_COUNT", playCnt);

        bgmObj = GameObject.FindGameObjectWithTag("bgm");
        sfxObj = GameObject.FindGameObjectWithTag("sfx");
        plugObj = GameObject.FindGameObjectWithTag("plug");
       
        VehId = PlayerPrefs.GetInt("PREFS_CUR_VEHID", 1);
        isDblCashPurchased = PlayerPrefs.GetInt(GameData.PREFS_IAP_DBLCASH, 0);        
        if (plugObj)
        {
            MyPluginManager.instance.BannerHide();
            if (MyPluginManager.instance.IsUnityAdReady())
            {
                buttonDoubleCash.SetActive(true);                
            }
            else
            {
                buttonDoubleCash.SetActive(false);
            }
        }        

        // Vehicle stat arrays are indexed by VehId - 1, so VehId must be between 1 and the array
        // length. An unset prefs array will throw here.
        float[] updatedVehSpeeds = PlayerPrefsX.GetFloatArray(GameData.PREFS_VEH_SPEED);
        myVehSpeed = updatedVehSpeeds[(VehId - 1)];

        float[] updatedVehPowers = PlayerPrefsX.GetFloatArray(GameData.PREFS_VEH_POWER);
        myVehPower = updatedVehPowers[(VehId - 1)];

        float[] updatedVehHandling = PlayerPrefsX.GetFloatArray(GameData.PREFS_VEH_HANDLING);
        myVehHandling = updatedVehHandling[(VehId - 1)];

        float[] updatedVehBraking = PlayerPrefsX.GetFloatArray(GameData.PREFS_VEH_BRAKE);
        myVehBraking = updatedVehBraking[(VehId - 1)];
        
        // Stats are scaled by a tenth of their value. For example, a speed stat of 5 adds 0.5 × 20
        // = 10 to the base speed of 80, giving 90. Power and brake use the same scaling with their
        // own bases.
        speed += (myVehSpeed / 10f) * baseAdditionalSpeed;
        power += (myVehPower / 10f) * baseAdditionalPower;
        brakePower += (myVehBraking / 10f) * baseBrakePower;

        myVolSFX = PlayerPrefs.GetFloat("PREFS_SFX_VOL", 1f);
        myVolBGM = PlayerPrefs.GetFloat("PREFS_BGM_VOL", 1f);

        challengeTypeId  = PlayerPrefs.GetInt("PREFS_CUR_INF_CHALLENGETYPE", 1);        
        envId = PlayerPrefs.GetInt("PREFS_CUR_ENVIID", 1);
        int[] updatedEnvWeathers = PlayerPrefsX.GetIntArray(GameData.PREFS_ENVI_CUR_WEATHER);
        // Weather ids are 1 = day, 2 = evening, 3 = night, 4 = rain. The rain particles are
        // switched on only for id 4.
        weatherId = updatedEnvWeathers[(envId - 1)];
        int[] updatedDirType = PlayerPrefsX.GetIntArray(GameData.PREFS_CHAL_CUR_DIR);
        // The direction type is stored per challenge type, indexed by challengeTypeId - 1.
        dirTypeId = updatedDirType[(challengeTypeId - 1)];


        RenderSettings.skybox = weatherMaterials[weatherId - 1];
        if (weatherId == 4) rainParticle.SetActive(true);
        else rainParticle.SetActive(false);

        if (dirTypeId == 1) dirType = InfiniteRacer_DirType.OneWay;
        else if (dirTypeId == 2) dirType = InfiniteRacer_DirType.TwoWay;

        // Combines the environment and weather into one id from 1 to 12, in the order of the
        // InfiniteRacer_GameEnvironments enum: (envId - 1) × 4 + weatherId. For example,
        // environment 2 with rain gives 8, which is ECRRain. An envId outside 1 to 3 leaves the
        // default of 1.
        if (envId == 1) enviWeatherId = weatherId;
        else if (envId == 2) enviWeatherId = weatherId + 4;
        else if (envId == 3) enviWeatherId = weatherId + 8;

        if (enviWeatherId == 1)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.BeachDay;
            daySkybox.SetActive(true); eveSkybox.SetActive(false); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(false);
        }
        else if (enviWeatherId == 2)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.BeachEvening;
            daySkybox.SetActive(false); eveSkybox.SetActive(true); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(false);
        }
        else if (enviWeatherId == 3)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.BeachNight;
            daySkybox.SetActive(false); eveSkybox.SetActive(false); nightSkybox.SetActive(true);
            overcastSkybox.SetActive(false);
            // Night lighting turns off the directional light, and rain dims it to half. Day and
            // evening keep the intensity set in the scene.
            dirLight.intensity = 0;
        }
        else if (enviWeatherId == 4)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.BeachRain;
            daySkybox.SetActive(false); eveSkybox.SetActive(false); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(true);
            dirLight.intensity = 0.5f;
        }
        else if (enviWeatherId == 5)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.ECRDay;
            daySkybox.SetActive(true); eveSkybox.SetActive(false); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(false);
        }
        else if (enviWeatherId == 6)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.ECREvening;
            daySkybox.SetActive(false); eveSkybox.SetActive(true); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(false);
        }
        else if (enviWeatherId == 7)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.ECRNight;
            daySkybox.SetActive(false); eveSkybox.SetActive(false); nightSkybox.SetActive(true);
            overcastSkybox.SetActive(false);
            dirLight.intensity = 0;
        }
        else if (enviWeatherId == 8)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.ECRRain;
            daySkybox.SetActive(false); eveSkybox.SetActive(false); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(true);
            dirLight.intensity = 0.5f;
        }
        else if (enviWeatherId == 9)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.OMRDay;
            daySkybox.SetActive(true); eveSkybox.SetActive(false); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(false);
        }
        else if (enviWeatherId == 10)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.OMREvening;
            daySkybox.SetActive(false); eveSkybox.SetActive(true); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(false);
        }
        else if (enviWeatherId == 11)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.OMRNight;
            daySkybox.SetActive(false); eveSkybox.SetActive(false); nightSkybox.SetActive(true);
            overcastSkybox.SetActive(false);
            dirLight.intensity = 0;
        }
        else if (enviWeatherId == 12)
        {
            gameEnvis = InfiniteRacer_GameEnvironments.OMRRain;
            daySkybox.SetActive(false); eveSkybox.SetActive(false); nightSkybox.SetActive(false);
            overcastSkybox.SetActive(true);
            dirLight.intensity = 0.5f;
        }
                

        if (challengeTypeId == 1)
        {
            challengeType = InfiniteRacer_ChallengeType.Endless;
            GameTimerPanel.SetActive(false);
            labelGameTimer.gameObject.SetActive(false);
        }
        else if (challengeTypeId == 2)
        {
            challengeType = InfiniteRacer_ChallengeType.TimerMode;
            GameTimerPanel.SetActive(true);
        }
        else if (challengeTypeId == 3)
        {
            challengeType = InfiniteRacer_ChallengeType.FreeRide;
            GameTimerPanel.SetActive(false);
            ScorePanel.SetActive(false);
            labelGameTimer.gameObject.SetActive(false);
            CloseCallsPanel.SetActive(false);
        }
        else if(challengeTypeId == 4)
        {
            challengeType = InfiniteRacer_ChallengeType.ZombieAttack;
            GameTimerPanel.SetActive(false);
        }

		Application.targetFrameRate = 300;

        if (!DisableTraffic)
        {
            // Traffic spawns once a second after a 2 s delay. Difficulty rises every 30 s.
            InvokeRepeating("GenerateTraffic", 2, 1f);
            InvokeRepeating("IncreaseDifficulty", 30f, 30);
        }

        PanelBlack.SetActive(true);
        PanelBlack.GetComponent<CanvasGroup>().alpha = 1;

        if (drivingSide == TwoWaySide.LeftHandDriving)
        {
            isRightHandDriving = false;
        }
        else
        {
            isRightHandDriving = true;
        }

        UpdateLeaderboard();

        StartCoroutine(FadeOut());

        isReady = true;
        if (isRightHandDriving)
        {
            // For right-hand driving the player spawns at the mirrored x position.
            Instantiate(Resources.Load("MyCar" + VehId), new Vector3(-initPos.x, initPos.y, initPos.z), initRot);
        }
        else
        {
            Instantiate(Resources.Load("MyCar" + VehId), new Vector3(initPos.x, initPos.y, initPos.z), initRot);
        }     

        // The environment is loaded by the combined 1 to 12 id, not by envId.
        PlatformManager.instance.LoadEnvi(enviWeatherId);

        RearCam.SetActive(true);
        TopCam.SetActive(false);
        
        StartCoroutine(DelayAndDo());

        if (challengeType != InfiniteRacer_ChallengeType.TimerMode)
        {
            labelGameTimer.gameObject.SetActive(false);
        }
        else
        {
            labelGameTimer.gameObject.SetActive(true);
        }

        TextCloseCalls.gameObject.SetActive(false);

        if (bgmObj)
        {
            BGMManager.instance.PlayInfRaceLoop();
            BGMManager.instance.SetVolume(myVolBGM / 2);
        }

        if (sfxObj) {
            SFXManager.instance.SetVolume(myVolSFX);            
        }

        // The code assumes at least six AudioSources on PlayerVFXObj. It uses index 0 for the
        // engine, 1 for the horn, 2 for the crash sound, 4 for close calls and 5 for voices.
        playerAudioSrcs = PlayerVFXObj.GetComponents<AudioSource>();
        playerAudioSrcs[0].volume = myVolSFX / 2;
		}

    IEnumerator FadeOut()
    {
        yield return new WaitForSeconds(1.5f);
        float fShowVal = 1f;
        // Alpha drops by about 1 per second of scaled time, so the fade takes roughly one second
        // after the 1.5 s wait.
        while (fShowVal >= 0)
        {
            PanelBlack.GetComponent<CanvasGroup>().alpha = fShowVal;            
            yield return null;
            fShowVal -= Time.deltaTime * 1f;
        }
        PanelBlack.GetComponent<CanvasGroup>().alpha = 0;

        PanelBlack.SetActive(false);

        int isTuto = PlayerPrefs.GetInt("PREFS_INF_TUTO", 0);
        if(isTuto == 0)
        {
            PanelControl.SetActive(true);
            // On a first play the game freezes (timeScale 0) until OnCloseControlPanel sets the
            // tutorial flag and resumes.
            Time.timeScale = 0;
        }
    }

    IEnumerator DelayAndDo()
    {
        yield return new WaitForSeconds(.5f);
        // The player car is looked up by tag after a delay instead of being taken from the
        // Instantiate call in Start. vehScript is unset until this point, so
        // HighLightCurrentControl must not run earlier.
        playerVeh = GameObject.FindGameObjectWithTag("Player").transform;
        yield return new WaitForSeconds(.5f);

        vehScript = playerVeh.GetComponent<InfRacer_Car4W>();
        HighLightCurrentControl(controlButtons);
        HighLightCurrentControl(tutoControlButtons);

        if (playerVeh)
        {
            DriverCam = playerVeh.GetComponent<InfRacer_Car4W>().DriverCam;
            DriverCam.SetActive(false);

            RearCam.GetComponent<SmoothFollow>().target = playerVeh.FindChild("CamTarget");
            // Vehicles 2 and 5 use a closer, higher rear camera.
            if (VehId == 2 || VehId == 5)
            {
                RearCam.GetComponent<SmoothFollow>().distance = 1.5f;
                RearCam.GetComponent<SmoothFollow>().height = 3.2f;
            }

            int[] vehColor = PlayerPrefsX.GetIntArray(GameData.PREFS_VEH_CURDECAL);
                        
            MyVehicleProp curVehProp = playerVeh.GetComponent<MyVehicleProp>();
            for(int i=0; i< curVehProp.HideInGame.Length; i++)
            {
                curVehProp.HideInGame[i].SetActive(false);
            }

            if (curVehProp.isColorChangeable)
            {
                int currentColorId = vehColor[(VehId - 1)] ;                                
                curVehProp.vehMaterial.mainTexture = curVehProp.vehTextures[currentColorId - 1];
                if (curVehProp.extraVehMaterial)
                {
                    curVehProp.extraVehMaterial.mainTexture = curVehProp.extraVehTextures[currentColorId - 1];
                }
            }

            int[] updatedcurHorns = PlayerPrefsX.GetIntArray(GameData.PREFS_VEH_CURHORN);
            for (int j = 0; j < curVehProp.hornObjs.Length; j++)
            {
                curVehProp.hornObjs[j].SetActive(false);
            }
            int hid = updatedcurHorns[VehId - 1];
            // Horn ids stored in prefs are 1-based.
            curVehProp.hornObjs[hid - 1].SetActive(true);

            // Ids 3, 7 and 11 are the night variants, which turn the headlight projector on.
            if (enviWeatherId == 3 || enviWeatherId == 7 || enviWeatherId == 11)
                curVehProp.HeadLightProjector.SetActive(true);
            else
                curVehProp.HeadLightProjector.SetActive(false);

            playerVeh.GetComponent<InfRacer_Car4W>().TurnOffBrakeLights();

            
        }
        
    }
   
	IEnumerator PlayHiSpeedSlideAnim(int code)
	{
		yield return new WaitForSeconds (.2f);
		if (code == 1)
		{
			HiSpeedTimerPanel.GetComponent<Animator> ().CrossFade ("HiSpeedSlideIn", 0.2f);
		}
		else
		{
			HiSpeedTimerPanel.GetComponent<Animator> ().CrossFade ("HiSpeedSlideOut", 0.2f);
		}

		yield return new WaitForSeconds (.5f);	
		// The flag stays set for about 0.7 s, which stops the slide animation from restarting
		// every frame. The same applies to the opposite-lane flag.
		isHiSpeedCalled = false;
	}

	IEnumerator PlayOppLaneSlideAnim(int code)
	{
		yield return new WaitForSeconds (.2f);
		if (code == 1)
		{
			OppLaneTimerPanel.GetComponent<Animator> ().CrossFade ("OppLaneIn", 0.2f);
		}
		else
		{
			OppLaneTimerPanel.GetComponent<Animator> ().CrossFade ("OppLaneOut", 0.2f);
		}
		yield return new WaitForSeconds (.5f);	
		isOppLaneCalled = false;
	}

    // Update is called once per frame
    void Update () 
    {        
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (PanelGame.activeSelf && !PanelPause.activeSelf && !PanelBlack.activeSelf) {
                OnPauseClicked();
                return;
			}
        }
        // While paused, frozen, or over, nothing below runs, so timers, score and distance stop.
        if (Time.timeScale == 0 || PanelPause.activeSelf || isGameOver) return;        

        // accelFactor is between 0 and 1 and boostSpeed is the nitro's multiplier (1 without it),
        // so curSpeed ranges from 0 to speed × boostSpeed. The displayed speed is curSpeed × 2.
        curSpeed = speed * accelFactor * boostSpeed;

        if(isReady)
        {
			if ((curSpeed * 2) > 20)
			{
                	RearCam.GetComponent<Camera>().fieldOfView = Mathf.Lerp(RearCam.GetComponent<Camera>().fieldOfView, 75, Time.deltaTime);
			}
			else
			{
                	RearCam.GetComponent<Camera>().fieldOfView = Mathf.Lerp(RearCam.GetComponent<Camera>().fieldOfView, 65, Time.deltaTime);
			}

            // The timer only counts while the car is moving and the fade panel is gone. levelTimer
            // is 90, so there are 90 s of driving time.
            if (challengeType == InfiniteRacer_ChallengeType.TimerMode && !PanelBlack.activeSelf && curSpeed >= 2f)
            {                
                gameTimer += Time.deltaTime;
                remTime = levelTimer - gameTimer;
                if (remTime <= 0)
                    GameOver();
            }            

			if (dirType == InfiniteRacer_DirType.TwoWay)
			{
				// In two-way mode, any x above 2 counts as the opposite lane, but only at curSpeed
				// 50 or more (100 displayed).
				if (playerVeh != null && (playerVeh.transform.position.x > 2f) && (curSpeed >= 50))
				{
					wrongWayTimer += Time.deltaTime;
					labelOppLaneTimer.text = wrongWayTimer.ToString ("0.00");
					if (isOppLaneCalled == false)
					{
						StartCoroutine (PlayOppLaneSlideAnim (1));
						isOppLaneCalled = true;
					}
				} 
				else
				{
					if (isOppLaneCalled == false)
					{
						StartCoroutine (PlayOppLaneSlideAnim (0));		
						isOppLaneCalled = true;
					}
				}
			}
			// High speed means above 110 displayed, which is curSpeed 55.
			if ((curSpeed * 2) > minhighSpeed)
			{
				hiSpeedTimer += Time.deltaTime;
				labelHiSpeedTimer.text = hiSpeedTimer.ToString ("0.00");
				if (isHiSpeedCalled == false)
				{
					StartCoroutine (PlayHiSpeedSlideAnim (1));        		
					isHiSpeedCalled = true;
				}
				
			} 
			else
			{
				if (isHiSpeedCalled == false)
				{
					StartCoroutine (PlayHiSpeedSlideAnim (0));        		
					isHiSpeedCalled = true;
				}
			}
    

			// Score grows by curSpeed/8 per second. At curSpeed 80 that is 10 points per second.
			scorePts += (1f * Time.deltaTime) * (curSpeed/8f);
			labelScore.text = Mathf.RoundToInt (scorePts).ToString ();

			// Distance is stored in thousands of units. At curSpeed 80 it adds 0.08 per second.
			dist += (1f * Time.deltaTime * curSpeed) / 1000f;
			labelDist.text = dist.ToString ("0.00");

			labelSpeed.text = Mathf.RoundToInt (curSpeed * 2).ToString ();

            labelGameTimer.text = remTime.ToString("0.00");
            
            if (Input.GetKeyDown(KeyCode.C))
            {
                ChangeCam();
            }

            UpdateAchievements();
			
        }
    }
        

    IEnumerator DispMsg(string msg)
    {
        labelInfo.text = msg;
        yield return new WaitForSeconds(1.5f);
        labelInfo.text = string.Empty; 
    }

    public void UpdateScore(int pts)
    {
        scorePts += pts;
        
    }   

    public void UpdateHealth()
    {
    }

    void IncreaseDifficulty() {

        // Each step raises the traffic cap by one, stopping at 11, and shortens the spawn distance
        // by 10, stopping at 100.
        if (maxTrafficVehs <= 10) maxTrafficVehs++;

        if (trafficDenDist > 100) trafficDenDist -= 10;
    }
         
	void GenerateTraffic()
	{
        	GameObject[] allvehs = GameObject.FindGameObjectsWithTag ("traffic_veh");
        	// No traffic spawns below 70 displayed speed, or once the count already exceeds the
        	// cap.
        	if (Mathf.RoundToInt (curSpeed * 2) < 70 || allvehs.Length > maxTrafficVehs)
        		return;

			if (isReady && TrafficVehs.Length > 0)
			{
				playerVeh = GameObject.FindGameObjectWithTag ("Player").transform;
                AddTrafficObjects(playerVeh.position.z + trafficDenDist);
            }
	}

    void AddTrafficObjects(float zPos)
    {
        int addedCount = 0;
        // One vehicle is spawned per lane, each placed at random 11.5 units behind to 133.5 units
        // ahead of zPos.
        for (int i = 0; i < LanePoints.Length; i++)
        {
            if (addedCount < LanePoints.Length)
            {
                addedCount++;
                float dz = -1.5f + UnityEngine.Random.Range(-10.0f, 135.0f);
                int vehIndex = UnityEngine.Random.Range(0, TrafficVehs.Length);
                GameObject obj;
                if (dirType == InfiniteRacer_DirType.TwoWay)
                {
                    if (isRightHandDriving)
                    {
                        // In two-way mode, lanes 0 and 1 are the oncoming ones for right-hand
                        // driving and the same-way ones otherwise. Oncoming cars are turned
                        // 180° and given direction 1.
                        if (i < 2)
                        {
                            obj = Instantiate(TrafficVehs[vehIndex], new Vector3(LanePoints[i], .15f, zPos + dz), Quaternion.Euler(0, 180, 0)) as GameObject;
                            obj.GetComponent<InfRacer_TrafficVeh>().SetDirection(1);//setting direction negative of the main cars                                
                        }
                        else
                        {
                            obj = Instantiate(TrafficVehs[vehIndex], new Vector3(LanePoints[i], .15f, zPos + dz), Quaternion.identity) as GameObject;
                        }
                    }
                    else
                    {
                        if (i < 2)
                        {
                            obj = Instantiate(TrafficVehs[vehIndex], new Vector3(LanePoints[i], .15f, zPos + dz), Quaternion.identity) as GameObject;
                        }
                        else
                        {
                            obj = Instantiate(TrafficVehs[vehIndex], new Vector3(LanePoints[i], .15f, zPos + dz), Quaternion.Euler(0, 180, 0)) as GameObject;
                            obj.GetComponent<InfRacer_TrafficVeh>().SetDirection(1);//setting direction negative of the main cars    
                        }
                    }
                }
                else
                {
                    obj = Instantiate(TrafficVehs[vehIndex], new Vector3(LanePoints[i], .15f, zPos + dz), Quaternion.identity) as GameObject;
                }
            }
        }
    }


    public void TurnONNOSEffect()
    {
        vehScript.NOS.SetActive(true);
    }

    public void TurnOffNOSEffect()
    {
        vehScript.NOS.SetActive(false);
    }    

    public void GameOver()
    {
        // This guard makes GameOver run once. TimerMode calls it every frame after time runs out,
        // and other callers may also reach it.
        if (!isGameOver)
        {
            if (bgmObj)
            {
                BGMManager.instance.SetVolume(myVolBGM / 8);
            }
            if (plugObj)
            {                
                MyPluginManager.instance.BannerShow();                
                MyPluginManager.instance.ShowUnityVideoAd();                
            }

            // FreeRide (id 3) skips the crash and engine sounds.
            if (challengeTypeId != 3)
            {
                playerAudioSrcs[2].Play();
                playerAudioSrcs[0].Stop();
            }

            // The car is moved back to z = -20 and the follow camera is frozen, so the result
            // screen shows a fixed view.
            playerVeh.transform.position = new Vector3(playerVeh.transform.position.x, playerVeh.transform.position.y, -20f);
            RearCam.GetComponent<SmoothFollow>().enabled = false;

            isGameOver = true;
            isReady = false;
            PanelGame.SetActive(false);
            PanelPause.SetActive(false);
            PanelResult.SetActive(true);

            // Speed drops to 20 after the run. Update no longer applies it because isGameOver is
            // now set.
            speed = 20f;


            // Scores are rounded once here. The same rounded total is used for the high score
            // check and the result label.
            int totalScore = Mathf.RoundToInt(scorePts);
            int hiScore = 0;
            if (challengeType == InfiniteRacer_ChallengeType.Endless)
            {
                hiScore = PlayerPrefs.GetInt("PREFS_PLAYER_HISCORE_ENDLESS", 0);
                // This posts the stored best from before this run. A new record reaches the
                // leaderboard through the UpdateLeaderboard call further down, after the prefs are
                // updated.
                if (plugObj) MyPluginManager.instance.SubmitLeaderboardScore("LEADERBOARD_ENDLESS_ID", hiScore);

                if (totalScore > hiScore)
                {
                    hiScore = totalScore;
                    PlayerPrefs.SetInt("PREFS_PLAYER_HISCORE_ENDLESS", totalScore);
                    highScoreBatch.SetActive(true);
                    
                }
                else
                {
                    highScoreBatch.SetActive(false);
                }
            }
            else if (challengeType == InfiniteRacer_ChallengeType.ZombieAttack)
            {
                hiScore = PlayerPrefs.GetInt("PREFS_PLAYER_HISCORE_ZOMBIE", 0);

                if (totalScore > hiScore)
                {
                    hiScore = totalScore;
                    PlayerPrefs.SetInt("PREFS_PLAYER_HISCORE_ZOMBIE", totalScore);
                    highScoreBatch.SetActive(true);
                }
                else
                {
                    highScoreBatch.SetActive(false);
                }
            }
            else if (challengeType == InfiniteRacer_ChallengeType.TimerMode)
            {
                hiScore = PlayerPrefs.GetInt("PREFS_PLAYER_HISCORE_TIMER", 0);
                if (plugObj) MyPluginManager.instance.SubmitLeaderboardScore("LEADERBOARD_TIMER_ID", hiScore);

                if (totalScore > hiScore)
                {
                    hiScore = totalScore;
                    PlayerPrefs.SetInt("PREFS_PLAYER_HISCORE_TIMER", totalScore);
                    highScoreBatch.SetActive(true);
                    
                }
                else
                {
                    highScoreBatch.SetActive(false);
                }
            }

            UpdateLeaderboard();

            labelResHighScore.text = "Hi-Score: " + hiScore.ToString();
            

            labelResScore.text = totalScore.ToString();            
            labelResScorePts.text = (Mathf.RoundToInt(scorePts / PtsScoreBonus)).ToString();

            labelResCloseCalls.text = closeCalls.ToString();
            labelResCloseCallsPts.text = (closeCalls * PtsCloseCallsBonus).ToString();

            labelResDist.text = dist.ToString("0.00 KMS");
            labelResDistPts.text = Mathf.RoundToInt(dist * PtsDistBonus).ToString();

            labelResHiSpeed.text = hiSpeedTimer.ToString("0.0 secs");
            labelResHiSpeedPts.text = Mathf.RoundToInt(hiSpeedTimer * PtsHiSpeedBonus).ToString();

            StartCoroutine(ResultCoinsEarned());
        }
    }

    IEnumerator ResultCoinsEarned()
	{           
        coinsEarned = 0;
        updatedCoinsEarned = 0;
        // Coin total is the sum of the four result-panel point values, so it always matches the
        // per-row points shown by GameOver. Example: scorePts 500, 3 close calls, 2.4 km, 12.5 s
        // high speed gives 250 + 75 + 60 + 125 = 510.
        coinsEarned = Mathf.RoundToInt(scorePts / PtsScoreBonus) + (closeCalls * PtsCloseCallsBonus) + Mathf.RoundToInt(dist * PtsDistBonus) + Mathf.RoundToInt(hiSpeedTimer * PtsHiSpeedBonus);
        if (isDblCashPurchased == 1)
        {
            coinsEarned *= 2;
        }

        float extraCash = 0;
        MyVehicleProp curVehProp = playerVeh.GetComponent<MyVehicleProp>();
        if (curVehProp.extraCashPercent > 0)
        {
            // extraCashPercent is divided before multiplying, so the percent must be a float field
            // for this to give a fraction; 20 percent of 510 coins gives 102.
            extraCash = (curVehProp.extraCashPercent/100) * coinsEarned;            
        }

        int[] vehColors = PlayerPrefsX.GetIntArray(GameData.PREFS_VEH_CURDECAL);
        
        // The decal bonus looks up the current decal id for this vehicle, 1-based, in the
        // DECAL_BONUS_PERCENT table, then scales the coins the same way as extra cash.
        float decalBonus = (GameData.DECAL_BONUS_PERCENT[vehColors[VehId - 1] - 1] / 100) * coinsEarned;        

        // Extra cash and decal bonus are both taken from coinsEarned after any doubling, so a
        // double-cash purchase also doubles both bonuses. The casts drop fractions rather than
        // round.
        updatedCoinsEarned = coinsEarned + (int) extraCash + (int) decalBonus;

        labelResExtraCash.text = "EXTRA CASH: " + ((int)extraCash).ToString();
        labelResDecalBonus.text = "DECAL BONUS: " + ((int)decalBonus).ToString();
        
        // Coins are saved to prefs before the counting animation runs, so leaving the result
        // screen early still keeps them.
        int totCoins = PlayerPrefs.GetInt("PREFS_TOT_COINS", 0);
        totCoins += updatedCoinsEarned;
        PlayerPrefs.SetInt("PREFS_TOT_COINS", totCoins);

        int baseCoins = 0;
        // The counter only animates the last 90 or so values, one per frame. For 510 coins it
        // counts from 420 to 510. At 100 or fewer coins it counts up from zero.
        if (updatedCoinsEarned > 100)
        {
            baseCoins = updatedCoinsEarned - 90;
        }
        labelResTotCoins.text = totCoins.ToString();
        for (int i = baseCoins; i <= updatedCoinsEarned; i++)
		{
            labelResCoinsEarned.text = i.ToString();
            yield return null;            
		}        
        // This stops every coroutine on this component, including any close-call text or popup
        // animation still running.
        StopAllCoroutines();		
	}

    private void UpdateAchievements()
    {
        if (plugObj)
        {
            // Only one achievement is submitted per frame. The prefs flag stops each one from
            // being sent again.
            if (closeCalls == 1 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC1, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC1_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC1, 1);
                return;
            }
            else if (closeCalls == 5 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC2, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC2_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC2, 1);
                return;
            }
            else if (closeCalls == 10 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC3, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC3_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC3, 1);
                return;
            }
            else if (closeCalls == 25 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC4, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC4_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC4, 1);
                return;
            }
            else if (closeCalls == 50 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC5, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC5_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC5, 1);
                return;
            }
            else if (closeCalls == 100 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC6, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC6_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC6, 1);
                return;
            }
            else if (closeCalls == 250 && PlayerPrefs.GetInt(GameData.PREFS_ACH_CC7, 0) == 0)
            {
                MyPluginManager.instance.SubmitAchievement("ACHIEVEMENT_CC7_ID");
                PlayerPrefs.SetInt(GameData.PREFS_ACH_CC7, 1);
                return;
            }
        }
    }

    private void UpdateLeaderboard()
    {
        // High scores are saved as int and widened to long for the leaderboard call.
        long endlessScore = PlayerPrefs.GetInt("PREFS_PLAYER_HISCORE_ENDLESS", 0);
        long timerScore = PlayerPrefs.GetInt("PREFS_PLAYER_HISCORE_TIMER", 0);
        if (plugObj)
        {
            MyPluginManager.instance.SubmitLeaderboardScore("LEADERBOARD_ENDLESS_ID", endlessScore);
            MyPluginManager.instance.SubmitLeaderboardScore("LEADERBOARD_TIMER_ID", timerScore);
        }
    }

    public void OnPauseClicked()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

        Time.timeScale = 0;

        if (bgmObj)
        {
            BGMManager.instance.SetVolume(0);
        }

        if (sfxObj)
        {
            SFXManager.instance.SetVolume(0);
        }

        if (plugObj) MyPluginManager.instance.ShowUnityVideoAd();
        PanelPause.SetActive (true);
        PlayerVFXObj.SetActive(false);
	}

	public void OnResumeClicked()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

		Time.timeScale = 1;              

        if (bgmObj)
        {
            BGMManager.instance.SetVolume(myVolBGM / 2);
        }

        if (sfxObj)
        {
            SFXManager.instance.SetVolume(myVolSFX);
        }
        PanelPause.SetActive (false);
        PlayerVFXObj.SetActive(true);
	}

	public void OnRestartClicked()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

		Time.timeScale = 1;
		Application.LoadLevel (GameData.SCENE_LOADING_LEVEL);
	}

	public void OnMenuButtonClicked()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

		Time.timeScale = 1;
        if (bgmObj)
        {
            BGMManager.instance.SetVolume(myVolBGM);
        }

        if (sfxObj)
        {
            SFXManager.instance.SetVolume(myVolSFX);
        }

        Application.LoadLevel(GameData.SCENE_GARAGE_LOADER);
    }

    IEnumerator WaitAndLoad()
    {
        
        
        yield return new WaitForSeconds(1);
		Time.timeScale = 1;
       
    }

	public void OnHomeClicked()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

		Time.timeScale = 1;
        Application.LoadLevel(GameData.SCENE_HOME);
	}

	public void OnAccelApplied()
	{
		isAccelApplied = true;
		InputControlButton.isAccelPressed = true;
		// Lerp by deltaTime × power eases accelFactor toward 1. Higher power stats approach full
		// speed faster.
		accelFactor = Mathf.Lerp(accelFactor, 1, Time.deltaTime * power);
		if (playerVeh) 
		{
			playerVeh.GetComponent<InfRacer_Car4W>().CarBody.transform.localRotation = Quaternion.Slerp(playerVeh.GetComponent<InfRacer_Car4W>().CarBody.transform.localRotation, Quaternion.Euler(-20, playerVeh.transform.localRotation.eulerAngles.y, playerVeh.transform.localRotation.eulerAngles.z), Time.deltaTime * 1);
			if (!InputControlButton.isBrakePressed && !isPC)
			{
				playerVeh.GetComponent<InfRacer_Car4W> ().TurnOffBrakeLights ();
			}
		}
		carEngineSoundVal = pitchIncr * accelFactor;
		pitchIncr += (Time.deltaTime*0.5f);
		float pitchVal = ULerp(lowPitchMin,lowPitchMax, carEngineSoundVal);
		playerAudioSrcs[0].pitch = (pitchVal * pitchMultiplier) * highPitchMultiplier;
		playerAudioSrcs [0].dopplerLevel = useDoppler ? dopplerLevel : 0;
        playerAudioSrcs[0].volume = myVolSFX / 2;
		// Once the pitch input passes 2, both values are pulled back so the pitch does not keep
		// climbing.
		if (carEngineSoundVal > 2)
		{
			pitchIncr = 2;
			carEngineSoundVal = 1.5f;
		}
	}

	/// <summary>
	/// Unlike Mathf.Lerp, this does not clamp, so a value above 1 pushes the pitch past
	/// lowPitchMax.
	/// </summary>
	private static float ULerp( float from, float to, float value)
	{
		return (1.0f - value) * from + value * to;
	}

	public void OnAccelReleased()
	{
		isAccelApplied = false;
		InputControlButton.isAccelPressed = false;

		accelFactor = Mathf.Lerp(accelFactor, 0, Time.deltaTime * 0.05f);
		
	}

	public void OnBrakeApplied()
	{
		isAccelApplied = false;
		InputControlButton.isAccelPressed = false;
		InputControlButton.isBrakePressed = true;

		accelFactor = Mathf.Lerp(accelFactor, 0, Time.deltaTime * brakePower);
		if (playerVeh)
		{
			playerVeh.GetComponent<InfRacer_Car4W>().CarBody.transform.localRotation = Quaternion.Slerp(playerVeh.GetComponent<InfRacer_Car4W>().CarBody.transform.localRotation, Quaternion.Euler(25, playerVeh.transform.localRotation.eulerAngles.y, playerVeh.transform.localRotation.eulerAngles.z), Time.deltaTime * 1);
			if (!isPC)
			{
				playerVeh.GetComponent<InfRacer_Car4W> ().TurnOnBrakeLights ();
			}
		}
		playerAudioSrcs [0].pitch = Mathf.Lerp(playerAudioSrcs [0].pitch, 1f, Time.deltaTime);		
	}

	public void OnLeftControlPressed()
	{		
		InputControlButton.isLeftPressed = true;
	}
	public void OnRightControlPressed()
	{		
		InputControlButton.isRightPressed = true;
	}
	public void OnLeftControlReleased()
	{		
		InputControlButton.isLeftPressed = false;
	}
	public void OnRightControlReleased()
	{		
		InputControlButton.isRightPressed = false;
	}

	public void OnCloseControlPanel()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

		PanelControl.SetActive (false);
		Time.timeScale = 1;
		PlayerPrefs.SetInt ("PREFS_INF_TUTO", 1);
	}

	public void OnBrakeReleased()
	{
		isAccelApplied = false;
		isBrakeSkidPlayed = false;
		InputControlButton.isAccelPressed = false;
		InputControlButton.isBrakePressed = false;

		accelFactor = Mathf.Lerp(accelFactor, 0, Time.deltaTime * 0.05f);
		if (playerVeh && !isPC)
		{
			playerVeh.GetComponent<InfRacer_Car4W> ().TurnOffBrakeLights ();
		} 
	}

	public void ChangeCam()
	{
		if (sfxObj) {
			SFXManager.instance.PlayButton();
		}

		camIndex++;
		// The cameras cycle through 0 = rear, 1 = top, 2 = driver.
		if (camIndex > 2)
			camIndex = 0;

		if (camIndex == 1)
		{
			TopCam.SetActive(true);
			RearCam.SetActive(false); DriverCam.SetActive(false);
		}
		else if(camIndex == 0)
		{
			TopCam.SetActive(false);
			RearCam.SetActive(true); DriverCam.SetActive(false);
		}
		else if(camIndex == 2)
		{
            TopCam.SetActive(false);
            RearCam.SetActive(false); DriverCam.SetActive(true);
        }
	}

	public void DebugTextDisp(string text)
    {
        debugText.text = text;
    }

    public void CaughtByTrafficSignal()
    {
		if (isAlreadyCalled == false)
		{
			isAlreadyCalled = true;
        	StartCoroutine(WaitForGreen());
		}
    }

    IEnumerator WaitForGreen()
    {
        isTrafficSignalRed = true;
        // While the signal is red the flag stays set for 5 s, and repeated catches during that
        // time are ignored.
        yield return new WaitForSeconds(5);
        isTrafficSignalRed = false;
		isAlreadyCalled = false;
    }

	public void UpdateTrafficViolation()
	{
		trafficViolationCnt++;

        StartCoroutine(ShowBottomPopup(spriteTrafficViolated));	
        		
	}

	public void ShowTrafficPanel()
	{
        UISignal.GetComponent<Animator>().CrossFade("TrafficUIOn", 1f);

		if (UISignalRed.activeSelf)
		{
            StartCoroutine(ShowBottomPopup(spriteStop));
        }
		else
		{			
            StartCoroutine(ShowBottomPopup(spriteGo));
        }
	}

	public void ShowTrafficGreen()
	{
		UISignalGreen.SetActive (true);
		UISignalRed.SetActive (false);
	}

	public void ShowTrafficRed()
	{
		UISignalGreen.SetActive (false);
		UISignalRed.SetActive (true);
	}

	public void ShowGoPopup()
	{
		StartCoroutine (ShowBottomPopup (spriteGo));
	}

	public void HideTrafficPanel()
	{
        UISignal.GetComponent<Animator>().CrossFade("TrafficUIOff", 1f);
    }

    IEnumerator ShowBottomPopup(Sprite sp)
    {
        PopupInfoPanel.sprite = sp;
        PopupInfoPanel.gameObject.SetActive(true);
        PopupInfoPanel.GetComponent<Animator>().CrossFade("InfoBottomPanelUp", 1f);
        yield return new WaitForSeconds(2);
        PopupInfoPanel.GetComponent<Animator>().CrossFade("InfoBottomPanelDown", 1f);
        yield return new WaitForSeconds(2);
        PopupInfoPanel.gameObject.SetActive(false);
    }

    public void UpdateCloseCalls(Vector3 ccPos)
	{		
		if (!isGameOver)
		{
            playerAudioSrcs[5].PlayOneShot(driverVoices[UnityEngine.Random.Range(0, driverVoices.Length)]);
            closeCalls++;

            Vector2 viewportPos;            

			if (TopCam.activeSelf)
			{
				viewportPos = TopCam.GetComponent<Camera> ().WorldToViewportPoint (ccPos);
			} 
			else if (DriverCam.activeSelf)
			{
				viewportPos = DriverCam.GetComponent<Camera> ().WorldToViewportPoint (ccPos);
			} 
			else
			{
				viewportPos = RearCam.GetComponent<Camera> ().WorldToViewportPoint (ccPos);
			}

            // Converts viewport coordinates (0 to 1) into anchored canvas coordinates centred on
            // the middle. For example, x 0.75 on a 800-wide canvas gives 200.
            Vector2 vecPos = new Vector2(((viewportPos.x * CanvasRect.sizeDelta.x) - (CanvasRect.sizeDelta.x * 0.5f)), (viewportPos.y * CanvasRect.sizeDelta.y) - (CanvasRect.sizeDelta.y * 0.5f));

            StartCoroutine(OnAndOffUIAfterDelay(TextCloseCalls, 0.8f, vecPos));

            labelCloseCalls.text = closeCalls.ToString();
			playerAudioSrcs [4].PlayOneShot (closeCallsClip);
		}		
	}    

    IEnumerator OnAndOffUIAfterDelay (Text textCloseCalls, float time, Vector2 pos)
	{
			textCloseCalls.gameObject.SetActive (true);
			float x = pos.x;
			float y = pos.y;
            debugText.text = pos + "," + Screen.width + "," + Screen.height + ";" + x + "," + y;
            // The text rises 100 units and fades out over about 0.67 s.
            for (float i = 0; i < 1f; i += Time.deltaTime * 1.5f)
            {
                textCloseCalls.GetComponent<RectTransform>().anchoredPosition = new Vector2(x, y + (i * 100));
                textCloseCalls.color = new Color(textCloseCalls.color.r, textCloseCalls.color.g, textCloseCalls.color.b, 1f - i);
                yield return null;
            }
			yield return new WaitForSeconds (time);

			textCloseCalls.gameObject.SetActive (false);				
	}	

	public void OnHornApplied()
	{
		int[] curHorns = PlayerPrefsX.GetIntArray (GameData.PREFS_VEH_CURHORN);
		int hid = curHorns [VehId - 1];
		playerAudioSrcs [1].PlayOneShot (hornClip [hid - 1]);
	}

	public void SetPlayerControl(int ctrlID)
	{
        if (sfxObj)
        {
            SFXManager.instance.PlayButton();
        }

        PlayerPrefs.SetInt (GameData.PREFS_PLAYER_CONTROL_INF, ctrlID);
        HighLightCurrentControl(controlButtons);
        HighLightCurrentControl(tutoControlButtons);
    }

    private void HighLightCurrentControl(Button[] controlButtons)
    {
        int selectedCtrl = PlayerPrefs.GetInt(GameData.PREFS_PLAYER_CONTROL_INF, GameData.CONTROL_TILT_ID);
        if(selectedCtrl == GameData.CONTROL_TILT_ID)
        {
            vehScript.SetControl(GameData.CONTROL_TILT_ID);
            PanelTilt.SetActive(true);
            PanelTouch.SetActive(false);
        }
        else if(selectedCtrl == GameData.CONTROL_TOUCH_ID)
        {
            vehScript.SetControl(GameData.CONTROL_TOUCH_ID);
            PanelTilt.SetActive(false);
            PanelTouch.SetActive(true);
        }

        for (int i = 0; i < 2; i++)
        {
            // Control ids are taken to be 1 and 2, matching the button indexes 0 and 1. Only the
            // first two buttons are coloured.
            if (i == selectedCtrl - 1)
            {
                controlButtons[i].image.color = Color.green;
            }
            else
            {
                controlButtons[i].image.color = Color.white;
            }
        }    

    }

    public void ShowLeaderboardButtonClicked()
    {
        if (sfxObj)
        {
            SFXManager.instance.PlayButton();
        }

        if (plugObj) MyPluginManager.instance.ShowLeaderboards();
    }

    public void DoubleCash()
    {
        if (sfxObj)
        {
            SFXManager.instance.PlayButton();
        }

        if (plugObj) MyPluginManager.instance.ShowUnityVideoAd();
    }

    public void DoubleCoinsEarned()
    {
        // This doubles the amount already granted, shows the doubled amount, and adds only the
        // extra half to the saved total, because ResultCoinsEarned has already stored the first
        // half. Example: 300 earned becomes 600 shown, and 300 more is saved.
        updatedCoinsEarned *= 2;
        labelResCoinsEarned.text = updatedCoinsEarned.ToString();
        int totCoins = PlayerPrefs.GetInt("PREFS_TOT_COINS", 0);
        totCoins += (updatedCoinsEarned/2);
        PlayerPrefs.SetInt("PREFS_TOT_COINS", totCoins);
        labelResTotCoins.text = totCoins.ToString();
        // The button is hidden so a second reward cannot double the coins again.
        buttonDoubleCash.SetActive(false);
    }

    public void FreeRideRandomAd()
    {
        // An ad is shown on about 60 percent of calls.
        if(plugObj && UnityEngine.Random.Range(0, 10) < 6)
        {
            MyPluginManager.instance.ShowUnityVideoAd();
        }
    }
}
