/*
 * One test per job in ../shared/JOBS.md, driven as the example drives the plug-in: Plugin added to
 * a GameObject, enemies spawned by Program.Spawn so the patched Awake builds the ghost, and frames
 * run by the engine stand-in. Then the rules those jobs rest on. Settings and Assets are static and
 * Harmony patches the process, so the tests run one at a time, each with freshly bound settings, a
 * single patch and an empty scene.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using LuminousEntity;
using Photon.Pun;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Only Start and OnEnable are its own, so Start is patched and the inherited Awake is not.
public class LateEnemy : EnemyDuck
{
    /// <summary>
    /// OnEnable is declared only so the class has a second method of its own besides Start; the
    /// test expects Start to be the one patched.
    /// </summary>
    private void OnEnable() { }
    private void Start() { }
}

// An enum state field met before the Enemy component's CurrentState.
public class StateHolder : MonoBehaviour
{
    /// <summary>
    /// The ChaseStatesMatchTheCurrentState cases set this to a different value from
    /// Enemy.CurrentState, so their results show which of the two fields the ghost reads.
    /// </summary>
    public EnemyState Earlier;
}

/// <summary>
/// xUnit builds a fresh instance for every test method, so this constructor and Dispose run around
/// each test.
/// </summary>
public class JobTests : IDisposable
{
    /// <summary>
    /// Receives everything written to the console, including the plug-in's log lines from
    /// ManualLogSource, so tests can assert on log text.
    /// </summary>
    private readonly StringWriter log = new StringWriter();

    public JobTests()
    {
        // Redirected before Plugin is added so that the plug-in's startup lines are captured too.
        Console.SetOut(log);
        new GameObject("BepInEx Manager").AddComponent<Plugin>();
    }

    public void Dispose()
    {
        // Every object goes, the manager and cameras included; the stub destroys at once, so the
        // next test starts with nothing for FindObjectsOfType to find.
        foreach (GameObject go in Object.FindObjectsOfType<GameObject>()) Object.Destroy(go);
        // Removes the patches made under the plug-in's id, so the Plugin added by the next test's
        // constructor is not stacked on an older patch.
        new HarmonyLib.Harmony(Plugin.Guid).UnpatchAll(Plugin.Guid);
    }

    /// <summary>
    /// An empty setting leaves the default target; LateEnemy has no Awake of its own, so its Start
    /// is patched; an unknown name is logged as an error.
    /// </summary>
    [Theory]
    [InlineData("", "[Info   :Luminous Entity] Patched EnemyHeadController.Awake")]
    [InlineData("TargetEnemy = LateEnemy", "[Info   :Luminous Entity] Patched LateEnemy.Start")]
    [InlineData("TargetEnemy = Nope", "[Error  :Luminous Entity] Could not find Nope.Awake/Start; the mod does nothing.")]
    public void PluginPatchesTheConfiguredEnemy(string setting, string line)
    {
        // The file is named after the plug-in's GUID, the name the BaseUnityPlugin stub reads in
        // its constructor, so the second Plugin below binds TargetEnemy from it.
        string cfg = Path.Combine(Plugin.Dir, "LuminousEntity.cfg");
        File.WriteAllText(cfg, "[General]\n" + setting);
        // Clears the constructor's lines, so the whole trimmed log must be exactly the one
        // expected line.
        log.GetStringBuilder().Clear();
        // The file is deleted even if adding the plug-in throws, so later tests bind default
        // settings.
        try { new GameObject("BepInEx Manager").AddComponent<Plugin>(); }
        finally { File.Delete(cfg); }
        Assert.Equal(line, log.ToString().Trim());
    }

    [Fact]
    public void SpawnedEnemyGetsOneHiddenGhost()
    {
        GameObject root = Program.Spawn(typeof(EnemyHeadController));
        // The patched Awake running again for the same root is stopped by the marker.
        Body(root).AddComponent<EnemyHeadController>();
        // Single proves that the second Awake made no second ghost.
        GameObject ghost = Assert.Single(Ghosts).gameObject;
        Assert.Equal("LuminousEntity", ghost.name);
        Assert.NotNull(root.GetComponent<GhostMarker>());
        // The stub visits objects depth first, so this also checks the order of the ghost's parts
        // in the hierarchy.
        Assert.Equal(new[] { "Body", "ShellNear", "ShellFar", "Halo", "Lamp" },
            ghost.GetComponentsInChildren<Component>(true).Where(c => c is Renderer || c is Light).Select(c => c.name));
        // The lamp exists from the spawn on, but its object stays inactive until a later frame.
        Assert.False(ghost.GetComponentInChildren<Light>(true).gameObject.activeInHierarchy);
        AudioSource[] sources = ghost.GetComponentsInChildren<AudioSource>(true);
        Assert.Equal(2, sources.Length);
        // Both ghost sounds share the exact mixer group that Program.Spawn gave the enemy's own
        // AudioSource.
        Assert.All(sources, a => Assert.Same(Body(root).GetComponent<AudioSource>().outputAudioMixerGroup, a.outputAudioMixerGroup));
        Assert.Contains("Using state Enemy.CurrentState", log.ToString());
    }

    [Fact]
    public void BrokenArtIsLoggedAndLeftOut()
    {
        // The shipped folder is saved so that the finally block can point the plug-in back at it.
        string dir = Directory.CreateTempSubdirectory().FullName, shipped = Plugin.Dir;
        // Assets load once per process; forgetting the first load lets them load again.
        void Reload() => typeof(Assets).GetField("loaded", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        try
        {
            Plugin.Dir = dir;
            // The face names vertices that the file never declares, so the model fails to load and
            // no ghost is built.
            File.WriteAllText(Path.Combine(dir, "modelo.obj"), "f 1 2 3");
            Reload();
            Program.Spawn(typeof(EnemyHeadController));
            Assert.Contains("Could not load modelo.obj", log.ToString());
            Assert.Empty(Ghosts);

            // The real model and idle sound are copied, and audio.wav is made 8-bit, which Wav
            // rejects, so the ghost is built with one AudioSource instead of two.
            foreach (string art in new[] { "modelo.obj", "audio2.wav" }) File.Copy(Path.Combine(shipped, art), Path.Combine(dir, art), true);
            File.WriteAllBytes(Path.Combine(dir, "audio.wav"), Riff(Fmt(1, 8000, 8), Chunk("data", new byte[4])));
            Reload();
            Program.Spawn(typeof(EnemyHeadController));
            Assert.Contains("Could not load audio.wav", log.ToString());
            Assert.Single(Assert.Single(Ghosts).gameObject.GetComponentsInChildren<AudioSource>(true));

            // Without an opaque shader the ghost is built and kept without its body.
            Shader.NotInBuild.UnionWith(new[] { "Unlit/Color", "Unlit/Texture", "Standard" });
            Reload();
            // Removes the earlier ghost, so the ghost that Kept creates is the only one.
            foreach (Ghost g in Ghosts) Object.Destroy(g.gameObject);
            Kept();
            Assert.Equal(new[] { "ShellNear", "ShellFar", "Halo" }, Assert.Single(Ghosts).gameObject.GetComponentsInChildren<Renderer>(false).Select(r => r.name));
        }
        finally
        {
            // Everything is put back and the art is reloaded, so later tests load the shipped
            // files with every shader available.
            Shader.NotInBuild.Clear();
            Plugin.Dir = shipped;
            Reload();
        }
    }

    // ViewID 1 falls in bucket 61, so Chance 61 is the highest that drops it.
    [Theory]
    [InlineData(61, false)]
    [InlineData(62, true)]
    public void ViewIdDecidesForEveryPlayer(int chance, bool kept)
    {
        // A kept ghost needs its bucket below Chance: bucket 61 is kept at 62 and dropped at 61.
        Plugin.Chance.Value = chance;
        GameObject root = Program.Spawn(typeof(EnemyHeadController));
        // Half a second with ViewID still 0 is too early to decide, so the ghost stays.
        Frames(5);
        Assert.Single(Ghosts);
        Body(root).GetComponent<PhotonView>().ViewID = 1;
        Frames(1);
        Assert.Equal(kept, Ghosts.Length == 1);
        // The enemy's own renderer is enabled again exactly when its ghost is dropped.
        Assert.Equal(!kept, Body(root).GetComponent<Renderer>().enabled);
        // The marker outlives a dropped ghost, so another Awake on this root builds nothing.
        Assert.NotNull(root.GetComponent<GhostMarker>());
    }

    [Fact]
    public void WithoutViewIdTheRootsInstanceIdDecidesAfterThreeSeconds()
    {
        GameObject root = Program.Spawn(typeof(EnemyHeadController));
        // Reproduces the bucket from the instance id with a wrapping int multiply, taken unsigned
        // modulo 100; Chance equal to the bucket is the case that drops, as with ViewID.
        Plugin.Chance.Value = (int)((uint)(root.GetInstanceID() * -1640531535) % 100);
        // After 29 frames of 0.1 s (2.9 s) the ghost is still waiting; two more frames (3.1 s)
        // pass the three seconds and remove it.
        Frames(29);
        Assert.Single(Ghosts);
        Frames(2);
        Assert.Empty(Ghosts);
    }

    [Fact]
    public void GhostFollowsTheRigidbody()
    {
        // Kept has already run one frame, so the ghost is kept and this test only has to check how
        // it follows.
        Transform body = Body(Kept()).transform, ghost = Ghosts[0].transform;
        Transform cam = new GameObject("Main Camera").AddComponent<Camera>().transform;
        cam.localPosition = new Vector3(0f, 0f, -10f);
        Plugin.VerticalOffset.Value = -1f;
        Plugin.YawOffset.Value = 10f;
        Plugin.ModelHeight.Value = 2f;
        Plugin.LightRange.Value = 7f;
        Plugin.MaxDistance.Value = 20f;
        body.localPosition = new Vector3(3f, 2f, 4f);
        body.rotation = Quaternion.Euler(0f, 90f, 0f);
        Frames(1);
        // Rigidbody at (3, 2, 4) plus a VerticalOffset of -1 gives (3, 1, 4).
        Near(new Vector3(3f, 1f, 4f), ghost.position);
        // The rigidbody's yaw of 90 plus a YawOffset of 10 gives a facing of 100 degrees.
        Vector3 facing = Quaternion.Euler(0f, 100f, 0f) * new Vector3(0f, 0f, 1f);
        Near(facing, ghost.forward);
        Assert.Equal(2f, ghost.localScale.y);
        Assert.Equal(7f, ghost.gameObject.GetComponentInChildren<Light>(true).range);
        Assert.All(ghost.gameObject.GetComponentsInChildren<AudioSource>(true), a => Assert.Equal(20f, a.maxDistance));
        Transform halo = ghost.gameObject.GetComponentsInChildren<Renderer>(true).Single(r => r.name == "Halo").transform;
        Vector3 away = halo.position - cam.position;
        // The halo faces away from the camera: its forward equals the unit vector from the camera
        // to the halo.
        Near(away / Mathf.Sqrt(away.sqrMagnitude), halo.forward);

        // Facing straight up keeps the last yaw; an inactive rigidbody hides the visual.
        body.rotation = Quaternion.Euler(-90f, 0f, 0f);
        Frames(1);
        Near(facing, ghost.forward);
        Assert.True(halo.gameObject.activeInHierarchy);
        body.gameObject.SetActive(false);
        Frames(1);
        Assert.False(halo.gameObject.activeInHierarchy);
    }

    [Fact]
    public void ChaseAndIdleSoundsFollowTheState()
    {
        // Five frames settle the idle state: the idle sound plays at 0.6 and the chase sound is
        // stopped.
        GameObject root = Kept();
        Frames(5);
        AudioSource chase = Sources[0], idle = Sources[1];
        Assert.Equal((false, true, 0.6f), (chase.isPlaying, idle.isPlaying, idle.volume));
        Body(root).GetComponent<Enemy>().CurrentState = EnemyState.Chase;
        Frames(1);
        // The asserts show each volume moving by 0.4 per 0.1 s frame: chase goes 0 to 0.4 and idle
        // 0.6 to 0.2, then chase reaches 0.8 and idle stops.
        Assert.Equal(0.4f, chase.volume, 3);
        Assert.Equal(0.2f, idle.volume, 3);
        Frames(1);
        Assert.Equal((true, false, 0.8f), (chase.isPlaying, idle.isPlaying, chase.volume));
    }

    [Theory]
    [InlineData(" chase ,Other", EnemyState.Roaming, EnemyState.Chase, true)]
    [InlineData("Chase", EnemyState.Roaming, EnemyState.ChaseEnd, false)]
    [InlineData("Chase", EnemyState.Chase, EnemyState.Roaming, false)]
    public void ChaseStatesMatchTheCurrentState(string chaseStates, EnemyState earlier, EnemyState current, bool chase)
    {
        // Case one shows that names are trimmed and matched without regard to case; case two that
        // ChaseEnd does not match Chase; case three that the StateHolder value is ignored.
        Plugin.ChaseStates.Value = chaseStates;
        GameObject root = new GameObject("Enemy");
        // With ViewID 1 and the default Chance, the ghost is kept on the first frame.
        root.AddComponent<PhotonView>().ViewID = 1;
        root.AddComponent<Enemy>().CurrentState = current;
        StateHolder holder = root.AddComponent<StateHolder>();
        holder.Earlier = earlier;
        // The ghost is attached to the holder directly, without going through a patched Awake.
        Ghost.Attach(holder);
        Frames(1);
        Assert.Equal((chase, !chase), (Sources[0].isPlaying, Sources[1].isPlaying));
    }

    [Fact]
    public void WithoutStateOnlyTheIdleSoundPlays()
    {
        GameObject root = new GameObject("Enemy");
        root.AddComponent<PhotonView>().ViewID = 1;
        // The root has no Enemy component, so no state can be read.
        Ghost.Attach(root.AddComponent<EnemyParent>());
        Frames(1);
        Assert.Contains("Enemy state not found", log.ToString());
        Assert.Equal((false, true), (Sources[0].isPlaying, Sources[1].isPlaying));
    }

    [Fact]
    public void OriginalRenderersStayHidden()
    {
        GameObject root = Kept();
        Renderer own = Body(root).GetComponent<Renderer>();
        // Turned back on by hand, the renderer is switched off again on the next frame.
        own.enabled = true;
        Frames(1);
        Assert.False(own.enabled);
        // A renderer added after the spawn is left alone at first and is hidden within 20 frames
        // (2 s).
        Renderer late = Body(root).AddComponent<MeshRenderer>();
        Frames(1);
        Assert.True(late.enabled);
        Frames(20);
        Assert.False(late.enabled);

        // With HideOriginal off, a renderer enabled again stays enabled.
        Plugin.HideOriginal.Value = false;
        own.enabled = true;
        Frames(1);
        Assert.True(own.enabled);
    }

    [Fact]
    public void GhostGoesWithItsEnemy()
    {
        Object.Destroy(Kept());
        Frames(1);
        Assert.Empty(Ghosts);
    }

    [Fact]
    public void ObjModelIsNormalisedWithOutwardNormals()
    {
        // The asserts show the shipped model scaled to a height of exactly 1 from y 0, centred on
        // x, with normals pointing away from (0, 0.5, 0), and a shell whose vertices lie 0.04 out
        // along each normal.
        Mesh body = ObjLoader.Load(Path.Combine(Plugin.Dir, "modelo.obj")), shell = ObjLoader.Inflate(body, 0.04f);
        Vector3[] v = body.vertices, n = body.normals, s = shell.vertices;
        Assert.Equal((0f, 1f), (v.Min(p => p.y), v.Max(p => p.y)));
        Assert.Equal(0f, v.Min(p => p.x) + v.Max(p => p.x), 5);
        for (int i = 0; i < v.Length; i++)
        {
            Vector3 fromCentre = v[i] - new Vector3(0f, 0.5f, 0f);
            Assert.True(n[i].x * fromCentre.x + n[i].y * fromCentre.y + n[i].z * fromCentre.z > 0f);
            Near(v[i] + n[i] * 0.04f, s[i]);
        }
    }

    [Fact]
    public void ObjFacesAreFannedMirroredAndCentred()
    {
        string path = Path.GetTempFileName();
        // The quad 1 2 3 4 fans into (1,2,3) and (1,3,4), and the negative indices -4 -2 -1 name
        // vertices 1, 3 and 4; with 0-based indices and the winding reversed, that gives 0,2,1
        // 0,3,2 0,3,2.
        File.WriteAllText(path, "v 0 2 0\nv 2 2 0\nv 2 5 0\nv 0 5 -2\nvt 0 0\nf 1/1/1 2/1/1 3/1/1 4/1/1\nf -4 -2 -1\n");
        Mesh m = ObjLoader.Load(path);
        Assert.Equal(new[] { 0, 2, 1, 0, 3, 2, 0, 3, 2 }, m.triangles);
        Vector3[] v = m.vertices;
        // Bounds x 0..2, y 2..5, z -2..0: x and z are centred (about 1 and -1), y is moved to
        // start at 0, everything is divided by the height 3, and x is negated, so (0,2,0) becomes
        // (1,0,1)/3.
        Near(new Vector3(1f, 0f, 1f) / 3f, v[0]);
        Near(new Vector3(-1f, 0f, 1f) / 3f, v[1]);
        Near(new Vector3(-1f, 3f, 1f) / 3f, v[2]);
        Near(new Vector3(1f, 3f, -1f) / 3f, v[3]);
    }

    [Fact]
    public void WavChunksAreWalkedAndClamped()
    {
        // The odd LIST chunk is padded to 4 bytes and skipped; the data chunk declares 1000 bytes
        // but holds 8, and 8 bytes over 2 bytes and 2 channels give 2 samples.
        AudioClip clip = Wav.Load(TempFile(Riff(Chunk("LIST", new byte[3]), Fmt(2, 22050, 16), Chunk("data", new byte[8], 1000))));
        Assert.Equal((2, 22050, 2), (clip.channels, clip.frequency, clip.samples));
        Assert.Equal("WAV must be 16-bit PCM", Assert.Throws<Exception>(() => Wav.Load(TempFile(Riff(Fmt(1, 8000, 8), Chunk("data", new byte[4]))))).Message);
        Assert.Equal("WAV has no data chunk", Assert.Throws<Exception>(() => Wav.Load(TempFile(Riff(Fmt(1, 8000, 16))))).Message);
    }

    private static Ghost[] Ghosts => Object.FindObjectsOfType<Ghost>();
    private static AudioSource[] Sources => Assert.Single(Ghosts).gameObject.GetComponentsInChildren<AudioSource>(true);
    /// <summary>
    /// Inactive objects are included, so the body is still found after a test deactivates it.
    /// </summary>
    private static GameObject Body(GameObject root) => root.GetComponentInChildren<EnemyRigidbody>(true).gameObject;

    private static void Frames(int count)
    {
        // Each frame is 0.1 s, the same step the example uses.
        for (int i = 0; i < count; i++) Time.Frame(0.1f);
    }

    // An enemy whose ghost is kept on the first frame, Chance being 100.
    private static GameObject Kept()
    {
        // Setting ViewID 1 lets the first frame decide, and the default Chance keeps the ghost.
        GameObject root = Program.Spawn(typeof(EnemyHeadController));
        Body(root).GetComponent<PhotonView>().ViewID = 1;
        Frames(1);
        return root;
    }

    /// <summary>
    /// Each axis is compared rounded to 3 decimal places.
    /// </summary>
    private static void Near(Vector3 expected, Vector3 actual)
    {
        Assert.Equal(expected.x, actual.x, 3);
        Assert.Equal(expected.y, actual.y, 3);
        Assert.Equal(expected.z, actual.z, 3);
    }

    // A chunk padded to even length; size, when given, is the length it declares.
    private static byte[] Chunk(string id, byte[] body, int size = -1) =>
        Encoding.ASCII.GetBytes(id).Concat(BitConverter.GetBytes(size < 0 ? body.Length : size)).Concat(body).Concat(new byte[body.Length & 1]).ToArray();

    /// <summary>
    /// Builds a 16-byte body: PCM format tag 1, channels, rate, six zero bytes for byte rate and
    /// block align, then bits per sample.
    /// </summary>
    private static byte[] Fmt(short channels, int rate, short bits) =>
        Chunk("fmt ", new byte[] { 1, 0 }.Concat(BitConverter.GetBytes(channels)).Concat(BitConverter.GetBytes(rate)).Concat(new byte[6]).Concat(BitConverter.GetBytes(bits)).ToArray());

    /// <summary>
    /// The size in the RIFF header counts the WAVE tag plus every chunk, but not the RIFF header
    /// itself.
    /// </summary>
    private static byte[] Riff(params byte[][] chunks)
    {
        byte[] body = Encoding.ASCII.GetBytes("WAVE").Concat(chunks.SelectMany(c => c)).ToArray();
        return Encoding.ASCII.GetBytes("RIFF").Concat(BitConverter.GetBytes(body.Length)).Concat(body).ToArray();
    }

    private static string TempFile(byte[] bytes)
    {
        // GetTempFileName creates an empty file, which is then overwritten with the bytes.
        string path = Path.GetTempFileName();
        File.WriteAllBytes(path, bytes);
        return path;
    }
}
