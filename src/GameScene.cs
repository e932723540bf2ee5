/*
 * Runs one round. It spawns the player and lights, keeps generating islands, bump-ups, orbs and
 * clouds ahead of the player, destroys those far behind, and moves the camera and background with
 * the player. Score grows over time and with collected orbs. When Player reports death it spawns
 * an explosion, hides the player and counts down until is_gameover turns true, which Game polls to
 * end the round.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class GameScene : MonoBehaviour {
  public bool settings;
  public int score;
  public GameData game_data;
  public int highscore;
  public int score_timeout;
  public GameObject player;
  public Player player_component;

  private List<GameObject> background_objects = new List<GameObject>();
  private List<GameObject> islands = new List<GameObject>();
  private List<GameObject> objects = new List<GameObject>();
  /// <summary>
  /// Right edge of the last placed island; each new island is laid out from here.
  /// </summary>
  private Vector2 generate_point;
  private int orb_timeout = 30;
  private int bump_up_timeout = 30;
  /// <summary>
  /// Never reset, so once the first 240 steps pass, pruning runs on every step.
  /// </summary>
  private int prune_timeout = 240;
  private UILogic settings_logic;
  private int create_next_background;
  private int score_count;
  private GameObject background;
  private int highscore_timeout;
  private int background_timeout;
  private bool player_is_dead;
  /// <summary>
  /// Physics steps between the player's death and game over.
  /// </summary>
  private int gameover_timeout = 140;
  private int dead_fall_check_timeout = 10;
  
  private void Awake() {
    Utils.create(Prefabs.lights, transform);
    player = Utils.create(Prefabs.player, transform);
    player_component = player.GetComponent<Player>();
    settings_logic = transform.Find("Canvas").Find("SettingsButton").GetComponent<UILogic>();
    score_timeout = 30;
    
    player.transform.position = new Vector3(-0.5f, 1f, 0f);
    // Two islands without gaps start under the player's spawn point.
    for(int i = 0; i < 2; i++) {
      generate_point = add_island(generate_point, false);
    }
  }
  
  private void Start() {
    background = Utils.create(Prefabs.background, transform);
    settings_logic = transform.Find("Canvas").Find("SettingsButton").GetComponent<UILogic>();
  }

  /// <summary>
  /// Places the island so its collider's left edge lands at position.x plus the gap, and returns
  /// the point at its right edge. The vertical offset is not carried forward. For example, position
  /// (10, 0), gap 5 and width 8 give the next point (23, 0).
  /// </summary>
  public Vector2 add_island(Vector2 position, bool has_gap) {
    GameObject island = Utils.create(Utils.pick(Prefabs.islands), transform);
    float gap = 0f;
    float y = 0f;
    if(has_gap) {
      gap = UnityEngine.Random.Range(1f, 18f);
      y = UnityEngine.Random.Range(-1f, 1f);
    }
    BoxCollider2D collider = island.GetComponent<BoxCollider2D>();
    island.transform.position = new Vector3(position.x + gap + (collider.size.x * 0.5f - collider.offset.x), position.y + y, 0f);
    islands.Add(island);
    return position + new Vector2(gap + collider.size.x, 0f);
  }
  
  public void add_object(GameObject obj, Vector2 position) {
    var game_object = Utils.create(obj, transform);
    game_object.transform.position = position;
    objects.Add(game_object);
  }
  
  public bool is_gameover() {
    return gameover_timeout <= 0;
  }

  /// <summary>
  /// Keeps entries less than 30 units behind the player and destroys the rest. Entries already
  /// destroyed elsewhere, like collected orbs, compare equal to null and are dropped.
  /// </summary>
  private List<GameObject> prune(List<GameObject> game_objects) {
    List<GameObject> pruned = new List<GameObject>();
    foreach(var island in game_objects) {
      if(island == null) continue;
      if(island.transform.position.x > player.transform.position.x - 30) {
        pruned.Add(island);
      } else {
        Destroy(island);
      }
    }
    return pruned;
  }
  
  private void add_background_object() {
    GameObject background_object = Utils.create(Utils.pick(Prefabs.background_objects), transform);
    background_object.SetActive(true);
    float scale = UnityEngine.Random.Range(0.5f, 1.5f);
    
    background_object.transform.localScale = new Vector3(scale, scale, 1);
    background_object.transform.position = player.transform.position + new Vector3(UnityEngine.Random.Range(20f, 25f), UnityEngine.Random.Range(-2f, 2f), 0);
    float c = UnityEngine.Random.Range(0.8f, 1f);
    background_object.GetComponent<SpriteRenderer>().color = new Color(c, c, c, UnityEngine.Random.Range(0.1f, 0.4f));
    background_objects.Add(background_object);
  }
  
  private void FixedUpdate() {
    // After death only the game-over countdown runs; generation, scoring and the camera stop.
    if(player_is_dead) {
      if(gameover_timeout > 0) {
        gameover_timeout--;
      }
      return;
    }
    
    if(background_timeout <= 0) {
      background_timeout = UnityEngine.Random.Range(30, 60);
      add_background_object();
    } else {
      background_timeout--;
    }

    if(player_component.is_dead) {
      // Checking the renderer makes the explosion spawn only once.
      if(player.GetComponent<SpriteRenderer>().enabled) {
        var explosion = Instantiate(Prefabs.death_explosion);
        explosion.transform.position = player.transform.position;
        player.GetComponent<SpriteRenderer>().enabled = false;
        player.transform.Find("MagicDust").GetComponent<ParticleSystem>().enableEmission = false;
        player.transform.Find("DashDust").GetComponent<ParticleSystem>().enableEmission = false;
        player_is_dead = true;
      }
    }
    
    if(prune_timeout <= 0) {
      islands = prune(islands);
      background_objects = prune(background_objects);
      objects = prune(objects);
    } else {
      prune_timeout--;
    }
    
    // Keeps the ground generated at least 25 units ahead of the player.
    while(generate_point.x - player.transform.position.x < 25) {
      generate_point = add_island(generate_point, true);
    }

    if(bump_up_timeout > 0) {
      bump_up_timeout--;
    } else {
      bump_up_timeout = UnityEngine.Random.Range(60, 100);
      float y = player.transform.position.y + UnityEngine.Random.Range(-10, 10);
      // Spawns 25 units ahead, from 10 below to 9 above the player (the upper bound of an integer
      // Range is excluded), and never lower than 1.
      add_object(Prefabs.bump_up, new Vector2(player.transform.position.x + 25, Mathf.Max(1, y)));
    }
    
    if(orb_timeout > 0) {
      orb_timeout--;
    } else if(player.transform.position.y > 10) {
      orb_timeout = UnityEngine.Random.Range(60, 100);
      float y = player.transform.position.y + UnityEngine.Random.Range(-10, 10);
      add_object(Prefabs.orb, new Vector2(player.transform.position.x + 25, Mathf.Max(1, y)));
    }
    
    Vector3 pos = player.transform.position;
    Camera.main.transform.position = new Vector3(pos.x, Mathf.Max(0, pos.y), 0);
    // The camera sits 2 units ahead and 1 back on z, never below y 0; the background stays one
    // unit behind it.
    Camera.main.transform.Translate(2f, 0, -1);
    background.transform.position = Camera.main.transform.position;
    background.transform.Translate(0, 0, 1);
    
    settings = settings_logic.is_down();
    
    // Each orb collected this step adds 5. Resetting orbs afterwards makes each orb count once.
    highscore += player_component.orbs * 5;
    if(player_component.orbs > 0) {
      transform.Find("Canvas").Find("Highscore").GetComponent<Text>().text = highscore.ToString();
    }
    player_component.orbs = 0;
    
    // Adds one point every 51 steps: the timer is set to 50 and counts down to zero before the
    // next point.
    if(highscore_timeout <= 0) {
      highscore_timeout = 50;
      highscore++;
      transform.Find("Canvas").Find("Highscore").GetComponent<Text>().text = highscore.ToString();
    } else {
      highscore_timeout--;
    }
  }
}
