/*
 * Holds the persisted state, ad data and the high-score list, and writes it together with the
 * audio volumes through Utils.load and Utils.save as a binary record that starts with a version
 * number.
 */
using System.Collections.Generic;
using System.IO;

public class GameData {
  public int version;
  public Ads ads = new Ads();
  public List<int> highscores = new List<int>();

  public GameData() {
    ads.google_id = "YOUR_ADMOB_AD_UNIT_ID";
    ads.init();
  }
  
  /// <summary>
  /// Keeps scores highest first and drops the lowest once there are more than 9; for example,
  /// adding a tenth score removes the smallest.
  /// </summary>
  public void add_highscore(int highscore) {
    highscores.Add(highscore);
    highscores.Sort();
    highscores.Reverse();
    if(highscores.Count > 9) {
      highscores.RemoveAt(highscores.Count-1);
    }
  }
  
  public void load() {
    // If Utils.load reports failure, defaults apply: version 0 and full volume for both channels.
    if(Utils.load(load)) {
      return;
    }
    version = 0;
    Audio.sound_volume = 1f;
    Audio.music_volume = 1f;
  }
  
  public void save() {
    Utils.save(save);
  }
  
  private void load(BinaryReader reader) {
    version = reader.ReadInt32();
    // Only version 0 has a reader; any other version reads nothing more.
    switch(version) {
      case 0: {
        load_v0(reader);
      } break;
    }
  }
  
  private void load_v0(BinaryReader reader) {
    Audio.sound_volume = reader.ReadSingle();
    Audio.music_volume = reader.ReadSingle();
    int count = reader.ReadInt32();
    for(int i = 0; i < count; i++) {
      highscores.Add(reader.ReadInt32());
    }
    ads.load(reader);
  }
  
  private void save(BinaryWriter writer) {
    // The fields must be written in exactly the order load_v0 reads them.
    writer.Write(0);
    writer.Write(Audio.sound_volume);
    writer.Write(Audio.music_volume);
    writer.Write(highscores.Count);
    foreach(var highscore in highscores) {
      writer.Write(highscore);
    }
    ads.save(writer);
  }
}
