// Stand-ins for the three ad SDKs (StartApp, Google Mobile Ads, TapForTap): an ad shows only once
// loaded; showing prints a line naming the network and uses the load up.
using UnityEngine;

namespace StartApp {
  public static class StartAppWrapper {
    static bool loaded;
    public static void loadAd() { loaded = true; }
    public static bool showAd() => show("StartApp: interstitial ad");
    public static bool onBackPressed(string name) => show("StartApp: back ad");

    static bool show(string line) {
      if(!loaded) return false;
      loaded = false;
      Debug.Log(line);
      return true;
    }
  }
}

namespace GoogleMobileAds.Api {
  public class AdRequest {
    public class Builder {
      public AdRequest Build() => new AdRequest();
    }
  }

  public class InterstitialAd {
    bool loaded;
    public InterstitialAd(string ad_unit_id) { }
    public void LoadAd(AdRequest request) { loaded = true; }
    public bool IsLoaded() => loaded;
    public void Show() {
      if(!loaded) return;
      loaded = false;
      Debug.Log("AdMob: interstitial ad");
    }
  }
}

public static class TapForTap {
  static bool prepared;
  public static void initialize(string api_key) { }
  public static void PrepareInterstitial() { prepared = true; }
  public static void ShowInterstitial() {
    if(!prepared) return;
    prepared = false;
    Debug.Log("TapForTap: interstitial ad");
  }
}
