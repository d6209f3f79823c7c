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
            Application.persistentDataPath = Path.Combine(root, "a", "b");
            UnityEngine.Random.InitState(7);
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
            return (GameObject)UnityEngine.Object.Instantiate(s.game.TrafficVehs[0], new Vector3(x, 0.15f, z), Quaternion.identity);
        }

        static AudioSource Audio(RaceScene s, int i)
        {
            return s.game.PlayerVFXObj.GetComponents<AudioSource>()[i];
        }

        static T Field<T>(GM g, string name)
        {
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

            Assert.Equal(80 + GameData.MAX_SPEED[1] / 10f * 20, g.speed);
            Assert.Equal(GM.InfiniteRacer_GameEnvironments.ECRRain, g.gameEnvis);
            Assert.Same(g.weatherMaterials[3], RenderSettings.skybox);
            Assert.True(g.rainParticle.activeSelf && g.overcastSkybox.activeSelf && !g.daySkybox.activeSelf);
            Assert.Equal(0.5f, g.dirLight.intensity);
            Assert.Equal(new[] { 7 }, Enumerable.Range(0, 12).Where(i => s.platform.Envis[i].activeSelf));
            Assert.Equal(GM.InfiniteRacer_ChallengeType.FreeRide, g.challengeType);
            Assert.False(g.ScorePanel.activeSelf || g.CloseCallsPanel.activeSelf || g.GameTimerPanel.activeSelf);
            Assert.Equal(GM.InfiniteRacer_DirType.TwoWay, g.dirType);
            Assert.Equal(0.4f, GameObject.FindGameObjectWithTag("bgm").GetComponent<AudioSource>().volume);
            Assert.False(g.PanelBlack.activeSelf);

            var prop = s.Car.GetComponent<MyVehicleProp>();
            Assert.Equal(2, prop.vehId);
            Assert.Equal(-1.25f, s.Car.transform.position.x);
            Assert.Same(prop.vehTextures[2], prop.vehMaterial.mainTexture);
            Assert.True(prop.hornObjs[0].activeSelf && !prop.hornObjs[1].activeSelf && !prop.HideInGame[0].activeSelf);
            Assert.False(prop.HeadLightProjector.activeSelf);
            var follow = g.RearCam.GetComponent<SmoothFollow>();
            Assert.Same(s.Car.transform.FindChild("CamTarget"), follow.target);
            Assert.Equal(1.5f, follow.distance);
        }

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
            Assert.InRange(before - g.accelFactor, 0.0001f, braked / 10);
            Assert.False(s.Car.BrakeLight.activeSelf);
        }
    }
}
