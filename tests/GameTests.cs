/*
 * Runs the game end to end on the host's frame loop: each test resets the host, keeps save data in
 * its own temporary folder, captures console output and adds the same two objects as the example,
 * then drives frames with keys, mouse and touches. Checks read the cloned UI by its "(Clone)"
 * names, the player and scene components, the Audio statics, game.dat and printed lines; a second
 * start() in one test reuses the folder and the writer.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The game keeps static state: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

// The jobs, through Game as the example starts it.
public class GameTests : IDisposable {
  /// <summary>
  /// xUnit makes a new instance per test, so each test gets its own folder, deleted with its
  /// contents in Dispose.
  /// </summary>
  readonly string dir = Directory.CreateTempSubdirectory().FullName;
  readonly StringWriter output = new StringWriter();
  Game game;

  public void Dispose() => Directory.Delete(dir, true);

  /// <summary>
  /// Order matters: reset clears the previous test's state and seeds Random with 1; the path and
  /// console are set before AddComponent, which runs Awake at once, and ads.url and before_start
  /// take effect after Awake but before the frames that send Start.
  /// </summary>
  void start(Action<Game> before_start = null) {
    Host.reset();
    Application.persistentDataPath = dir;
    Console.SetOut(output);
    game = new GameObject("Game").AddComponent<Game>();
    new GameObject("StartAppBackPlugin").AddComponent<StartAppBackPlugin>();
    game.game_data.ads.url = "http://127.0.0.1:9/";
    before_start?.Invoke(game);
    Host.run(2);
  }

  void start_run() {
    start();
    key(KeyCode.F6);
    Host.run(30);
  }

  /// <summary>
  /// The host clears pressed and released after every frame, so GetKeyDown holds only in the first
  /// frame and GetKeyUp only in the second.
  /// </summary>
  static void key(KeyCode key) {
    Host.key(key, true);
    Host.run(1);
    Host.key(key, false);
    Host.run(1);
  }

  /// <summary>
  /// Clone names end in "(Clone)"; a missing or inactive root makes this throw rather than return
  /// null.
  /// </summary>
  static Transform ui(string root, string name) => GameObject.Find(root + "(Clone)").transform.Find("Canvas/" + name);
  static string text(string root, string name) => ui(root, name).GetComponent<Text>().text;

  /// <summary>
  /// The down edge sets mouse_pressed for that frame only, so GetMouseButtonDown fires once per
  /// click.
  /// </summary>
  static void click(string root, string name) {
    var p = ui(root, name).position;
    Host.mouse(true, p.x, p.y);
    Host.run(1);
    Host.mouse(false, p.x, p.y);
    Host.run(1);
  }

  static GameObject player => GameObject.Find("Player(Clone)");
  static Player player_component => player.GetComponent<Player>();
  static GameScene scene => GameObject.Find("GameScene(Clone)").GetComponent<GameScene>();
  string file => Path.Combine(dir, "game.dat");
  /// <summary>
  /// Split gives one piece more than there are matches: "ad x ad" split on "ad" is 3 pieces, so 2.
  /// </summary>
  int count(string text) => output.ToString().Split(text).Length - 1;

  [Fact]
  public void start_shows_the_saved_highscores_and_scales_the_menu_in() {
    // Saved with volumes 0.5 and 0.25, then zeroed, so the check below passes only if start loads
    // them from game.dat.
    Application.persistentDataPath = dir;
    Audio.sound_volume = 0.5f;
    Audio.music_volume = 0.25f;
    var saved = new GameData();
    saved.highscores.AddRange(new[] { 30, 12 });
    saved.save();
    byte[] bytes = File.ReadAllBytes(file);
    Audio.sound_volume = Audio.music_volume = 0;

    start();
    Host.run(150);
    Assert.Equal("30", text("Menu", "Highscore1"));
    Assert.Equal("12", text("Menu", "Highscore2"));
    Assert.Equal((0.5f, 0.25f), (Audio.sound_volume, Audio.music_volume));
    Assert.Equal(new Vector3(1, 1, 0), ui("Menu", "ExitButton").localScale);
    Assert.False(Audio.audio_music_source.isPlaying);
    // Start must leave the file byte for byte unchanged.
    Assert.Equal(bytes, File.ReadAllBytes(file));
  }

  [Fact]
  public void save_data_without_a_file_or_with_a_broken_ads_part() {
    start();
    Assert.Equal((1f, 1f), (Audio.sound_volume, Audio.music_volume));
    Assert.True(File.Exists(file));

    var saved = new GameData();
    saved.highscores.Add(7);
    saved.ads.date = 5;
    saved.ads.new_app_urls["google-play-url"] = "market://x";
    saved.save();
    // Drops the last two bytes; the scores must still load while the ads part falls back to empty
    // values.
    File.WriteAllBytes(file, File.ReadAllBytes(file)[..^2]);
    start();
    Assert.Equal(new[] { 7 }, game.game_data.highscores);
    Assert.Equal(0, game.game_data.ads.date);
    Assert.Empty(game.game_data.ads.new_app_urls);
  }

  [Fact]
  public void f6_starts_a_run() {
    start();
    Host.key(KeyCode.F6, true);
    Host.run(1);
    Assert.Equal(new Vector3(-0.5f, 1, 0), player.transform.position);
    Assert.Equal(2, Host.objects.Count(o => o.name.StartsWith("Island")));
    Host.key(KeyCode.F6, false);
    Host.run(100);
    Assert.True(GameObject.Find("Menu(Clone)") == null);
    Assert.NotNull(GameObject.Find("Background(Clone)"));
    Assert.True(Audio.audio_music_source.isPlaying);
    Assert.True(Audio.audio_music_source.volume > 0.9f);
    key(KeyCode.F6);
    Assert.Single(Host.objects, o => o.name == "GameScene(Clone)");
  }

  [Fact]
  public void a_run_scrolls_scores_and_prunes() {
    start();
    click("Menu", "StartButton");
    var first_island = Host.objects.First(o => o.name.StartsWith("Island"));
    for(int i = 0; i < 260; i++) {
      var p = player.transform.position;
      // Held at y 20, far above the -10 death line, for all 260 frames.
      player.transform.position = new Vector3(p.x, 20, 0);
      Host.run(1);
    }
    float x = player.transform.position.x;
    Assert.Equal("6", text("GameScene", "Highscore"));
    Assert.InRange(Camera.main.transform.position.x - x, 1.5f, 2);
    Assert.Contains(Host.objects, o => o.name.StartsWith("Island") && o.transform.position.x > x + 15);
    Assert.Contains(Host.objects, o => o.name.StartsWith("Cloud"));
    Assert.Contains(Host.objects, o => o.name.StartsWith("BumpUp"));
    Assert.Contains(Host.objects, o => o.name.StartsWith("Orb"));
    // The held reference is not C# null; == null passes because Object's operator treats a
    // destroyed object as null.
    Assert.True(first_island == null);
  }

  [Fact]
  public void a_press_dashes_holding_hovers_and_the_release_fades_the_dash() {
    start_run();
    // Precision of 3 decimal places.
    Assert.Equal(0.5f, player.transform.position.y, 3);
    var sprite = player.GetComponent<SpriteRenderer>().sprite;
    Host.key(KeyCode.Space, true);
    Host.run(5);
    Assert.NotSame(sprite, player.GetComponent<SpriteRenderer>().sprite);
    Assert.True(player_component.velocity.y > 0);
    Assert.True(player.transform.Find("DashDust").GetComponent<ParticleSystem>().enableEmission);
    Assert.Same(Audio.dash, Audio.audio_sound_source.clip);
    Host.key(KeyCode.Space, false);
    Host.run(3);
    Assert.True(Audio.audio_sound_source.volume < Audio.sound_volume);
    float rising = player_component.velocity.y;
    // Pressing again while rising slows the climb, and 40 frames of holding keep the fall above
    // -0.12.
    Host.key(KeyCode.Space, true);
    Host.run(3);
    Assert.True(player_component.velocity.y < rising);
    Host.run(40);
    Assert.True(player_component.velocity.y > -0.12f);
  }

  [Fact]
  public void a_bump_up_throws_the_horse_and_animates_its_arrows() {
    start_run();
    scene.add_object(Prefabs.bump_up, player.transform.position);
    Host.run(20);
    Assert.True(player_component.velocity.y > 0.3f);
    Assert.True(player_component.velocity.x > 0.5f);
    float y = GameObject.Find("Up2").transform.localPosition.y;
    Assert.True(y > 0 && y < 1);
  }

  [Fact]
  public void an_orb_bursts_pings_and_adds_5() {
    start_run();
    scene.add_object(Prefabs.orb, player.transform.position);
    Host.run(2);
    Assert.True(GameObject.Find("Orb(Clone)") == null);
    Assert.NotNull(GameObject.Find("OrbParticles(Clone)"));
    Assert.Same(Audio.ping, Audio.audio_sound_source.clip);
    Assert.Equal(6, scene.highscore);
  }

  [Fact]
  public void below_minus_10_the_horse_dies_and_the_game_is_over() {
    start_run();
    player.transform.position = new Vector3(player.transform.position.x, -11, 0);
    Host.run(3);
    Assert.True(player_component.is_dead);
    Assert.NotNull(GameObject.Find("DeathExplosion(Clone)"));
    Assert.Same(Audio.gameover, Audio.audio_sound_source.clip);
    Assert.False(player.transform.Find("MagicDust").GetComponent<ParticleSystem>().enableEmission);
    int score = scene.highscore;
    // 140 frames bring back the try-again menu; the second start then reads the same folder's
    // game.dat.
    Host.run(140);
    Assert.True(ui("Menu", "TryAgainTitle").gameObject.activeSelf);
    Assert.False(ui("Menu", "GameTitle").gameObject.activeSelf);
    Assert.Equal(score.ToString(), text("Menu", "Highscore1"));
    start();
    Assert.Equal(new[] { score }, game.game_data.highscores);
  }

  [Fact]
  public void running_into_an_islands_side_kills() {
    start_run();
    var p = player.transform.position;
    player.transform.position = new Vector3(p.x, p.y - 1, 0);
    Host.run(1);
    Assert.True(player_component.is_dead);
  }

  [Fact]
  public void settings_pause_the_run_and_start_resumes_it() {
    start_run();
    click("GameScene", "SettingsButton");
    Assert.Equal(0, Time.timeScale);
    Assert.True(ui("Menu", "SettingsTitle").gameObject.activeSelf);
    float x = player.transform.position.x;
    // With timeScale 0 the host skips FixedUpdate and the player stays put, yet the menu's
    // scale-in still ends, which LTDescr.step allows only with useEstimatedTime.
    Host.run(150);
    Assert.Equal(x, player.transform.position.x);
    Assert.Equal(new Vector3(1, 1, 0), ui("Menu", "ExitButton").localScale);
    click("Menu", "StartButton");
    Assert.Equal(1, Time.timeScale);
    Host.run(1);
    Assert.True(GameObject.Find("Menu(Clone)") == null);
    Assert.True(player.transform.position.x > x);
  }

  [Fact]
  public void the_bars_set_the_volumes_and_the_music_fades_in_menus() {
    start();
    var bar = ui("Menu", "SoundBar").position;
    // The expected values fit a 300-wide bar around 0.5: 0.5 − 75/300 = 0.25, 0.5 + 75/300 = 0.75,
    // and for the music touch 0.5 − 30/300 = 0.4.
    Host.mouse(true, bar.x - 75, bar.y);
    Host.run(2);
    Assert.Equal(0.25f, Audio.sound_volume, 3);
    Host.mouse(true, bar.x + 75, bar.y);
    Host.run(2);
    Host.mouse(false, bar.x + 75, bar.y);
    Assert.Equal(0.75f, Audio.sound_volume, 3);
    Assert.Equal(bar.x + 75, ui("Menu", "SoundBar/Knob").position.x, 3);
    var music = ui("Menu", "MusicBar").position;
    // A touch with no phase set has Began, the enum's first value.
    Input.touches = new[] { new Touch { position = new Vector2(music.x - 30, music.y) } };
    Host.run(2);
    Input.touches = new Touch[0];
    Assert.Equal(0.4f, Audio.music_volume, 3);
    Host.run(200);
    Assert.True(Audio.audio_music_source.volume < 0.02f);
    Assert.False(Audio.audio_music_source.isPlaying);
    click("Menu", "StartButton");
    Audio.sound_volume = Audio.music_volume = 0;
    new GameData().load();
    Assert.Equal(0.75f, Audio.sound_volume, 3);
    Assert.Equal(0.4f, Audio.music_volume, 3);
  }

  [Fact]
  public void exit_quits_after_the_ad_from_the_menu_and_from_settings() {
    start();
    click("Menu", "ExitButton");
    Host.run(100);
    // The exit waits for the ad: no quit within 100 frames, quit set before frame 130.
    Assert.False(Host.quit);
    Host.run(30);
    Assert.True(Host.quit);

    start_run();
    click("GameScene", "SettingsButton");
    var p = ui("Menu", "ExitButton").position;
    Host.mouse(true, p.x, p.y);
    Host.run(130);
    Assert.True(Host.quit);
    Assert.Single(game.game_data.highscores);
  }

  [Fact]
  public void music_credits_open_once_per_90_frames() {
    start();
    var p = ui("Menu", "MusicCredits").position;
    Host.mouse(true, p.x, p.y);
    // With the mouse held, one open by frame 60 and the second only after frame 100.
    Host.run(60);
    Assert.Equal(1, count("OpenURL http://freemusicarchive.org"));
    Host.run(40);
    Assert.Equal(2, count("OpenURL http://freemusicarchive.org"));
  }

  [Fact]
  public void the_home_ad_comes_from_the_cross_promotion_server() {
    // Port 0 lets the system pick a free port, read here and released for the HttpListener.
    var probe = new TcpListener(IPAddress.Loopback, 0);
    probe.Start();
    int port = ((IPEndPoint)probe.LocalEndpoint).Port;
    probe.Stop();
    var server = new HttpListener();
    server.Prefixes.Add($"http://127.0.0.1:{port}/");
    server.Start();
    string root = Path.Combine(AppContext.BaseDirectory, "../../../../stubs/server");
    Task.Run(() => {
      while(server.IsListening) {
        var c = server.GetContext();
        c.Response.OutputStream.Write(File.ReadAllBytes(root + c.Request.Url.AbsolutePath));
        c.Response.Close();
      }
    });

    start(g => g.game_data.ads.url = $"http://127.0.0.1:{port}/");
    // Stopped right after start, so the ad data and image must be fetched within start's two
    // frames.
    server.Stop();
    var home_ad = ui("Menu", "HomeAd");
    Assert.True(home_ad.gameObject.activeSelf);
    // Sprite bounds divide pixels by 100, so 2.5 units means a rect 250 wide.
    Assert.Equal(2.5f, home_ad.Find("Image").GetComponent<Image>().sprite.bounds.size.x);
    Assert.True(File.Exists(Path.Combine(dir, "new-app0.png")));
    var sprite = home_ad.Find("Image").GetComponent<Image>().sprite;
    var p = ui("Menu", "HomeAd/Image").position;
    Host.mouse(true, p.x, p.y);
    Host.run(60);
    Assert.Same(sprite, home_ad.Find("Image").GetComponent<Image>().sprite);
    Assert.Equal(1, count("OpenURL market://details?id=org.example.runner"));
  }

  [Fact]
  public void show_ad_shows_at_most_one_ad_per_2_minutes() {
    start();
    Assert.True(game.game_data.ads.show_ad());
    Assert.Equal(1, count("ad["));
    Assert.False(game.game_data.ads.show_ad());
    for(int i = 2; i <= 10; i++) {
      // Clearing last_ad_showed lifts the two-minute limit and loadAd refills StartApp's used-up
      // load; each pass must add exactly one line containing "interstitial ad", from whichever
      // network shows.
      game.game_data.ads.last_ad_showed = DateTime.MinValue;
      StartApp.StartAppWrapper.loadAd();
      game.game_data.ads.show_ad();
      Assert.Equal(i, count("interstitial ad"));
    }
  }

  [Fact]
  public void escape_shows_the_back_ad_then_quits() {
    start();
    key(KeyCode.Escape);
    Assert.Equal(1, count("StartApp: back ad"));
    Assert.False(Host.quit);
    key(KeyCode.Escape);
    Assert.True(Host.quit);
  }

  [Fact]
  public void the_background_fills_the_cameras_view() {
    start_run();
    var scale = GameObject.Find("Background(Clone)").transform.localScale;
    // Fits an orthographic height of 10 (size 5) on the 800×600 screen: 10 × 800/600 ≈ 13.333
    // wide.
    Assert.Equal(10f * 800 / 600, scale.x, 3);
    Assert.Equal(10f, scale.y, 3);
  }

  [Fact]
  public void magic_dust_emits_at_a_random_rate() {
    start_run();
    float rate = player.transform.Find("MagicDust").GetComponent<ParticleSystem>().emissionRate;
    // Random is seeded with 1 by reset, so the rate repeats; it must differ from the
    // ParticleSystem default of 10.
    Assert.InRange(rate, 5, 15);
    Assert.NotEqual(10, rate);
  }

  [Fact]
  public void finished_particles_remove_themselves() {
    start_run();
    scene.add_object(Prefabs.orb, player.transform.position);
    Host.run(20);
    Assert.NotNull(GameObject.Find("OrbParticles(Clone)"));
    Host.run(10);
    Assert.Null(GameObject.Find("OrbParticles(Clone)"));
  }
}
