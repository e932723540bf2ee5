// The start: does the engine's part. Creates the scene's objects, then runs frames with the input
// read from standard input, one command a line: wait N, key NAME, down X Y, move X Y, up, show.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

new GameObject("Game").AddComponent<Game>();
new GameObject("StartAppBackPlugin").AddComponent<StartAppBackPlugin>();

string line;
while(!Host.quit && (line = Console.ReadLine()) != null) {
  var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
  switch(words.Length > 0 ? words[0] : "") {
    case "wait":
      Host.run(int.Parse(words[1]));
      break;
    case "key":
      var key = Enum.Parse<KeyCode>(words[1]);
      Host.key(key, true);
      Host.run(1);
      Host.key(key, false);
      Host.run(1);
      break;
    case "down":
    case "move":
      Host.mouse(true, float.Parse(words[1]), float.Parse(words[2]));
      Host.run(1);
      break;
    case "up":
      Host.mouse(false, Input.mousePosition.x, Input.mousePosition.y);
      Host.run(1);
      break;
    case "show":
      foreach(var go in Host.objects) {
        var text = go.GetComponent<Text>();
        if(text == null || !go.activeInHierarchy) continue;
        var path = new List<string>();
        for(var t = go.transform; t != null; t = t.parent) path.Insert(0, t.gameObject.name);
        Console.WriteLine(string.Join("/", path) + ": " + text.text);
      }
      break;
  }
}
