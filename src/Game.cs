/*
 * Drives the app from one persistent object. On start it loads saved data, fills the shared static
 * holders with prefabs, sounds and sprites, spawns the camera and shows the animated menu. Each
 * frame Update reads the menu widgets for volume, start and exit input. It also watches the
 * running GameScene for game over or a settings request, swapping menu and scene and freezing time
 * while the settings menu is open. Quitting is delayed by a frame countdown so an ad can show
 * first.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.IO;

public class Game : MonoBehaviour {
  public GameData game_data;

  private GameObject game_scene;
  private GameScene game_scene_component;
  private GameObject current_menu;
  private GameObject camera;
  private bool first_create = true;
  private bool settings;
  /// <summary>
  /// Counts down only after exit() sets exit_enabled, and the app quits when it reaches zero;
  /// exit() raises it to 120 when an ad was shown.
  /// </summary>
  private int exit_timeout = 10;
  /// <summary>
  /// Shared by the music credits and the home ad. After a link opens, no link opens again for 90
  /// frames, so a held press opens it only once.
  /// </summary>
  private int open_url_timeout;
  private bool exit_enabled;
  private readonly Palette palette = new Palette();

  public void Awake() {
    game_data = new GameData();
    TouchData.init();
  }

  public void Start() {
    // Writes the data straight back after loading and refreshing ads, so a save exists from the
    // first launch.
    game_data.load();
    game_data.ads.update();
    game_data.save();
    
    // The menu prefab must be loaded before create_menu instantiates it; the remaining assets load
    // while the menu is already up.
    Prefabs.menu = Resources.Load<GameObject>("Menu");
    create_menu();
    Prefabs.game_scene = Resources.Load<GameObject>("GameScene");
    Prefabs.audio = Resources.Load<GameObject>("Audio");
    Prefabs.orb_particles = Resources.Load<GameObject>("OrbParticles");
    Audio.audio = UnityEngine.Object.Instantiate(Prefabs.audio);
    Audio.audio_sound_source = Audio.audio.transform.Find("SoundSource").GetComponent<AudioSource>();
    Audio.audio_music_source = Audio.audio.transform.Find("MusicSource").GetComponent<AudioSource>();
    AudioClip music = Resources.Load<AudioClip>("Audio/Broke_For_Free_-_01_-_Night_Owl");
    // Music starts flagged as paused; Update recomputes the flag every frame from whether a game
    // runs unpaused.
    Audio.is_music_paused = true;
    Audio.play_music(music);
    Audio.dash = Resources.Load<AudioClip>("Audio/dash");
    Audio.land.Add(Resources.Load<AudioClip>("Audio/land1"));
    Audio.land.Add(Resources.Load<AudioClip>("Audio/land2"));
    Audio.land.Add(Resources.Load<AudioClip>("Audio/land3"));
    Audio.gameover = Resources.Load<AudioClip>("Audio/gameover");
    Audio.ping = Resources.Load<AudioClip>("Audio/ping");
    Prefabs.player = Resources.Load<GameObject>("Player");
    Prefabs.lights = Resources.Load<GameObject>("Lights");
    Prefabs.camera = Resources.Load<GameObject>("Camera");
    Prefabs.death_explosion = Resources.Load<GameObject>("DeathExplosion");
    Prefabs.bump_up = Resources.Load<GameObject>("BumpUp");
    Prefabs.orb = Resources.Load<GameObject>("Orb");
    camera = Utils.create(Prefabs.camera, transform);

    Prefabs.background = Resources.Load<GameObject>("Background");
    // Asset names are numbered from 1: Island1 to Island3, and h1 to h4 as the frames Player
    // cycles through.
    for(int i = 1; i <= 3; i++) {
      Prefabs.islands.Add(Resources.Load<GameObject>("Island" + i));
    }
    for(int i = 1; i <= 4; i++) {
      Images.horse.Add(Resources.Load<Sprite>("Images/h" + i));
    }
    // Clouds are built in code as inactive sprite templates drawn at sorting order -2, behind
    // other sprites. GameScene clones one and activates the copy.
    for(int i = 1; i <= 4; i++) {
      var go = new GameObject("Cloud" + i);
      var sprite_renderer = go.AddComponent<SpriteRenderer>();
      sprite_renderer.sprite = Resources.Load<Sprite>("Images/cloud" + i);
      sprite_renderer.sortingOrder = -2;
      go.SetActive(false);
      Prefabs.background_objects.Add(go);
    }
  }
  
  private void create_menu() {
    current_menu = Utils.create(Prefabs.menu, transform);
    Transform canvas = current_menu.transform.Find("Canvas");
    // Fills Highscore1, Highscore2 and so on in stored order, which add_highscore keeps highest
    // first. The canvas needs one text for each stored score.
    int index = 1;
    foreach(var highscore in game_data.highscores) {
      Text text = canvas.Find("Highscore" + index).GetComponent<Text>();
      text.text = highscore.ToString();
      index++;
    }

    // Staggers the pop-in: titles at 0 s, Start at 0.2 s, sound bar at 0.4 s, music bar at 0.6 s
    // and exit at 0.8 s.
    float delta = 0.2f;
    float delay = 0f;
    set_animation("GameTitle", delay);
    set_animation("SettingsTitle", delay);
    set_animation("TryAgainTitle", delay);
    delay += delta;
    set_animation("StartButton", delay);
    delay += delta;
    set_animation("SoundBar", delay);
    delay += delta;
    set_animation("MusicBar", delay);
    delay += delta;
    set_animation("ExitButton", delay);
  }
  
  private void set_animation(string name, float delay) {
    var canvas = current_menu.transform.Find("Canvas");
    var rect = canvas.transform.Find(name).GetComponent<RectTransform>();
    rect.localScale = Vector3.zero;
    var scale_tween = LeanTween.scale(rect, new Vector3(1f, 1f), 1.5f).setEase(LeanTweenType.easeOutBack).setDelay(delay);
    // When the settings menu opens, timeScale is 0, so the tween switches to estimated real time
    // or it would never advance.
    scale_tween.useEstimatedTime = Time.timeScale < 0.9f;
  }
  
  private Vector2 move_get(RectTransform rect, Vector2 move) {
    Vector2 anchored_position = rect.anchoredPosition;
    rect.anchoredPosition += move;
    return anchored_position;
  }
  
  private void create_game() {
    // The saved music volume is applied to the music source on the first game only.
    if(first_create) {
      Audio.audio_music_source.volume = Audio.music_volume;
      first_create = false;
    }
    
    game_scene = Utils.create(Prefabs.game_scene, transform);
    game_scene_component = game_scene.GetComponent<GameScene>();
    game_scene_component.game_data = game_data;
    game_data.save();
  }

  private void Update() {
    TouchData.update();
    
    // F6 starts a game straight from the menu; it is ignored while a game is running.
    if(Input.GetKeyDown(KeyCode.F6)) {
      if(game_scene != null) {
        return;
      }
      if(current_menu != null) {
        Destroy(current_menu);
      }
      create_game();
    }
    else {
      if(current_menu != null) {
        Transform canvas = current_menu.transform.Find("Canvas");

        var music_credits = canvas.Find("MusicCredits");
        // The timeout keeps counting down every frame, so it goes negative while idle and a press
        // works once it is at or below zero.
        if(music_credits.GetComponent<UILogic>().is_down() && open_url_timeout <= 0) {
          Application.OpenURL("http://freemusicarchive.org/music/Broke_For_Free/");
          open_url_timeout = 90;
        }
        open_url_timeout--;
        
        var sound_bar = canvas.Find("SoundBar");
        if(sound_bar.GetComponent<UILogic>().is_down()) {
          // The relative x position on the bar, clamped to 0..1, becomes the volume. The knob is
          // redrawn from the volume every frame, so it also shows loaded values.
          Vector2 pos = sound_bar.GetComponent<UILogic>().get_last_relative_positon();
          Audio.sound_volume = Mathf.Clamp(pos.x, 0f, 1f);
        }
        sound_bar.Find("Knob").GetComponent<UIKnob>().position = new Vector2(Audio.sound_volume, 0.5f);
        
        var music_bar = canvas.Find("MusicBar");
        if(music_bar.GetComponent<UILogic>().is_down()) {
          Vector2 pos = music_bar.GetComponent<UILogic>().get_last_relative_positon();
          Audio.music_volume = Mathf.Clamp(pos.x, 0f, 1f);
        }
        music_bar.Find("Knob").GetComponent<UIKnob>().position = new Vector2(Audio.music_volume, 0.5f);

        if(canvas.Find("StartButton").GetComponent<UILogic>().is_down()) {
          Destroy(current_menu);
          // In settings mode the menu covers a paused game, so Start clears both settings flags
          // and sets timeScale back to 1 instead of creating a new scene.
          if(settings) {
            var scene_component = game_scene.GetComponent<GameScene>();
            scene_component.settings = false;
            settings = false;
            Time.timeScale = 1f;
          } else {
            create_game();
          }
        }
        // The exit_enabled check stops repeated exit calls while the countdown runs.
        if(canvas.Find("ExitButton").GetComponent<UILogic>().is_down() && !exit_enabled) {
          exit();
        }
      }
    
      
      if(game_scene != null) {
        GameScene game_scene_component = game_scene.GetComponent<GameScene>();
        // The final score is stored and saved before the scene is destroyed. The rebuilt menu then
        // shows the try-again title and resets the camera background colour.
        if(game_scene_component.is_gameover()) {
          game_data.add_highscore(game_scene_component.highscore);
          game_data.save();
          Destroy(game_scene);
          create_menu();
          
          Transform canvas = current_menu.transform.Find("Canvas");
          canvas.transform.Find("GameTitle").gameObject.SetActive(false);
          canvas.transform.Find("TryAgainTitle").gameObject.SetActive(true);
          canvas.transform.Find("SettingsTitle").gameObject.SetActive(false);
          Camera.main.GetComponent<Camera>().backgroundColor = new Color(0.6f, 0.8f, 1f, 1f);
          game_data.ads.show_ad();
        }
        else if(game_scene_component.settings && current_menu == null) {
          Time.timeScale = 0f;
          create_menu();
          Transform canvas = current_menu.transform.Find("Canvas");
          canvas.transform.Find("GameTitle").gameObject.SetActive(false);
          canvas.transform.Find("TryAgainTitle").gameObject.SetActive(false);
          canvas.transform.Find("SettingsTitle").gameObject.SetActive(true);
          settings = true;
          Camera.main.GetComponent<Camera>().backgroundColor = new Color(0.6f, 0.8f, 1f, 1f);
        }
      }
    }
    
    
    // Music plays only while a game exists and is not paused in settings.
    Audio.is_music_paused = game_scene == null || settings;
    Audio.tick();

    if(exit_timeout <= 0) {
      exit_timeout = 10;
      Utils.exit();
    }
    if(exit_enabled) {
      exit_timeout--;
    }
  }
  
  /// <summary>
  /// Shows the home ad only while it is loaded. Its sprite is rebuilt only when the texture object
  /// changes, not on every physics step.
  /// </summary>
  private void FixedUpdate() {
    if(current_menu != null) {
      Transform canvas = current_menu.transform.Find("Canvas");
      
      GameObject home_ad = canvas.transform.Find("HomeAd").gameObject;
      home_ad.SetActive(game_data.ads.home_ad_loaded);
      if(game_data.ads.home_ad_loaded) {
        Texture2D texture = game_data.ads.texture;
        Image image = home_ad.transform.Find("Image").GetComponent<Image>();
        if(image.sprite == null || image.sprite.texture != texture) {
          image.sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2());
        }
        if(home_ad.transform.Find("Image").GetComponent<UILogic>().is_down() && open_url_timeout <= 0) {
            Application.OpenURL(game_data.ads.get_home_url("google-play-url"));
            open_url_timeout = 90;
        }
      }
    }
  }
  
  /// <summary>
  /// Arms the delayed quit: records the running game's score if a game is running, saves, and
  /// lengthens the wait when show_ad reports an ad was shown.
  /// </summary>
  private void exit() {
    exit_enabled = true;
    
    if(game_scene != null) {
      game_data.add_highscore(game_scene.GetComponent<GameScene>().highscore);
    }
    game_data.save();
    if(game_data.ads.show_ad()) {
      exit_timeout = 120;
    }
  }
}
