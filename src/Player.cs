/*
 * Moves the player with its own velocity integration each physics step, applying gravity, dash and
 * bump-up boosts, and hovering while input is held. Three downward raycasts then decide landing,
 * death, bump-ups and orb pickups. Input comes from a touch, the left mouse button or the Jump
 * axis, and a fresh press after landing starts a dash. Death stops all motion and sets is_dead for
 * GameScene. Collected orbs build up in orbs until GameScene uses them.
 */
using UnityEngine;
using System;

public class Player : MonoBehaviour {
  /// <summary>
  /// The sprite frame changes every ANIMATION_TIME + 1 steps, which is 5.
  /// </summary>
  private const int ANIMATION_TIME = 4;
  
  public Vector3 previous_position;
  public Vector3 velocity;
  public Vector3 acceleration;
  public int orbs;
  public bool is_dead;

  private readonly Vector2 default_velocity = new Vector3(0.2f, 0, 0);
  private readonly Vector2 default_acceleration = new Vector3(0, -0.02f, 0);
  
  private int animation_timeout = ANIMATION_TIME;
  private bool dead_fall;
  private bool ground;
  private int jumping;
  private int jump_timeout;
  private bool jump_released = true;
  private int dashing;
  private BoxCollider2D collider;
  private bool dead_touch;
  private int dead_counter;
  private int sprite_id;
  /// <summary>
  /// Input is ignored for the first 20 steps.
  /// </summary>
  private int control_timeout = 20;
  private int jump_nr;
  private bool hover;
  private ParticleSystem dash_dust;
  private bool did_dash;
  private int bump_up_timeout;

  private void Start() {
    collider = GetComponent<BoxCollider2D>();
    Camera.main.orthographic = true;
    previous_position = transform.position;
    velocity = default_velocity;
    acceleration = default_acceleration;
    dash_dust = transform.Find("DashDust").GetComponent<ParticleSystem>();
  }
  
  private void dead() {
    is_dead = true;
    velocity = new Vector3();
    acceleration = new Vector3();
    Audio.play(Audio.gameover);
  }

  private void FixedUpdate() {
    if(is_dead) {
      return;
    }
    
    if(animation_timeout > 0) {
      animation_timeout--;
    } else {
      animation_timeout = ANIMATION_TIME;
      GetComponent<SpriteRenderer>().sprite = Images.horse[sprite_id];
      sprite_id++;
      if(sprite_id >= Images.horse.Count) {
        sprite_id = 0;
      }
    }
  
    previous_position = transform.position;
    float min_fall = -0.1f;
    // While input is held and the player already falls faster than 0.1, gravity is skipped so the
    // player hovers.
    if(!hover || velocity.y > min_fall) {
      velocity = velocity + acceleration;
    }

    if(bump_up_timeout > 0) {
      // A bump-up eases speed toward 0.6 across and 0.4 up, and a dash toward 0.4 and 0.3.
      // Otherwise hovering eases the fall back to 0.1, and horizontal speed returns to 0.2.
      velocity.x = Mathf.Lerp(velocity.x, default_velocity.x * 3, 0.2f);
      velocity.y = Mathf.Lerp(velocity.y, default_velocity.x * 2, 0.2f);
      dash_dust.enableEmission = true;
    } else if(dashing > 0) {
      velocity.x = Mathf.Lerp(velocity.x, default_velocity.x * 2, 0.2f);
      velocity.y = Mathf.Lerp(velocity.y, default_velocity.x * 1.5f, 0.2f);
      dash_dust.enableEmission = true;
    } else {
      dash_dust.enableEmission = false;
      if(hover) {
        if(velocity.y < min_fall) {
          velocity.y = Mathf.Lerp(velocity.y, min_fall, 0.15f);
        }
      } else {
        velocity.x = Mathf.Lerp(velocity.x, default_velocity.x, 0.06f);
      }
    }
    transform.position = transform.position + velocity;
    // The clamp comes after the move, so it only limits the next step.
    if(velocity.y < -0.3f) {
      velocity.y = -0.3f;
    }

    dead_touch = false;
    // After falling below -10, dead_fall makes the counter below trigger death on the next step.
    if(dead_fall) {
      dead_touch = true;
    }

    bool not_jumping = TouchData.touches.Count == 0 && !Input.GetMouseButton(0) && Input.GetAxisRaw("Jump") <= 0;
    if(control_timeout > 0) {
      control_timeout--;
      not_jumping = true;
    }
    // Stays true until a press uses it up, so holding input gives only one dash.
    jump_released = jump_released || not_jumping;
    
    bool hit_something = false;
    RaycastHit2D hit = new RaycastHit2D();
    
    bool bump_up = false;
    // Casts three rays down from the collider's centre height, at its left edge, middle and right
    // edge, each half its height long, skipping the player's own layer. The first ray that hits
    // decides the outcome.
    float d = collider.size.x / 2f;
    Vector2 position = (Vector2)transform.position + collider.offset - new Vector2(collider.size.x * 0.5f, 0);
    bool orb = false;
    for(int i = 0; i < 3; i++) {
        hit = Physics2D.Raycast(position + new Vector2(d * i, 0), new Vector2(0, -2), collider.size.y * 0.5f, ~(1 << gameObject.layer));
      if(hit.collider != null) {
        hit_something = true;
        if(hit.collider.tag == "BumpUp") {
          bump_up = true;
        } else if(hit.collider.tag == "Orb") {
          orb = true;
          var particles = GameObject.Instantiate(Prefabs.orb_particles);
          particles.transform.position = hit.collider.transform.position;
          particles.transform.SetParent(transform.parent);
          GameObject.Destroy(hit.collider.gameObject);
        }
        break;
      }
    }
    
    ground = false;
    if(hit_something) {
      if(bump_up) {
        bump_up_timeout = 40;
        jump_nr = 0;
      } else if(orb) {
        orbs++;
        Audio.play(Audio.ping);
      } else {
        Vector3 pos = transform.position;
        float height = collider.size.y * 0.5f;
        if(hit.distance - (height * 2) < 0f) {
          // If the surface lies more than 0.4 above the collider's bottom, as when running into an
          // island's side, the player dies. Otherwise the player is snapped up onto the surface.
          if(Mathf.Abs(height - hit.distance) > 0.4f) {
            dead();
          } else {
            transform.position = new Vector3(pos.x, pos.y + height - hit.distance, pos.z);
            if(velocity.y < -0.15) {
              Audio.play(Utils.pick(Audio.land));
            }
            velocity.y = 0;
            ground = true;
            jump_nr = 0;
          }
        }
      }
    }
    
    hover = !not_jumping;
    if(!not_jumping) {
      if(jump_released) {
        // jump_nr resets on landing or bump-up, so only the first press since then starts a dash,
        // which lasts up to 30 steps.
        if(jump_nr <= 0 && jump_timeout <= 0){
          dashing = 30;
          did_dash = true;
          Audio.play(Audio.dash);
        }
        jump_nr++;
        jump_released = false;
      }
    }
    
    // Releasing ends the dash at once, and the dash sound fades out once per dash.
    if(jump_released || dashing <= 0) {
      if(did_dash) {
        did_dash = false;
        Audio.phase_out(20f);
      }
      dashing = 0;
    }
    if(jump_timeout > 0) {
      jump_timeout--;
    }
    if(dashing > 0) {
      dashing--;
    }
    if(bump_up_timeout > 0) {
      bump_up_timeout--;
    }
    if(jumping > 0) {
      jumping--;
      velocity.y = 0.14f;
    }

    if(dead_touch) {
      dead_counter++;
    } else {
      dead_counter = 0;
    }
    
    if(dead_counter > 0) {
      dead();
    }
    
    if(transform.position.y < -10) {
      dead_fall = true;
    }
  }
}
