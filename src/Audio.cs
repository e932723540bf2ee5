/*
 * Holds shared static audio state: one source for effects, one for music, plus volumes and clips.
 * tick must be called regularly. It eases the music volume toward zero or music_volume and pauses
 * the music source near silence. It also fades an effect step by step after phase_out.
 */
using UnityEngine;
using System.Collections.Generic;

public class Audio{
	public static float music_volume;
	public static float sound_volume;
	public static List<AudioClip> land = new List<AudioClip> ();
	public static GameObject audio;
	public static AudioSource audio_sound_source;
	public static AudioSource audio_music_source;
	public static AudioClip dash;
	public static AudioClip gameover;
	public static AudioClip ping;
	private static float audio_phase_out_time;
	private static float audio_phase_out_timeout;

	public static bool is_music_paused;

	/// <summary>
	/// Both counters start at ticks, and each tick lowers the volume one step; ticks 10 gives 100%,
	/// 90% and so on down to 10%, then 0% and Stop.
	/// </summary>
	public static void phase_out(float ticks){
		audio_phase_out_time = audio_phase_out_timeout = ticks;
	}

	public static void play(AudioClip clip){
		// A zero phase-out time cancels any fade in progress, so the new clip plays at full
		// sound_volume.
		audio_phase_out_time = 0;
		audio_sound_source.loop = false;
		audio_sound_source.clip = clip;
		audio_sound_source.Play ();
	}
	public static void play_music(AudioClip clip){
		audio_music_source.clip = clip;
		audio_music_source.Play ();
		if (is_music_paused) {
			audio_music_source.Pause ();
		}
	}

	public static void tick(){
		if (is_music_paused) {
			audio_music_source.volume = Mathf.Lerp (audio_music_source.volume, 0, .03f);

		} else {
			audio_music_source.volume = Mathf.Lerp (audio_music_source.volume, music_volume, .03f);
		}

		// Pausing follows the faded volume, so setting is_music_paused takes effect only once the
		// lerp drops below 0.02.
		if (audio_music_source.volume < .02f) {
			audio_music_source.Pause ();
		} else {
			audio_music_source.UnPause ();
		}

		if (audio_phase_out_time > 0) {
			audio_sound_source.volume = audio_phase_out_timeout/audio_phase_out_time * sound_volume;
			if (audio_phase_out_timeout > 0) { audio_phase_out_timeout--; }
			else{ audio_sound_source.Stop(); }
		}else{
			audio_sound_source.volume = sound_volume;
		}
	}

}
