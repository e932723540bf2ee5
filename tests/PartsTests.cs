/*
 * Tests the palette generator, Position arithmetic and its binary round trip, the dictionary and
 * list helpers, and several components attached to GameObjects. Component tests call Host.reset
 * before creating objects, then advance them with Host.run and check transforms, colours, vertex
 * data and console output.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// The helper classes and components, with the scene objects a Unity scene would hold.
public class PartsTests {
  /// <summary>
  /// Weighted perceived brightness, the square root of weighted squared channels, so pure white
  /// gives sqrt(0.241+0.691+0.068) = 1.
  /// </summary>
  static float lightness(Color c) => MathF.Sqrt(c.r * c.r * 0.241f + c.g * c.g * 0.691f + c.b * c.b * 0.068f);

  [Fact]
  public void palette_makes_three_groups_lightest_first() {
    var palette = new Palette();
    palette.generate(5);
    foreach(var colors in new[] { palette.colors1, palette.colors2, palette.colors3 }) {
      Assert.Equal(5, colors.Count);
      var l = colors.Select(lightness).ToList();
      // Comparing the list with its descending sort requires each group to run lightest first;
      // equal neighbours still pass.
      Assert.Equal(l.OrderByDescending(x => x), l);
    }
  }

  [Fact]
  public void position_helpers_and_defaults() {
    var a = new Position(3, 4);
    Assert.Equal(new Position(4, 6), a + new Position(1, 2));
    Assert.True(a - new Position(1, 2) == new Position(2, 2));
    Assert.True(a != new Position(3, 5));
    // Comparing with an object of another type must return false.
    Assert.False(a.Equals("3,4"));
    var stream = new MemoryStream();
    a.save(new BinaryWriter(stream));
    // Rewinds so load reads the bytes save just wrote, from the start.
    stream.Position = 0;
    var b = new Position();
    b.load(new BinaryReader(stream));
    Assert.Equal(a, b);

    var d = new Dictionary<string, int> { ["a"] = 1 };
    Assert.Equal(1, d.get_value_or_default("a", 7));
    // This overload takes a factory, which supplies the value only when the key is absent.
    Assert.Equal(7, d.get_value_or_default("b", () => 7));
    // An empty list yields null, and a one-item list yields that item.
    Assert.Null(Utils.pick(new List<string>()));
    Assert.Equal("x", Utils.pick(new List<string> { "x" }));
  }

  [Fact]
  public void gradient_colours_by_height_while_active() {
    Host.reset();
    var gradient = new GameObject("Text").AddComponent<Gradient>();
    var vertices = new[] { 10f, 0f, 5f }.Select(y => new UIVertex { position = new Vector3(0, y) }).ToList();
    gradient.ModifyVertices(vertices);
    // Red follows height between the lowest and highest vertex: 10 gives 255, 0 gives 0, and 5
    // gives 255 × 0.5 = 127.5, expected as 128.
    Assert.Equal(new byte[] { 255, 0, 128 }, vertices.Select(v => v.color.r));
    gradient.enabled = false;
    var untouched = new List<UIVertex> { new UIVertex(), new UIVertex { position = new Vector3(0, 1) } };
    gradient.ModifyVertices(untouched);
    // With the component disabled, the vertices keep their default colour, whose alpha is 0.
    Assert.Equal(0, untouched[1].color.a);
  }

  [Fact]
  public void collision_trigger_keeps_the_collider_until_exit() {
    Host.reset();
    var trigger = new GameObject("Trigger").AddComponent<CollisionTrigger>();
    var other = new GameObject("Other").AddComponent<Collider>();
    trigger.OnTriggerEnter(other);
    Assert.Same(other, trigger.other);
    trigger.OnTriggerExit(other);
    Assert.Null(trigger.other);
  }

  [Fact]
  public void ui_example_tweens_its_button_or_logs_an_error() {
    Host.reset();
    var output = new StringWriter();
    Console.SetOut(output);
    new GameObject("Example").AddComponent<UIExampleCS>();
    Host.run(300);
    // With no button assigned, the example writes an error to the console.
    Assert.Contains("error: Button not assigned", output.ToString());

    var button = new GameObject("Button").AddComponent<RectTransform>();
    var image = button.gameObject.AddComponent<Image>();
    var example = new GameObject("Example");
    example.AddComponent<UIExampleCS>().button = button;
    Host.run(300);
    Assert.Equal(new Vector3(200, -100, 0), button.localPosition);
    Assert.Equal(new Vector3(2, 2, 2), button.localScale);
    Assert.Equal(0, button.eulerAngles.z, 3);
    Assert.Equal(Color.green, image.color);
    Assert.Equal(1, example.transform.position.y, 3);
    Assert.Contains("volume:0.5", output.ToString());
  }

  [Fact]
  public void testing_rigidbody_turns_and_moves_sphere1_again_and_again() {
    Host.reset();
    var sphere = new GameObject("Sphere1");
    new GameObject("Test").AddComponent<TestingRigidbodyCS>();
    // After 51 runs the sphere is expected to have turned to −90 degrees about z.
    Host.run(51);
    Assert.Equal(-90, sphere.transform.eulerAngles.z, 3);
    Host.run(50);
    Assert.Equal(2, sphere.transform.position.x, 2);
    Assert.Equal(7, sphere.transform.position.z, 2);
    Host.run(10);
    // Ten more runs move z back below 7, showing the motion repeats.
    Assert.True(sphere.transform.position.z < 7);
  }
}
