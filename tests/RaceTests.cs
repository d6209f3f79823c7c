/*
 * Drives the race manager (GM) through the example scene and checks what it changes in
 * PlayerPrefs, labels, cameras, audio and objects. Race saves the chosen options, fixes the random
 * seed, marks the controls tutorial as seen and applies extra prefs before it builds the scene;
 * Driving then runs three frames. Traffic clones the first traffic prefab at a given place and
 * runs a frame, and Field and Call reach private members by reflection. Audio picks a sound source
 * on PlayerVFXObj by index; the tests use 0 for the engine, 1 for the horn, 2 for a crash, 4 for
 * close calls and 5 for the driver's voice.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using GM = InfRacer_GameManager;

namespace Tests
{
    public class RaceTests : IDisposable
    {
        readonly string root = Path.Combine(Path.GetTempPath(), "Race" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            if (Directory.Exists(root))
                Directory.Delete(root, true);
        }

        // The example's scene with these saved choices; the tutorial was seen unless said otherwise.
        RaceScene Race(Action<RaceOptions> choose = null, Action prefs = null, bool tutorialSeen = true)
        {
            var o = new RaceOptions();
            if (choose != null) choose(o);
            o.Save();
            // The data path is set for each scene, inside this test's own folder.
            Application.persistentDataPath = Path.Combine(root, "a", "b");
            UnityEngine.Random.InitState(7);
            // Without this flag the race opens the controls panel and stops time, as
            // FirstPlayFreezesOnTheControlsTutorialUntilClosed shows.
            if (tutorialSeen) PlayerPrefs.SetInt("PREFS_INF_TUTO", 1);
            if (prefs != null) prefs();
            return RaceScene.Build();
        }

        // Started, faded in and the player car in place.
        RaceScene Driving(Action<RaceOptions> choose = null, Action prefs = null)
        {
            var s = Race(choose, prefs);
            s.Frames(3);
            return s;
        }

        static GameObject Traffic(RaceScene s, float x, float z)
        {
            // The clone stands at height 0.15, like the player car; one frame runs before anything
            // is asserted about it.
            var t = (GameObject)UnityEngine.Object.Instantiate(s.game.TrafficVehs[0], new Vector3(x, 0.15f, z), Quaternion.identity);
            s.Frame();
            return t;
        }

        static AudioSource Audio(RaceScene s, int i)
        {
            return s.game.PlayerVFXObj.GetComponents<AudioSource>()[i];
        }

        static T Field<T>(GM g, string name)
        {
            // The name must match a private instance field; if it does not, GetField returns null
            // and GetValue throws NullReferenceException.
            return (T)typeof(GM).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(g);
        }

        static void Call(GM g, string name)
        {
            typeof(GM).GetMethod(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).Invoke(g, null);
        }

        [Fact]
        public void AShortRaceEndsWithTheSavedCoinsOnTheResultPanel()
        {
            var s = Race();
            s.Play(40, _ => { });

            Assert.True(s.IsOver);
            var saved = PlayerPrefs.GetInt("PREFS_TOT_COINS", 0);
            Assert.True(saved > 0);
            Assert.Equal(saved.ToString(), s.game.labelResTotCoins.text);
            Assert.Equal(saved.ToString(), s.game.labelResCoinsEarned.text);
        }

        [Fact]
        public void SetUpFollowsTheSavedChoices()
        {
            var s = Driving(o => { o.vehicle = 2; o.challenge = 3; o.envi = 2; o.weather = 4; o.direction = 2; },
                () => { PlayerPrefs.SetFloat("PREFS_BGM_VOL", 0.8f); PlayerPrefsX.SetIntArray(GameData.PREFS_VEH_CURDECAL, new[] { 1, 3, 1, 1, 1, 1, 1 }); });
            var g = s.game;

            // Vehicle 2 reads MAX_SPEED[1], because the index counts from 0. A stored value of 5
            // would give 80 + 5 / 10 × 20 = 90.
            Assert.Equal(80 + GameData.MAX_SPEED[1] / 10f * 20, g.speed);
            // Weather 4 turns the environment to rain whatever envi says, and the skybox comes
            // from weatherMaterials[3], one below the weather number.
            Assert.Equal(GM.InfiniteRacer_GameEnvironments.ECRRain, g.gameEnvis);
            Assert.Same(g.weatherMaterials[3], RenderSettings.skybox);
            Assert.True(g.rainParticle.activeSelf && g.overcastSkybox.activeSelf && !g.daySkybox.activeSelf);
            Assert.Equal(0.5f, g.dirLight.intensity);
            // ECRRain is environment 7, and only that one of the twelve platform environments is
            // active.
            Assert.Equal(new[] { 7 }, Enumerable.Range(0, 12).Where(i => s.platform.Envis[i].activeSelf));
            Assert.Equal(GM.InfiniteRacer_ChallengeType.FreeRide, g.challengeType);
            Assert.False(g.ScorePanel.activeSelf || g.CloseCallsPanel.activeSelf || g.GameTimerPanel.activeSelf);
            Assert.Equal(GM.InfiniteRacer_DirType.TwoWay, g.dirType);
            // The music plays at half the saved volume during the race: 0.8 becomes 0.4.
            Assert.Equal(0.4f, GameObject.FindGameObjectWithTag("bgm").GetComponent<AudioSource>().volume);
            Assert.False(g.PanelBlack.activeSelf);

            var prop = s.Car.GetComponent<MyVehicleProp>();
            Assert.Equal(2, prop.vehId);
            Assert.Equal(-1.25f, s.Car.transform.position.x);
            // Vehicle 2 has decal 3 stored, and it shows vehTextures[2], one below the decal
            // number.
            Assert.Same(prop.vehTextures[2], prop.vehMaterial.mainTexture);
            Assert.True(prop.hornObjs[0].activeSelf && !prop.hornObjs[1].activeSelf && !prop.HideInGame[0].activeSelf);
            Assert.False(prop.HeadLightProjector.activeSelf);
            var follow = g.RearCam.GetComponent<SmoothFollow>();
            Assert.Same(s.Car.transform.FindChild("CamTarget"), follow.target);
            Assert.Equal(1.5f, follow.distance);
        }

        /// <summary>
        /// In daylight on the beach the light is full and the headlights stay off; at night the
        /// light drops to 0 and they come on.
        /// </summary>
        [Theory]
        [InlineData(1, 1, GM.InfiniteRacer_GameEnvironments.BeachDay, 1f, false)]
        [InlineData(3, 3, GM.InfiniteRacer_GameEnvironments.OMRNight, 0f, true)]
        public void EnvironmentAndWeatherPickSkyLightAndHeadlights(int envi, int weather, GM.InfiniteRacer_GameEnvironments env, float light, bool headlights)
        {
            var s = Driving(o => { o.envi = envi; o.weather = weather; });

            Assert.Equal(env, s.game.gameEnvis);
            Assert.Equal(light, s.game.dirLight.intensity);
            Assert.False(s.game.rainParticle.activeSelf);
            Assert.True(s.platform.Envis[(int)env].activeSelf);
            Assert.Equal(headlights, s.Car.GetComponent<MyVehicleProp>().HeadLightProjector.activeSelf);
        }

        [Fact]
        public void FirstPlayFreezesOnTheControlsTutorialUntilClosed()
        {
            var s = Race(tutorialSeen: false);
            s.Frames(3);
            Assert.True(s.game.PanelControl.activeSelf);
            Assert.Equal(0, Time.timeScale);

            s.game.OnCloseControlPanel();
            Assert.False(s.game.PanelControl.activeSelf);
            Assert.Equal(1, Time.timeScale);
            Assert.Equal(1, PlayerPrefs.GetInt("PREFS_INF_TUTO", 0));
        }

        [Fact]
        public void PedalsAccelerateBrakeAndCoast()
        {
            var s = Driving();
            var g = s.game;
            var wheel = s.Car.CarBody.transform.FindChild("Wheel1");
            g.OnAccelApplied();
            s.Frames(2);

            var fast = g.accelFactor;
            Assert.True(fast > 0.3f);
            // The speed label shows curSpeed doubled and rounded.
            Assert.Equal(Mathf.RoundToInt(g.curSpeed * 2).ToString(), g.labelSpeed.text);
            Assert.True(int.Parse(g.labelScore.text) > 0 && float.Parse(g.labelDist.text, System.Globalization.CultureInfo.InvariantCulture) > 0);
            Assert.True(Audio(s, 0).pitch > 1);
            Assert.NotEqual(Quaternion.identity.w, wheel.localRotation.w);
            Assert.False(s.Car.BrakeLight.activeSelf);

            g.OnBrakeApplied();
            s.Frames(1);
            var braked = fast - g.accelFactor;
            Assert.True(s.Car.BrakeLight.activeSelf);

            g.OnBrakeReleased();
            var before = g.accelFactor;
            s.Frames(1);
            // Coasting loses some speed each frame, but less than a tenth of what one braking
            // frame took.
            Assert.InRange(before - g.accelFactor, 0.0001f, braked / 10);
            Assert.False(s.Car.BrakeLight.activeSelf);

            // On a turned car the body takes the car's heading as it pitches.
            s.Car.transform.rotation = Quaternion.Euler(0, 10, 0);
            // OnAccelApplied is called 300 times with no frame in between, so the body's heading
            // follows the car's 10 degrees through those calls alone.
            for (int i = 0; i < 300; i++) g.OnAccelApplied();
            Assert.InRange(s.Car.CarBody.transform.localRotation.eulerAngles.y, 9, 10.1f);
        }
        [Fact]
        public void SteeringByTiltAndTouchStopsAtTheRoadEdges()
        {
            var s = Driving();
            var g = s.game;
            g.OnAccelApplied();
            // A tilt of 0.5 on x steers right from the lane at -1.25.
            Input.acceleration = new Vector3(0.5f, 0, 0);
            s.Frames(0.2f);
            Assert.True(s.Car.transform.position.x > -1.25f);
            s.Frames(0.3f);
            Assert.True(s.Car.CarBody.transform.localRotation.z > 0.01f);
            s.Frames(3);
            // The car stops at the road edge, 4.5, and on the other side at -4.5.
            Assert.Equal(4.5f, s.Car.transform.position.x);

            Input.acceleration = Vector3.zero;
            // Switching to touch swaps the panels, colours the chosen control button green and
            // sets the tutorial's tilt button back to white.
            g.SetPlayerControl(GameData.CONTROL_TOUCH_ID);
            Assert.True(g.PanelTouch.activeSelf && !g.PanelTilt.activeSelf);
            Assert.Equal(Color.green, g.controlButtons[1].image.color);
            Assert.Equal(Color.white, g.tutoControlButtons[0].image.color);
            g.OnLeftControlPressed();
            s.Frames(0.2f);
            Assert.True(s.Car.transform.position.x < 4.5f);
            Assert.True(s.Car.transform.rotation.y < 0);
            Assert.True(s.Car.CarBody.transform.localRotation.z < -0.01f);
            s.Frames(3);
            Assert.Equal(-4.5f, s.Car.transform.position.x);
        }

        [Fact]
        public void ScrapingAWallBrakesPushesBackAndSparks()
        {
            var s = Driving();
            s.game.OnAccelApplied();
            s.Frames(1);
            var wall = new GameObject("LeftWall", typeof(Collider)) { tag = "left" }.GetComponent<Collider>();
            var x = s.Car.transform.position.x;
            var speed = s.game.accelFactor;

            s.Car.gameObject.SendMessage("OnTriggerStay", wall);
            s.Frames(0.5f);
            // Within half a second a left wall pushes the car 0.1 to the right and holds the brake
            // on; leaving the wall clears both the sparks and the brake.
            Assert.Equal(x + 0.1f, s.Car.transform.position.x, 3);
            Assert.True(s.Car.LSparkEmitter.activeSelf && InputControlButton.isBrakePressed);
            Assert.True(s.game.accelFactor < speed);

            s.Car.gameObject.SendMessage("OnTriggerExit", wall);
            Assert.False(s.Car.LSparkEmitter.activeSelf || InputControlButton.isBrakePressed);
        }

        /// <summary>
        /// One-way traffic (direction 1) has no oncoming cars. On a two-way road, left-hand driving
        /// makes lanes 2 and 3 oncoming and right-hand driving lanes 0 and 1.
        /// </summary>
        [Theory]
        [InlineData(1, GM.TwoWaySide.LeftHandDriving, new int[0])]
        [InlineData(2, GM.TwoWaySide.LeftHandDriving, new[] { 2, 3 })]
        [InlineData(2, GM.TwoWaySide.RightHandDriving, new[] { 0, 1 })]
        public void TrafficSpawnsOneCarPerLaneOncomingByDirectionAndSide(int direction, GM.TwoWaySide side, int[] oncoming)
        {
            var s = Race(o => o.direction = direction);
            s.game.drivingSide = side;
            // The player lane depends on the driving side: -1.25 for left-hand driving, 1.25 for
            // right-hand. No traffic appears before the player accelerates; then one car spawns in
            // each lane.
            s.Frames(1.9f);
            Assert.Empty(GameObject.FindGameObjectsWithTag("traffic_veh"));
            Assert.Equal(side == GM.TwoWaySide.LeftHandDriving ? -1.25f : 1.25f, s.Car.transform.position.x);

            s.game.accelFactor = 1;
            s.Frames(0.2f);
            var cars = GameObject.FindGameObjectsWithTag("traffic_veh");
            Assert.Equal(RaceScene.Lanes, cars.Select(c => c.transform.position.x).OrderBy(x => x));
            // Oncoming cars are the ones that are turned, that is, with a nonzero rotation y.
            var turned = cars.Where(c => c.transform.rotation.y != 0).Select(c => Array.IndexOf(RaceScene.Lanes, c.transform.position.x));
            Assert.Equal(oncoming, turned.OrderBy(i => i));

            var z = cars.ToDictionary(c => c, c => c.transform.position.z);
            s.Frame();
            foreach (var c in cars)
            {
                var dz = z[c] - c.transform.position.z;
                var own = c.GetComponent<InfRacer_TrafficVeh>().speed;
                // Each frame a car moves back by the player's speed plus its own if oncoming, or
                // minus it if not. With curSpeed 20, own 5 and a Step of 0.02, that is 0.5 and
                // 0.3.
                var expected = (s.game.curSpeed + (c.transform.rotation.y != 0 ? own : -own)) * RaceScene.Step;
                Assert.Equal(expected, dz, 3);
            }
        }

        [Fact]
        public void TrafficStopsAtTheCapWaitsForSpeedAndLeavesBehindThePlayer()
        {
            var s = Driving();
            // At a speed of 40 with no acceleration, two seconds bring no traffic.
            s.game.speed = 40;
            s.Frames(2);
            Assert.Empty(GameObject.FindGameObjectsWithTag("traffic_veh"));

            s.game.OnAccelApplied();
            s.game.accelFactor = 1;
            s.Frames(5);
            Assert.Equal(8, GameObject.FindGameObjectsWithTag("traffic_veh").Length);

            s.Frames(25);
            Assert.Equal(7, Field<int>(s.game, "maxTrafficVehs"));
            // Ten rises of difficulty take the cap from 7 to 11, and the gap between cars reaches
            // 100.
            for (int i = 0; i < 10; i++) Call(s.game, "IncreaseDifficulty");
            Assert.Equal(11, Field<int>(s.game, "maxTrafficVehs"));
            Assert.Equal(100f, Field<float>(s.game, "trafficDenDist"));

            var t = Traffic(s, 1.25f, -29);
            s.Frames(0.2f);
            // A car 29 units behind the player is removed within 0.2 s, and a destroyed object
            // converts to false.
            Assert.False(t);
        }

        [Fact]
        public void CloseCallsCountPlayPopUpAndUnlockAchievementsOnce()
        {
            var s = Driving();
            var g = s.game;
            var t = Traffic(s, 1.25f, 0);
            s.CloseCall(t);

            Assert.Equal("1", g.labelCloseCalls.text);
            Assert.True(g.TextCloseCalls.gameObject.activeSelf);
            Assert.Same(g.closeCallsClip, Audio(s, 4).oneShot);
            Assert.Contains(Audio(s, 5).oneShot, g.driverVoices);
            var v = g.RearCam.GetComponent<Camera>().WorldToViewportPoint(t.transform.position);
            // The popup's x is the viewport x minus 0.5, times 800: a viewport x of 0.6 gives 80.
            // Its y uses 480 in the same way.
            Assert.Equal((v.x - 0.5f) * 800, g.TextCloseCalls.GetComponent<RectTransform>().anchoredPosition.x, 2);

            s.Frames(2);
            Assert.False(g.TextCloseCalls.gameObject.activeSelf);
            // Five close calls in all unlock the first two close-call achievements, each recorded
            // only once.
            for (int i = 0; i < 4; i++) { s.CloseCall(t); s.Frame(); }
            s.Frames(1);
            Assert.Equal(new[] { "ACHIEVEMENT_CC1_ID", "ACHIEVEMENT_CC2_ID" }, GooglePlayManager.instance.achievements);
        }

        [Fact]
        public void CloseCallPopupIsPlacedThroughTheDriverCamera()
        {
            var s = Driving();
            var g = s.game;
            // Two camera changes go from the rear camera to the top one and then to the driver's.
            g.ChangeCam();
            g.ChangeCam();
            var t = Traffic(s, 1.25f, 2);
            s.CloseCall(t);

            var driver = s.Car.DriverCam.GetComponent<Camera>().WorldToViewportPoint(t.transform.position);
            var rear = g.RearCam.GetComponent<Camera>().WorldToViewportPoint(t.transform.position);
            var placed = g.TextCloseCalls.GetComponent<RectTransform>().anchoredPosition;
            // The two cameras must place the car differently, or the test could not tell which one
            // placed the popup.
            Assert.NotEqual(driver.x, rear.x, 2);
            Assert.Equal((driver.x - 0.5f) * 800, placed.x, 2);
            Assert.Equal((driver.y - 0.5f) * 480, placed.y, 2);
        }

        [Fact]
        public void HighSpeedAndOppositeLaneTimersCount()
        {
            var s = Driving(o => o.direction = 2);
            var g = s.game;
            g.OnAccelApplied();
            s.Frames(1);
            Assert.Equal("", g.labelOppLaneTimer.text);
            Assert.Equal("OppLaneOut", g.OppLaneTimerPanel.GetComponent<Animator>().state);

            // With two-way traffic and left-hand driving, x = 3 is in the opposite lanes.
            s.Car.transform.position = new Vector3(3, 0.15f, 0);
            s.Frames(2);
            Assert.True(float.Parse(g.labelOppLaneTimer.text, System.Globalization.CultureInfo.InvariantCulture) > 1);
            Assert.True(float.Parse(g.labelHiSpeedTimer.text, System.Globalization.CultureInfo.InvariantCulture) > 1);
            Assert.Equal("OppLaneIn", g.OppLaneTimerPanel.GetComponent<Animator>().state);
            Assert.Equal("HiSpeedSlideIn", g.HiSpeedTimerPanel.GetComponent<Animator>().state);
        }

        [Fact]
        public void CrashesTakeLivesBlinkAndEndTheRace()
        {
            var s = Driving();
            s.game.OnAccelApplied();
            s.Frames(1);
            var t = Traffic(s, -1.25f, 1);

            s.Crash(t);
            // A crash drops the speed factor to 0.1 and hides the body so it blinks; within 1.5 s
            // it is shown again.
            Assert.Equal(0.1f, s.game.accelFactor);
            Assert.False(s.Car.FullBody.activeSelf);
            s.Frames(1.5f);
            Assert.True(s.Car.FullBody.activeSelf && !s.IsOver);

            // The third crash in all ends the race: the crash sound plays, the engine stops and
            // the car is moved to z -20.
            s.Crash(t);
            s.Crash(t);
            Assert.True(s.IsOver);
            Assert.True(Audio(s, 2).isPlaying && !Audio(s, 0).isPlaying);
            Assert.Equal(-20f, s.Car.transform.position.z);
        }

        [Fact]
        public void FreeRideOutOfLivesSlowsDownInsteadOfEnding()
        {
            var s = Driving(o => o.challenge = 3);
            // Reseeding after setup fixes the later random draws; with seed 1 the race shows one
            // video advert and goes on instead of ending.
            UnityEngine.Random.InitState(1);
            var t = Traffic(s, -1.25f, 1);
            for (int i = 0; i < 3; i++) s.Crash(t);
            s.Frames(2);
            Assert.False(s.IsOver);
            Assert.Equal(1, UnityEngine.Advertisements.Advertisement.shown);
        }

        [Fact]
        public void TheTimerRaceEndsAfterNinetySecondsOfDriving()
        {
            var s = Driving(o => o.challenge = 2);
            // The timer stays at 0.00 until the player accelerates, and the race ends once 90
            // seconds of driving have passed.
            s.Frames(5);
            Assert.Equal("0.00", s.game.labelGameTimer.text);

            s.game.OnAccelApplied();
            s.Frames(89.5f);
            Assert.False(s.IsOver);
            s.Frames(0.6f);
            Assert.True(s.IsOver);
        }

        /// <summary>
        /// The zombie mode keeps a high score but has no leaderboard to submit it to.
        /// </summary>
        [Theory]
        [InlineData(1, "PREFS_PLAYER_HISCORE_ENDLESS", "LEADERBOARD_ENDLESS_ID")]
        [InlineData(2, "PREFS_PLAYER_HISCORE_TIMER", "LEADERBOARD_TIMER_ID")]
        [InlineData(4, "PREFS_PLAYER_HISCORE_ZOMBIE", null)]
        public void GameOverKeepsTheHiScorePerModeAndSubmitsIt(int challenge, string key, string board)
        {
            var s = Driving(o => o.challenge = challenge, () => PlayerPrefs.SetInt(key, 50));
            s.game.OnAccelApplied();
            s.Frames(5);
            s.game.GameOver();

            var score = PlayerPrefs.GetInt(key, 0);
            Assert.True(score > 50);
            Assert.Equal(score.ToString(), s.game.labelResScore.text);
            Assert.Equal("Hi-Score: " + score, s.game.labelResHighScore.text);
            Assert.True(s.game.highScoreBatch.activeSelf);
            if (board != null)
                Assert.Equal(new long[] { 50, 50, score }, GooglePlayManager.instance.scores.Where(p => p.Key == board).Select(p => p.Value));

            // A stored best of 100000 is higher than the new score, so it is kept and the
            // high-score badge stays hidden.
            var next = Driving(o => o.challenge = challenge, () => PlayerPrefs.SetInt(key, 100000));
            next.game.GameOver();
            Assert.Equal(100000, PlayerPrefs.GetInt(key, 0));
            Assert.False(next.game.highScoreBatch.activeSelf);
        }

        [Fact]
        public void CoinsAddDoubleCashExtraCashAndDecalBonusToTheTotal()
        {
            var s = Driving(null, () =>
            {
                PlayerPrefs.SetInt(GameData.PREFS_IAP_DBLCASH, 1);
                PlayerPrefs.SetInt("PREFS_TOT_COINS", 1000);
                PlayerPrefsX.SetIntArray(GameData.PREFS_VEH_CURDECAL, new[] { 3, 1, 1, 1, 1, 1, 1 });
            });
            var g = s.game;
            g.OnAccelApplied();
            s.Frames(5);
            s.CloseCall(Traffic(s, 1.25f, 0));
            g.GameOver();

            // Coins are the four point labels added up and then doubled; extra cash and the decal
            // bonus are each 10% of that, cut down to whole coins. With 123 points, coins are 246,
            // each bonus 24, and the total 1000 + 246 + 24 + 24 = 1294.
            var pts = new[] { g.labelResScorePts, g.labelResCloseCallsPts, g.labelResDistPts, g.labelResHiSpeedPts }.Sum(l => int.Parse(l.text));
            var coins = pts * 2;
            int extra = (int)(0.1f * coins), decal = (int)(0.1f * coins);
            Assert.Equal("EXTRA CASH: " + extra, g.labelResExtraCash.text);
            Assert.Equal("DECAL BONUS: " + decal, g.labelResDecalBonus.text);
            Assert.Equal(1000 + coins + extra + decal, PlayerPrefs.GetInt("PREFS_TOT_COINS", 0));
            Assert.Equal(PlayerPrefs.GetInt("PREFS_TOT_COINS", 0).ToString(), g.labelResTotCoins.text);
        }

        [Fact]
        public void TheVideoDoublesTheCoinsOnceAndHidesItsButton()
        {
            var s = Driving();
            var g = s.game;
            Assert.True(g.buttonDoubleCash.activeSelf);
            g.OnAccelApplied();
            s.Frames(5);
            g.GameOver();
            // The total started at nothing, so it equals this race's earnings; game over already
            // showed one advert.
            var earned = PlayerPrefs.GetInt("PREFS_TOT_COINS", 0);
            Assert.Equal(1, UnityEngine.Advertisements.Advertisement.shown);

            // Counting the coins after the video doubles both the label and the total, and hides
            // the button. Calling DoubleCash directly afterwards still shows another advert.
            s.CountCoins();
            Assert.Equal(2 * earned, int.Parse(g.labelResCoinsEarned.text));
            Assert.Equal(2 * earned, PlayerPrefs.GetInt("PREFS_TOT_COINS", 0));
            Assert.False(g.buttonDoubleCash.activeSelf);
            g.DoubleCash();
            Assert.Equal(2, UnityEngine.Advertisements.Advertisement.shown);
        }

        [Fact]
        public void PauseResumeAndTheMenus()
        {
            var s = Driving(null, () => PlayerPrefs.SetFloat("PREFS_BGM_VOL", 0.6f));
            var g = s.game;
            var bgm = GameObject.FindGameObjectWithTag("bgm").GetComponent<AudioSource>();
            var sfx = GameObject.FindGameObjectWithTag("sfx").GetComponent<AudioSource>();
            g.OnAccelApplied();
            // Escape pauses the game: time stops, both sounds go silent and the score stays the
            // same for a second.
            Input.PressKey(KeyCode.Escape);
            s.Frame();
            var score = g.labelScore.text;
            Assert.True(g.PanelPause.activeSelf && !g.PlayerVFXObj.activeSelf);
            Assert.Equal(0, Time.timeScale);
            Assert.Equal(0, bgm.volume + sfx.volume);
            s.Frames(1);
            Assert.Equal(score, g.labelScore.text);

            g.OnResumeClicked();
            Assert.True(!g.PanelPause.activeSelf && g.PlayerVFXObj.activeSelf && Time.timeScale == 1);
            // Resuming sets the music back to half the saved volume (0.6 becomes 0.3) and the
            // effects to full.
            Assert.Equal(0.3f, bgm.volume, 3);
            Assert.Equal(1f, sfx.volume);

            g.OnRestartClicked();
            // Restart loads the loading level. The menu loads the garage loader and puts the full
            // saved volume and time back.
            Assert.Equal(GameData.SCENE_LOADING_LEVEL, Application.requestedLevel);
            g.OnPauseClicked();
            g.OnMenuButtonClicked();
            Assert.Equal(GameData.SCENE_GARAGE_LOADER, Application.requestedLevel);
            Assert.Equal(0.6f, bgm.volume, 3);
            Assert.Equal(1, Time.timeScale);
            g.OnHomeClicked();
            Assert.Equal(GameData.SCENE_HOME, Application.requestedLevel);
        }

        [Fact]
        public void CamerasHornAndLeaderboardButton()
        {
            var s = Driving();
            var g = s.game;
            // C switches from the rear camera to the top one; ChangeCam then goes on to the driver
            // camera and back to the rear one.
            Input.PressKey(KeyCode.C);
            s.Frame();
            Assert.True(g.TopCam.activeSelf && !g.RearCam.activeSelf);
            g.ChangeCam();
            Assert.True(s.Car.DriverCam.activeSelf && !g.TopCam.activeSelf);
            g.ChangeCam();
            Assert.True(g.RearCam.activeSelf && !s.Car.DriverCam.activeSelf);

            g.OnHornApplied();
            Assert.Same(g.hornClip[0], Audio(s, 1).oneShot);
            g.ShowLeaderboardButtonClicked();
            Assert.Equal(1, GooglePlayManager.instance.leaderboardsShown);
        }

        [Fact]
        public void NitroBoostsTheSpeedAndShowsItsEffect()
        {
            var s = Driving();
            // The pedals are switched off so that only the speed factor set here counts. Nitro
            // multiplies the speed by 1.2: a speed of 100 at factor 0.5 gives 60 with nitro and 50
            // without.
            s.pedals.SetActive(false);
            s.game.accelFactor = 0.5f;
            s.Car.ApplyNOS();
            s.Frame();
            Assert.True(s.Car.NOS.activeSelf);
            Assert.Equal(s.game.speed * s.game.accelFactor * 1.2f, s.game.curSpeed, 2);

            s.Car.StopNOS();
            s.Frame();
            Assert.False(s.Car.NOS.activeSelf);
            Assert.Equal(s.game.speed * s.game.accelFactor, s.game.curSpeed, 2);
        }

        [Fact]
        public void CrashSparksStandAtEachContactPoint()
        {
            var s = Driving();
            s.Crash(Traffic(s, -1.25f, 1));
            var sparks = GameObject.FindGameObjectsWithTag("Untagged").Where(o => o.name == "CollisionSpark").Select(o => o.transform.position.x);
            // A crash leaves a spark at each of its two contact points, at x -1.25 and -0.75.
            Assert.Equal(new[] { -1.25f, -0.75f }, sparks.OrderBy(x => x));
        }

        [Fact]
        public void TrafficSignalPanelAndPopups()
        {
            var s = Driving();
            var g = s.game;
            // Being caught twice, 2 s apart, does not leave the signal red 3.5 s after the second
            // time.
            g.CaughtByTrafficSignal();
            s.Frames(2);
            g.CaughtByTrafficSignal();
            s.Frames(3.5f);
            Assert.False(g.isTrafficSignalRed);

            g.ShowTrafficRed();
            g.ShowTrafficPanel();
            Assert.Equal("TrafficUIOn", g.UISignal.GetComponent<Animator>().state);
            Assert.Same(g.spriteStop, g.PopupInfoPanel.sprite);
            Assert.True(g.PopupInfoPanel.gameObject.activeSelf);
            // The info popup hides itself within 4.2 s and plays its panel-down state.
            s.Frames(4.2f);
            Assert.False(g.PopupInfoPanel.gameObject.activeSelf);
            Assert.Equal("InfoBottomPanelDown", g.PopupInfoPanel.GetComponent<Animator>().state);

            g.ShowTrafficGreen();
            g.ShowTrafficPanel();
            Assert.Same(g.spriteGo, g.PopupInfoPanel.sprite);
            g.UpdateTrafficViolation();
            Assert.Same(g.spriteTrafficViolated, g.PopupInfoPanel.sprite);
            g.HideTrafficPanel();
            Assert.Equal("TrafficUIOff", g.UISignal.GetComponent<Animator>().state);

            var score = int.Parse(g.labelScore.text);
            // UpdateScore adds its points to the score shown after the next frame.
            g.UpdateScore(100);
            s.Frame();
            Assert.Equal(score + 100, int.Parse(g.labelScore.text));
        }
    }
}
