// The host's part: loads the mod as MelonLoader does and plays the game from typed commands
// read from standard input, one a line.
using System.Globalization;
using System.Reflection;
using BoneLib;
using BoneLib.BoneMenu;
using MelonLoader;
using StbImageSharp;
using UnityEngine;

// Invariant culture makes float.Parse and double.Parse read a dot and makes interpolated floats
// such as the fov print one, whatever the locale.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
int screen = Array.IndexOf(args, "--screen");
if (screen >= 0)
{
    // The image is decoded to RGBA; its size becomes the screen size and its bytes the frame
    // buffer.
    ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(args[screen + 1]), ColorComponents.RedGreenBlueAlpha);
    (Screen.width, Screen.height, Screen.frame) = (image.Width, image.Height, image.Data);
}
else
{
    (Screen.width, Screen.height, Screen.frame) = (1920, 1080, new byte[1920 * 1080 * 4]);
    // Starting at 3 and stepping by 4 sets only each pixel's alpha byte, so the default frame is
    // opaque black.
    for (int i = 3; i < Screen.frame.Length; i += 4) Screen.frame[i] = 255;
}
HelperMethods.Android = args.Contains("--quest");
// The game names every layer but 30.
for (int i = 0; i < 32; i++)
    LayerMask.Names[i] = i == 30 ? "" : "Layer" + i;

MelonMod.Load(Assembly.Load("Polarized"));

string line;
while ((line = Console.ReadLine()) != null)
{
    // Only the first space splits, so arguments such as menu paths keep their spaces; an empty
    // line is an unknown command.
    string[] words = line.Trim().Split(' ', 2);
    string arg = words.Length > 1 ? words[1] : "";
    try
    {
        switch (words[0])
        {
            case "level": LoadLevel(arg); break;
            case "menu": PrintMenu(Page.Root, ""); break;
            case "press": ((FunctionElement)Find(arg)).Callback(); break;
            case "set":
                // Names contain spaces, so the value follows the last one:
                // "VelmeTro/Polarized/Capture Delay 0" gives that path and 0.
                int space = arg.LastIndexOf(' ');
                var element = (FloatElement)Find(arg[..space]);
                // Out-of-range input is clamped before the callback sees it.
                element.Value = Math.Clamp(float.Parse(arg[(space + 1)..]), element.MinValue, element.MaxValue);
                element.Callback(element.Value);
                break;
            case "wait":
                // Seconds become rounded 1/60 s ticks: "wait 0.1" runs 6 and "wait 2.9" runs 174.
                for (int frames = (int)Math.Round(double.Parse(arg) * 60); frames > 0; frames--)
                    MelonCoroutines.Tick(1.0 / 60);
                break;
            case "grab":
                string[] grab = arg.Split(' ', 2);
                // Any word but "left" picks the right hand; Player.Held lets GetObjectInHand
                // return the new object.
                Transform hand = grab[0] == "left" ? Player.LeftHand : Player.RightHand;
                var held = new GameObject(grab[1]);
                held.AddComponent<Rigidbody>();
                held.transform.localPosition = hand.localPosition;
                Player.Held[hand] = held;
                break;
            case "scene":
                foreach (GameObject root in GameObject.SceneRoots.ToArray()) PrintObject(root.transform, "");
                foreach (RenderTexture rt in RenderTexture.All)
                    Console.WriteLine($"RenderTexture {rt.name} {rt.width}x{rt.height} " +
                        (rt.pixels == null ? "released" : rt.pixels.SequenceEqual(Screen.frame) ? "equals frame" : "differs from frame"));
                break;
            default: Console.WriteLine("unknown command: " + words[0]); break;
        }
    }
    catch (Exception e)
    {
        // A failing command, such as a path Find cannot follow, is printed and the loop goes on.
        Console.WriteLine($"error in '{line}': {e.Message}");
    }
}

static void LoadLevel(string title)
{
    // Roots are copied first because Destroy removes each from SceneRoots.
    foreach (GameObject go in GameObject.SceneRoots.ToArray()) UnityEngine.Object.Destroy(go);
    Player.Held.Clear();

    var head = new GameObject("Head");
    head.transform.localPosition = new Vector3(0, 1.6f, 0);
    var eyes = head.AddComponent<Camera>();
    // Every named layer is seen: with only layer 30 unnamed, the mask prints as BFFFFFFF.
    eyes.cullingMask = 0;
    for (int i = 0; i < 32; i++)
        if (LayerMask.LayerToName(i) != "") eyes.cullingMask |= 1 << i;
    var spectator = new GameObject("Spectator").AddComponent<Camera>();
    spectator.stereoTargetEye = StereoTargetEyeMask.None;
    var avatar = new GameObject("Avatar");
    new GameObject("Body").transform.SetParent(avatar.transform);
    var left = new GameObject("LeftHand");
    left.transform.localPosition = new Vector3(-0.3f, 1.2f, 0.3f);
    var right = new GameObject("RightHand");
    right.transform.localPosition = new Vector3(0.3f, 1.2f, 0.3f);
    (Player.Head, Player.Avatar, Player.LeftHand, Player.RightHand) = (head.transform, avatar.transform, left.transform, right.transform);

    // The event fires after the Player fields point at the new objects, so handlers see this
    // level's head and avatar.
    Hooking.LevelLoaded(new LevelInfo { title = title });
}

// Every step but the last must be a Page, and an unmatched name makes First throw.
static Element Find(string path)
{
    Element found = Page.Root;
    foreach (string name in path.Split('/'))
        found = ((Page)found).Elements.First(e => e.Name == name);
    return found;
}

static void PrintMenu(Page page, string indent)
{
    foreach (Element e in page.Elements)
    {
        Console.WriteLine(indent + e.Name + e switch
        {
            Page p => p.Logo == null ? "" : " (logo " + p.Logo.name + ")",
            FloatElement f => " = " + f.Value,
            _ => ""
        });
        // Subpages print below their link, two spaces deeper per level.
        if (e is Page sub) PrintMenu(sub, indent + "  ");
    }
}

static void PrintObject(Transform t, string indent)
{
    var cam = t.gameObject.GetComponent<Camera>();
    var rb = t.gameObject.GetComponent<Rigidbody>();
    // The mask prints as eight hex digits, so all layers show as FFFFFFFF.
    Console.WriteLine($"{indent}{t.gameObject.name} layer {t.gameObject.layer} at {t.localPosition}" +
        (cam == null ? "" : $" camera mask {cam.cullingMask:X8} fov {cam.fieldOfView}") +
        (rb == null ? "" : rb.isKinematic ? " kinematic" : " not kinematic"));
    foreach (Transform child in t.Children) PrintObject(child, indent + "  ");
}
