// The start: a short program that does the engine's part for the race scene. Unity's scene and art are
// not here, so the scene is built from blank placeholders; the frames run at a fixed step, the player's
// input is played, and close calls and crashes are delivered to the game's own handlers in place of the
// physics engine. The tests build their scenes with it too.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What the garage would have left in PlayerPrefs.</summary>
public class RaceOptions
{
    /// <summary>
    /// Every id is 1-based and stays 1 when its option is not given.
    /// </summary>
    public int vehicle = 1, challenge = 1, envi = 1, weather = 1, direction = 1, control = 1;
    public float seconds = 120;

    /// <summary>
    /// Reads args as flag and value pairs, two at a time, and ignores a trailing flag with no
    /// value. For example, "--vehicle 3 --seconds 60" gives vehicle 3 and 60 seconds, with every
    /// other id left at 1. An unknown flag throws ArgumentException, and a value that is not a
    /// number throws from Parse. Seconds use the invariant culture, so "60.5" reads the same under
    /// any system locale.
    /// </summary>
    public static RaceOptions Parse(string[] args)
    {
        var o = new RaceOptions();
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            var v = args[i + 1];
            switch (args[i])
            {
                case "--vehicle": o.vehicle = int.Parse(v); break;
                case "--challenge": o.challenge = int.Parse(v); break;
                case "--envi": o.envi = int.Parse(v); break;
                case "--weather": o.weather = int.Parse(v); break;
                case "--direction": o.direction = int.Parse(v); break;
                case "--control": o.control = int.Parse(v); break;
                case "--seconds": o.seconds = float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); break;
                default: throw new ArgumentException("unknown option " + args[i]);
            }
        }
        return o;
    }

    /// <summary>A fresh device with these choices saved. The stats are the MAX_ tables' values.</summary>
    public void Save()
    {
        // The engine is reset before any key is written, and the ids are stored as given, with no
        // range check.
        Engine.Reset();
        PlayerPrefs.SetInt("PREFS_CUR_VEHID", vehicle);
        PlayerPrefs.SetInt("PREFS_CUR_INF_CHALLENGETYPE", challenge);
        PlayerPrefs.SetInt("PREFS_CUR_ENVIID", envi);
        PlayerPrefs.SetInt(GameData.PREFS_PLAYER_CONTROL_INF, control);
        // Every vehicle gets its MAX_ stat values, converted to float for the float-array prefs.
        PlayerPrefsX.SetFloatArray(GameData.PREFS_VEH_SPEED, Array.ConvertAll(GameData.MAX_SPEED, v => (float)v));
        PlayerPrefsX.SetFloatArray(GameData.PREFS_VEH_POWER, Array.ConvertAll(GameData.MAX_POWER, v => (float)v));
        PlayerPrefsX.SetFloatArray(GameData.PREFS_VEH_BRAKE, Array.ConvertAll(GameData.MAX_BRAKE, v => (float)v));
        PlayerPrefsX.SetFloatArray(GameData.PREFS_VEH_HANDLING, Array.ConvertAll(GameData.MAX_HANDLING, v => (float)v));
        // Writes one slot per environment (ENVI_PRICE.Length), each holding the chosen weather.
        // The next line fills one slot per challenge with the direction in the same way.
        PlayerPrefsX.SetIntArray(GameData.PREFS_ENVI_CUR_WEATHER, Enumerable.Repeat(weather, GameData.ENVI_PRICE.Length).ToArray());
        PlayerPrefsX.SetIntArray(GameData.PREFS_CHAL_CUR_DIR, Enumerable.Repeat(direction, GameData.CHALLENGES_NAMES.Length).ToArray());
        // Sets decal 1 and horn 1 for every vehicle, with one slot per entry of MAX_SPEED, the
        // same count Build uses to register car prefabs.
        PlayerPrefsX.SetIntArray(GameData.PREFS_VEH_CURDECAL, Enumerable.Repeat(1, GameData.MAX_SPEED.Length).ToArray());
        PlayerPrefsX.SetIntArray(GameData.PREFS_VEH_CURHORN, Enumerable.Repeat(1, GameData.MAX_SPEED.Length).ToArray());
    }
}

/// <summary>
/// Holds one built race scene and drives it frame by frame. time counts the simulated seconds, and
/// trafficZ remembers each traffic car's z from the previous Pass, so a car crossing the player's z
/// can be detected.
/// </summary>
public class RaceScene
{
    /// <summary>
    /// A fixed frame step, so 60 frames make one simulated second.
    /// </summary>
    public const float Step = 1f / 60f;
    /// <summary>
    /// Lane centres are 2.5 apart; the player starts at -1.25, the second lane.
    /// </summary>
    public static readonly float[] Lanes = { -3.75f, -1.25f, 1.25f, 3.75f };

    public InfRacer_GameManager game;
    public PlatformManager platform;
    public GameObject pedals;
    public float time;
    /// <summary>
    /// The last z seen for each traffic object. Entries are added in Pass and never removed here.
    /// </summary>
    readonly Dictionary<GameObject, float> trafficZ = new Dictionary<GameObject, float>();

    /// <summary>
    /// Looked up by the Player tag on every read, and null when no such object exists; CloseCall,
    /// Crash and Pass read it directly, so they need the player car in the scene.
    /// </summary>
    public InfRacer_Car4W Car { get { var p = GameObject.FindGameObjectWithTag("Player"); return p ? p.GetComponent<InfRacer_Car4W>() : null; } }
    /// <summary>
    /// The race counts as over once the result panel, built inactive, has been activated.
    /// </summary>
    public bool IsOver { get { return game.PanelResult.activeSelf; } }

    /// <summary>
    /// A null parent leaves the new object at the scene root.
    /// </summary>
    static GameObject Obj(string name, Transform parent, params Type[] types)
    {
        var go = new GameObject(name, types);
        go.transform.parent = parent;
        return go;
    }

    static T Comp<T>(string name, Transform parent) where T : Component
    {
        return Obj(name, parent, typeof(T)).GetComponent<T>();
    }

    /// <summary>
    /// Like Obj, but the object starts inactive, as the result, pause and control panels must.
    /// </summary>
    static GameObject Off(string name, Transform parent, params Type[] types)
    {
        var go = Obj(name, parent, types);
        go.SetActive(false);
        return go;
    }

    /// <summary>
    /// Makes count new assets numbered from 1; for example, Assets&lt;Material&gt;("Sky", 4) gives
    /// Sky1 to Sky4.
    /// </summary>
    static T[] Assets<T>(string name, int count) where T : UnityEngine.Object, new()
    {
        return Enumerable.Range(1, count).Select(i => new T { name = name + i }).ToArray();
    }

    /// <summary>The race scene, after <see cref="RaceOptions.Save"/>.</summary>
    public static RaceScene Build()
    {
        // Singletons and pressed flags are cleared first. The BGM and SFX managers' Awake claims
        // instance only when it is null, so without this a second Build would keep the first
        // scene's managers.
        MyPluginManager.instance = null;
        BGMManager.instance = null;
        SFXManager.instance = null;
        InputControlButton.isAccelPressed = InputControlButton.isBrakePressed = false;
        InputControlButton.isLeftPressed = InputControlButton.isRightPressed = false;

        var s = new RaceScene();
        // These tags are the ones the game looks objects up by; for example, InputControlButton
        // and InfRacer_TrafficVeh find GameM in Start.
        Obj("PluginManager", null, typeof(MyPluginManager)).tag = "plug";
        Obj("BGM", null, typeof(AudioSource), typeof(BGMManager)).tag = "bgm";
        Obj("SFX", null, typeof(AudioSource), typeof(SFXManager)).tag = "sfx";
        s.platform = Comp<PlatformManager>("Platforms", null);
        // Twelve environment objects, one per combined environment and weather id, since
        // PlatformManager.LoadEnvi activates Envis[id - 1].
        s.platform.Envis = Enumerable.Range(1, 12).Select(i => Obj("Envi" + i, s.platform.transform)).ToArray();

        var gmObj = Obj("GameManager", null);
        gmObj.tag = "GameM";
        var gm = s.game = gmObj.AddComponent<InfRacer_GameManager>();
        gm.LanePoints = Lanes;
        gm.initPos = new Vector3(-1.25f, 0.15f, 0);
        gm.initRot = Quaternion.identity;
        // Three traffic prefabs with speeds 20, 25 and 30.
        gm.TrafficVehs = new[] { Traffic(1, 20f), Traffic(2, 25f), Traffic(3, 30f) };
        // Registers a car prefab under each name from MyCar1 to MyCarN, one per MAX_SPEED entry,
        // so any vehicle id in that range can be loaded.
        for (int v = 1; v <= GameData.MAX_SPEED.Length; v++)
            Resources.Register("MyCar" + v, CarPrefab(v));

        var canvas = gm.CanvasRect = Comp<RectTransform>("Canvas", null);
        canvas.sizeDelta = new Vector2(800, 480);
        var c = canvas.transform;
        gm.UI_Element = canvas;
        gm.PanelIntro = Obj("PanelIntro", c);
        gm.PanelBlack = Obj("PanelBlack", c, typeof(CanvasGroup));
        gm.PanelGame = Obj("PanelGame", c);
        // The result, pause and control panels start hidden. IsOver and Play test whether they are
        // active.
        gm.PanelResult = Off("PanelResult", c);
        gm.PanelPause = Off("PanelPause", c);
        gm.PanelControl = Off("PanelControl", c);
        gm.HideObjs = Obj("HideObjs", c);
        var g = gm.PanelGame.transform;
        // The pedals object carries InputControlButton, whose Update repeats a pedal handler each
        // frame from the static flags.
        s.pedals = Obj("Pedals", g, typeof(InputControlButton));
        gm.ButtonAccel = Obj("ButtonAccel", s.pedals.transform);
        gm.ButtonBrake = Obj("ButtonBrake", s.pedals.transform);
        gm.PanelTilt = Obj("PanelTilt", g);
        gm.PanelTouch = Obj("PanelTouch", g);
        gm.controlButtons = new[] { Comp<Button>("ButtonTilt", g), Comp<Button>("ButtonTouch", g) };
        gm.tutoControlButtons = new[] { Comp<Button>("TutoTilt", gm.PanelControl.transform), Comp<Button>("TutoTouch", gm.PanelControl.transform) };
        // Each control and tutorial button gets an Image as its image.
        foreach (var b in gm.controlButtons.Concat(gm.tutoControlButtons))
            b.image = b.gameObject.AddComponent<Image>();
        gm.labelScore = Comp<Text>("Score", g);
        gm.labelCloseCalls = Comp<Text>("CloseCalls", g);
        gm.labelDist = Comp<Text>("Dist", g);
        gm.labelSpeed = Comp<Text>("Speed", g);
        gm.labelHiSpeedTimer = Comp<Text>("HiSpeedTimer", g);
        gm.labelOppLaneTimer = Comp<Text>("OppLaneTimer", g);
        gm.labelGameTimer = Comp<Text>("GameTimer", g);
        gm.labelInfo = Comp<Text>("Info", g);
        gm.labelTemp = Comp<Text>("Temp", g);
        gm.debugText = Comp<Text>("Debug", c);
        gm.GameTimerPanel = Obj("GameTimerPanel", g);
        gm.HiSpeedTimerPanel = Obj("HiSpeedTimerPanel", g, typeof(Animator));
        gm.OppLaneTimerPanel = Obj("OppLaneTimerPanel", g, typeof(Animator));
        gm.ScorePanel = Obj("ScorePanel", g);
        gm.CloseCallsPanel = Obj("CloseCallsPanel", g);
        gm.UISignal = Obj("UISignal", c, typeof(Animator));
        gm.UISignalRed = Obj("UISignalRed", gm.UISignal.transform);
        gm.UISignalGreen = Obj("UISignalGreen", gm.UISignal.transform);
        gm.PopupInfoPanel = Off("PopupInfoPanel", c, typeof(Image), typeof(Animator)).GetComponent<Image>();
        gm.spriteStop = new Sprite { name = "Stop" };
        gm.spriteGo = new Sprite { name = "Go" };
        gm.spriteTrafficViolated = new Sprite { name = "TrafficViolated" };
        gm.TextCloseCalls = Obj("TextCloseCalls", c, typeof(RectTransform), typeof(Text)).GetComponent<Text>();

        var r = gm.PanelResult.transform;
        gm.highScoreBatch = Obj("HighScoreBatch", r);
        gm.buttonDoubleCash = Obj("ButtonDoubleCash", r);
        gm.labelResScore = Comp<Text>("ResScore", r);
        gm.labelResCloseCalls = Comp<Text>("ResCloseCalls", r);
        gm.labelResDist = Comp<Text>("ResDist", r);
        gm.labelResHiSpeed = Comp<Text>("ResHiSpeed", r);
        gm.labelResTrafficViolation = Comp<Text>("ResTrafficViolation", r);
        gm.labelResScorePts = Comp<Text>("ResScorePts", r);
        gm.labelResCloseCallsPts = Comp<Text>("ResCloseCallsPts", r);
        gm.labelResDistPts = Comp<Text>("ResDistPts", r);
        gm.labelResHiSpeedPts = Comp<Text>("ResHiSpeedPts", r);
        gm.labelResTrafficViolationPts = Comp<Text>("ResTrafficViolationPts", r);
        gm.labelResCoinsEarned = Comp<Text>("ResCoinsEarned", r);
        gm.labelResTotCoins = Comp<Text>("ResTotCoins", r);
        gm.labelResHighScore = Comp<Text>("ResHighScore", r);
        gm.labelResExtraCash = Comp<Text>("ResExtraCash", r);
        gm.labelResDecalBonus = Comp<Text>("ResDecalBonus", r);

        gm.TopCam = Obj("TopCam", null, typeof(Camera));
        gm.TopCam.transform.position = new Vector3(0, 30, -5);
        gm.TopCam.transform.rotation = Quaternion.Euler(90, 0, 0);
        gm.RearCam = Obj("RearCam", null, typeof(Camera), typeof(SmoothFollow));
        gm.PlayerVFXObj = Obj("PlayerVFX", null);
        // Six audio sources on the player effects object.
        for (int i = 0; i < 6; i++)
            gm.PlayerVFXObj.AddComponent<AudioSource>();
        gm.brakeClip = new AudioClip { name = "Brake" };
        gm.closeCallsClip = new AudioClip { name = "CloseCall" };
        // One horn clip per horn price entry, matching the horn count.
        gm.hornClip = Assets<AudioClip>("Horn", GameData.HORN_PRICE.Length);
        gm.driverVoices = Assets<AudioClip>("Voice", 3);
        gm.NOSTexture = new Texture { name = "NOS" };

        gm.weatherMaterials = Assets<Material>("Sky", 4);
        gm.rainParticle = Obj("Rain", null);
        gm.dirLight = Comp<Light>("DirLight", null);
        gm.daySkybox = Obj("DaySky", null);
        gm.eveSkybox = Obj("EveSky", null);
        gm.nightSkybox = Obj("NightSky", null);
        gm.overcastSkybox = Obj("OvercastSky", null);
        return s;
    }

    /// <summary>
    /// The traffic_veh tag is the one Pass searches for. The built car is handed to Engine.Prefab.
    /// </summary>
    static GameObject Traffic(int n, float speed)
    {
        var t = Obj("Traffic" + n, null, typeof(Collider), typeof(InfRacer_TrafficVeh));
        t.tag = "traffic_veh";
        t.GetComponent<InfRacer_TrafficVeh>().speed = speed;
        Engine.Prefab(t);
        return t;
    }

    /// <summary>
    /// Builds the player car for vehId, tagged Player so Car finds it. It has three lives and 10
    /// percent extra cash, its effect emitters start inactive, and the hero, weapon and
    /// source-point arrays share one empty array.
    /// </summary>
    static GameObject CarPrefab(int vehId)
    {
        var root = Obj("MyCar" + vehId, null, typeof(Collider), typeof(MyVehicleProp), typeof(InfRacer_Car4W));
        root.tag = "Player";
        var t = root.transform;
        var prop = root.GetComponent<MyVehicleProp>();
        prop.vehId = vehId;
        prop.lives = 3;
        prop.extraCashPercent = 10;
        prop.HideInGame = new[] { Obj("GarageStand", t) };
        prop.isColorChangeable = true;
        prop.vehMaterial = new Material { name = "Body" };
        prop.vehTextures = Assets<Texture>("Decal", GameData.DECAL_PRICE.Length);
        prop.hornObjs = new[] { Obj("Horn1", t), Obj("Horn2", t) };
        prop.HeadLightProjector = Obj("HeadLightProjector", t);

        var car = root.GetComponent<InfRacer_Car4W>();
        car.sideTargetPoint = 4.5f;
        car.FullBody = Obj("FullBody", t);
        car.CarBody = Obj("CarBody", car.FullBody.transform);
        Obj("CamTarget", t).transform.position = new Vector3(0, 1, 0);
        // Four wheel objects under the car body.
        for (int i = 1; i <= 4; i++)
            Obj("Wheel" + i, car.CarBody.transform, typeof(InfRacer_CarWheel));
        car.DriverCam = Obj("DriverCam", t, typeof(Camera));
        car.DriverCam.transform.position = new Vector3(-0.3f, 1.1f, 0.2f);
        car.BrakeLight = Obj("BrakeLight", t);
        car.NOS = Off("NOS", t);
        car.hitEffect = Off("HitEffect", t);
        car.LSkidEmitter = Off("LSkid", t);
        car.RSkidEmitter = Off("RSkid", t);
        car.LSparkEmitter = Off("LSpark", t);
        car.RSparkEmitter = Off("RSpark", t);
        car.CollisionSpark = Obj("CollisionSpark", null);
        Engine.Prefab(car.CollisionSpark);
        car.Heroes = car.Weapons = car.SrcPoints = new GameObject[0];
        return root;
    }

    /// <summary>
    /// Advances the engine by one Step and adds Step to time, so time is the simulated seconds
    /// since the scene was built.
    /// </summary>
    public void Frame()
    {
        Engine.Frame(Step);
        time += Step;
    }

    /// <summary>
    /// One second runs about 60 frames; t grows by repeated float addition, so the count can differ
    /// by one from seconds times 60.
    /// </summary>
    public void Frames(float seconds)
    {
        for (float t = 0; t < seconds; t += Step)
            Frame();
    }

    /// <summary>The player car leaves the traffic car's trigger.</summary>
    public void CloseCall(GameObject traffic)
    {
        // InfRacer_TrafficVeh answers with UpdateCloseCalls at its own position, but only because
        // the collider it receives is tagged Player.
        traffic.SendMessage("OnTriggerExit", Car.GetComponent<Collider>());
    }

    /// <summary>The player car hits the traffic car.</summary>
    public void Crash(GameObject traffic)
    {
        // The collision's two points are half a unit up and one unit ahead of the player; the
        // second is also half a unit to the right.
        var p = Car.transform.position;
        Car.gameObject.SendMessage("OnCollisionEnter", new Collision(traffic.transform, p + new Vector3(0, 0.5f, 1), p + new Vector3(0.5f, 0.5f, 1)));
    }

    /// <summary>
    /// Plays the player until the game is over or the time is up: closes the tutorial, holds the
    /// accelerator, steers now and then, and stands in for the physics engine. A traffic car that
    /// passes the player one lane over is a close call, and one in its lane crashes into it in the last 20
    /// seconds.
    /// </summary>
    public void Play(float seconds, Action<string> print)
    {
        // When the pref is missing, the control mode defaults to tilt. It decides how Steer moves
        // the car.
        int control = PlayerPrefs.GetInt(GameData.PREFS_PLAYER_CONTROL_INF, GameData.CONTROL_TILT_ID);
        // A first frame runs before the loop reads IsOver and the panels.
        Frame();
        int shown = 0;
        while (time < seconds && !IsOver)
        {
            // Closes the control tutorial whenever it shows, and presses the accelerator again
            // whenever its flag is down.
            if (game.PanelControl.activeSelf) game.OnCloseControlPanel();
            if (!InputControlButton.isAccelPressed) game.OnAccelApplied();
            // Steers left in even five-second blocks and right in odd ones, for only the first 0.2
            // seconds of each. For example, at time 7.1 the block (int)(7.1 / 5) = 1 is odd, so
            // side is 1, but 7.1 % 5 = 2.1 is not below 0.2, so there is no steering.
            Steer(control, (int)(time / 5) % 2 == 0 ? -1 : 1, time % 5 < 0.2f);
            Frame();
            // Crashes are allowed once time reaches seconds - 20; with 120 seconds, that is from
            // 100 on.
            Pass(time >= seconds - 20);
            // Prints at most one line per whole second, the first once time passes 1.
            if ((int)time > shown)
            {
                shown = (int)time;
                print(string.Format("{0,4}s  speed {1}  score {2}  dist {3}  close calls {4}  hi-speed {5}  opp-lane {6}  timer {7}",
                    shown, game.labelSpeed.text, game.labelScore.text, game.labelDist.text, game.labelCloseCalls.text,
                    game.labelHiSpeedTimer.text, game.labelOppLaneTimer.text, game.labelGameTimer.gameObject.activeSelf ? game.labelGameTimer.text : "-"));
            }
        }
        // Releases the steering once the loop ends.
        Steer(control, 0, false);
        if (IsOver) CountCoins();
    }

    /// <summary>Runs frames while the result panel counts its coins up, one a frame.</summary>
    public void CountCoins()
    {
        // last starts null, so at least one frame runs. The loop stops after the first frame that
        // leaves the earned-coins label unchanged.
        for (string last = null; last != game.labelResCoinsEarned.text; )
        {
            last = game.labelResCoinsEarned.text;
            Frame();
        }
    }

    /// <summary>
    /// With tilt, the x of the acceleration is 0.3 times side while on, and otherwise 0. With
    /// touch, only the matching side is pressed and the other released, so a side of 0 or on false
    /// releases both.
    /// </summary>
    void Steer(int control, int side, bool on)
    {
        if (control == GameData.CONTROL_TILT_ID)
        {
            Input.acceleration = new Vector3(on ? 0.3f * side : 0, 0, 0);
            return;
        }
        if (on && side < 0) game.OnLeftControlPressed(); else game.OnLeftControlReleased();
        if (on && side > 0) game.OnRightControlPressed(); else game.OnRightControlReleased();
    }

    /// <summary>
    /// A crossing needs a stored z from the last frame in front of the player and a current z at or
    /// behind it. A car's first sighting only records its z.
    /// </summary>
    void Pass(bool crash)
    {
        var p = Car.transform.position;
        foreach (var t in GameObject.FindGameObjectsWithTag("traffic_veh"))
        {
            float z = t.transform.position.z, before;
            // dx is the sideways gap. With lanes 2.5 apart, below 1.5 means the same lane, and
            // from 1.5 up to 3 means the next lane.
            float dx = Math.Abs(t.transform.position.x - p.x);
            if (trafficZ.TryGetValue(t, out before) && before > p.z && z <= p.z)
            {
                // In its own lane the player dodges it until the last 20 seconds; one lane over is a close call.
                if (dx < 1.5f && crash) Crash(t);
                else if (dx >= 1.5f && dx < 3f) CloseCall(t);
            }
            // Stored every frame, crossing or not, for the next Pass.
            trafficZ[t] = z;
        }
    }

    /// <summary>
    /// Reads the result labels as they stand. The extra cash, decal bonus and high score lines show
    /// the label text alone.
    /// </summary>
    public string[] Results()
    {
        var g = game;
        return new[]
        {
            "Score:        " + g.labelResScore.text,
            "Close calls:  " + g.labelResCloseCalls.text,
            "Distance:     " + g.labelResDist.text,
            "High speed:   " + g.labelResHiSpeed.text,
            "Coins earned: " + g.labelResCoinsEarned.text,
            g.labelResExtraCash.text,
            g.labelResDecalBonus.text,
            "Total coins:  " + g.labelResTotCoins.text,
            g.labelResHighScore.text,
        };
    }
}
