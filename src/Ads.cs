/*
 * Keeps the game's cross-promotion and interstitial-ad state. load and save read and write a
 * binary block that starts with a version number. update fetches a key:value manifest from the
 * server at most every five hours and downloads the listed images into persistent data. home_ad
 * loads one random downloaded image into the texture. init prepares interstitials from three ad
 * networks, and show_ad allows at most one attempt every two minutes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using UnityEngine;
using UnityEngine.UI;

using GoogleMobileAds.Api;
using StartApp;

public class Ads{
	public enum Store{
		GOOGLE_PLAY = 0
	}

	public int version;
	public Ads.Store store;
	public int date;
	public int time;
	/// <summary>
	/// DateTime.MinValue stands for never, so the first update and the first show_ad pass their
	/// time checks.
	/// </summary>
	public DateTime last_updated = DateTime.MinValue;
	public DateTime last_clicked = DateTime.MinValue;
	public DateTime last_ad_showed = DateTime.MinValue;
	public int previous_image = 0;
	public string google_id;
	public Dictionary<string, string> new_app_urls = new Dictionary<string, string>();
	/// <summary>
	/// Entry i is saved on disk as new-app{i}.png, so the index, not the server path, names the
	/// local file.
	/// </summary>
	public string[] new_app_img_paths = {};
	public string[] exceptions = {};
	public int home_ad_id;
	public Texture2D texture = new Texture2D (250, 100, TextureFormat.RGBA32, false);
	public bool home_ad_loaded;
	public string url = "http://games.example/";
	private InterstitialAd interstitial;

	/// <summary>
	/// Reads the version header and then the layout for that version; an unknown version reads
	/// nothing more. Any exception resets the dates, the image index, the URL map and the update
	/// and click times, which reopens the five-hour gate in update. This includes a missing image
	/// file in home_ad.
	/// </summary>
	public void load(BinaryReader reader){
		try{
			version = reader.ReadInt32();
			switch(version){
			case 0:
				load_v0(reader);
				break;
			}
			home_ad ();
		} catch (System.Exception){
			date = 0;
			time = 0;
			previous_image = 0;
			new_app_urls.Clear();
			last_updated = DateTime.MinValue;
			last_clicked = DateTime.MinValue;
		}
	}
	
	/// <summary>
	/// The fields must be read in exactly the order save writes them. A repeated key in the URL map
	/// keeps its last value.
	/// </summary>
	private void load_v0(BinaryReader reader){
		last_updated = DateTime.FromBinary(reader.ReadInt64());
		last_clicked = DateTime.FromBinary(reader.ReadInt64());
		last_ad_showed = DateTime.FromBinary(reader.ReadInt64());

		int new_app_img_paths_len = reader.ReadInt32 ();
		new_app_img_paths = new string[new_app_img_paths_len];

		for (int i = 0; i < new_app_img_paths_len; i++) {
			new_app_img_paths [i] = reader.ReadString ();
		}

		date = reader.ReadInt32();
		time = reader.ReadInt32 ();

		int dict_len = reader.ReadInt32 ();
		for(int i = 0; i < dict_len; i++){
			string key = reader.ReadString ();
			string value = reader.ReadString ();
			this.new_app_urls [key] = value;
		}

		previous_image = reader.ReadInt32 ();
	}

	public void save(BinaryWriter writer){
		writer.Write (version);

		writer.Write(last_updated.ToBinary());
		writer.Write(last_clicked.ToBinary());
		writer.Write(last_ad_showed.ToBinary());

		writer.Write(new_app_img_paths.Length);
		foreach(var p in new_app_img_paths){
			writer.Write(p);
		}

		writer.Write (date);
		writer.Write (time);

		writer.Write (new_app_urls.Count);
		foreach (var itr in new_app_urls) {
			writer.Write(itr.Key);
			writer.Write (itr.Value);
		}

		writer.Write (previous_image);
	}

	/// <summary>
	/// Exceptions are logged, not thrown. last_updated moves forward only when the manifest id
	/// changes, so with an unchanged id the manifest is fetched again on every later call.
	/// </summary>
	public void update(){
		try{
			var pending = DateTime.Now - last_updated;
			if(pending.TotalHours < 5){ return; }

			Dictionary<string, string> infos = new Dictionary<string, string>();
			using(WebClient client = new WebClient()){
				using(StreamReader reader = new StreamReader(client.OpenRead(url + "new-apps/info"))){
					// Each line is split at its first colon, so 'images:a.png,b.png' keeps the
					// whole list as one value. Lines that start with # after leading spaces, or
					// that have no colon, are skipped.
					for(string line; (line = reader.ReadLine()) != null;){
						string trimmed_line = line.TrimStart();
						if(trimmed_line.Length > 0 && trimmed_line[0] == '#'){ continue; }

						string[] parts = trimmed_line.Split(new char[]{':'}, 2);
						if(parts.Length <= 1){ continue; }

						infos[parts[0]] = parts[1];
					}
				}
			}

			// The id and images keys are read without checking; if either is missing, the
			// KeyNotFoundException is caught below.
			if (infos.Count >= 3) {
				string[] id = infos["id"].Split (new char[]{ ',' });
				this.new_app_img_paths = infos["images"].Split(new char[]{','})
					.Where(x => exceptions.All (e => e != x)).ToArray();
				int new_date, new_time;

				// id holds two integers, for example '12,34', which gives date 12 and time 34.
				// Images are downloaded only when this pair differs from the stored pair.
				if (id.Length >= 2 && Int32.TryParse (id [0], out new_date) && Int32.TryParse (id [1], out new_time)) {
					if (date != new_date || time != new_time) {
						date = new_date;
						time = new_time;

						new_app_urls ["google-play-url"] = infos.get_value_or_default ("google-play-url", string.Empty);

						for (int i = 0; i < this.new_app_img_paths.Length; i++) {
							Utils.download_to_file (url + this.new_app_img_paths [i], img_name (i));
						}

						last_updated = DateTime.Now;
					}
				}

				home_ad ();
			}
		}catch(Exception e){
			Debug.Log ("update: " + e.Message);
		}
	}

	private void home_ad(){
		home_ad_loaded = false;
		if (this.new_app_img_paths.Length > 0) {
			this.home_ad_id = UnityEngine.Random.Range (0, this.new_app_img_paths.Length);
			byte[] bytes = File.ReadAllBytes (img_name (this.home_ad_id));
			home_ad_loaded = texture.LoadImage (bytes);
		}
	}

	private string img_name(int n){
		return Utils.gamedata_path("new-app" + n + ".png");
	}

	public void init(){
		try{
			StartAppWrapper.loadAd ();

			// google_id must be set before init is called. If any step throws, the networks after
			// it are not set up.
			interstitial = new InterstitialAd(google_id);
			AdRequest request = new AdRequest.Builder().Build();
			interstitial.LoadAd(request);

			TapForTap.initialize ("YOUR_TAPFORTAP_API_KEY");
			TapForTap.PrepareInterstitial ();
		}catch(Exception e){
			Debug.Log ("init: " + e.Message);
		}
	}

	public string get_home_url(string id){
		return new_app_urls[id];
	}

	/// <summary>
	/// The timestamp is set before any network is tried, so an attempt that throws still starts the
	/// two-minute wait. StartApp gets a 70% chance first. If StartApp shows nothing, AdMob is tried
	/// on a further 30% roll when it is loaded; otherwise TapForTap is used. If interstitial was
	/// never created, reaching the AdMob check throws, and the method returns false.
	/// </summary>
	public bool show_ad(){
		var pending = DateTime.Now - last_ad_showed;
		if(pending.TotalMinutes < 2){ return false; }

		try{
			last_ad_showed = DateTime.Now;
			if (UnityEngine.Random.value < 0.7f && StartAppWrapper.showAd()) {
				StartAppWrapper.loadAd ();
				Debug.Log("ad[1]");
			}else if (interstitial.IsLoaded() && UnityEngine.Random.value < 0.3f){
				interstitial.Show();
				Debug.Log("ad[2]");
			}else{
				TapForTap.ShowInterstitial();
				TapForTap.PrepareInterstitial();
				Debug.Log("ad[3]");
			}
			return true;
		}catch(Exception e){
			Debug.Log ("show_ad: " + e.Message);
		}
		return false;
	}
}
