/*
 * Patches the lifecycle method of the configured enemy class so that each new enemy gets a
 * companion Ghost object. Awake binds all settings, finds the first of Awake, Start or OnEnable
 * declared directly on that class, and installs EnemyPostfix as a Harmony postfix that hands each
 * instance to Ghost.Attach. Attach loads the shared Assets once, marks the enemy root so it is
 * handled only once, and builds a hidden visual. Each LateUpdate the Ghost first waits for a
 * keep-or-destroy decision that is the same for every player. It then follows the enemy's
 * rigidbody, switches between looping sounds based on a reflected state enum, and keeps the
 * enemy's own renderers disabled.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Photon.Pun;
using UnityEngine;

namespace LuminousEntity
{
    /// <summary>
    /// Settings are static so Assets and Ghost read them directly. TargetEnemy is read once while
    /// patching, and HaloSize, HaloStrength and ChaseStates are read when a ghost is built. Height,
    /// offsets, light, volumes, distance and HideOriginal are read every frame, so edits to them
    /// apply at once.
    /// </summary>
    [BepInPlugin(Guid, "Luminous Entity", "1.0.0")]
    public class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Also used as the Harmony id, so the patch applied below is owned under this name.
        /// </summary>
        public const string Guid = "LuminousEntity";
        internal static ManualLogSource Log;
        /// <summary>
        /// Folder holding the plugin assembly; modelo.obj, audio.wav and audio2.wav are read from
        /// here.
        /// </summary>
        internal static string Dir;
        internal static ConfigEntry<int> Chance;
        internal static ConfigEntry<float> Volume, Volume2, MaxDistance;
        internal static ConfigEntry<float> ModelHeight, VerticalOffset, YawOffset;
        internal static ConfigEntry<float> GlowSize, GlowStrength, LightIntensity, LightRange;
        internal static ConfigEntry<bool> HideOriginal;
        internal static ConfigEntry<string> TargetEnemy, ChaseStates;

        private void Awake()
        {
            Log = Logger;
            Dir = System.IO.Path.GetDirectoryName(Info.Location);

            TargetEnemy = Config.Bind("General", "TargetEnemy", "EnemyHeadController",
                "Enemy class to replace (EnemyHeadController = Headman, EnemyDuck = Apex Predator). Requires a game restart.");
            ChaseStates = Config.Bind("Audio", "ChaseStates", "ChaseBegin,Chase,ChaseSlow",
                "Enemy states (exact names, comma separated) that play the chase sound. Possible states: Roaming, ChaseBegin, Chase, ChaseSlow, ChaseEnd, Investigate, Sneak, Stunned, LookUnder.");

            Chance = Config.Bind("General", "Chance", 100,
                new ConfigDescription("Percentage of enemies replaced by the entity (same for every player).", new AcceptableValueRange<int>(0, 100)));
            HideOriginal = Config.Bind("General", "HideOriginal", true, "Hide the original enemy model.");

            Volume = Config.Bind("Audio", "Volume", 0.8f, new ConfigDescription("Volume of the chase sound (audio.wav).", new AcceptableValueRange<float>(0f, 1f)));
            Volume2 = Config.Bind("Audio", "Volume2", 0.6f, new ConfigDescription("Volume of the idle sound while it has not spotted you (audio2.wav).", new AcceptableValueRange<float>(0f, 1f)));
            MaxDistance = Config.Bind("Audio", "MaxDistance", 30f, new ConfigDescription("Max distance the sounds can be heard from.", new AcceptableValueRange<float>(5f, 100f)));

            ModelHeight = Config.Bind("Model", "Height", 1.8f, new ConfigDescription("Model height in meters.", new AcceptableValueRange<float>(0.3f, 5f)));
            VerticalOffset = Config.Bind("Model", "FeetOffset", -1.2f, new ConfigDescription("Vertical offset of the feet relative to the enemy center.", new AcceptableValueRange<float>(-3f, 3f)));
            YawOffset = Config.Bind("Model", "YawOffset", 0f, new ConfigDescription("Extra model rotation in degrees.", new AcceptableValueRange<float>(-180f, 180f)));

            GlowSize = Config.Bind("Glow", "HaloSize", 1f, new ConfigDescription("Halo size.", new AcceptableValueRange<float>(0f, 3f)));
            GlowStrength = Config.Bind("Glow", "HaloStrength", 1f, new ConfigDescription("Halo strength.", new AcceptableValueRange<float>(0f, 3f)));
            LightIntensity = Config.Bind("Glow", "LightIntensity", 3f, new ConfigDescription("Intensity of the emitted light.", new AcceptableValueRange<float>(0f, 10f)));
            LightRange = Config.Bind("Glow", "LightRange", 10f, new ConfigDescription("Range of the emitted light.", new AcceptableValueRange<float>(0f, 40f)));

            // An unknown class name leaves enemy null, so the lookup below is skipped and the
            // error path runs.
            Type enemy = AccessTools.TypeByName(TargetEnemy.Value);
            MethodInfo start = null;
            if (enemy != null)
            {
                // Only methods declared on the class itself are searched, in this order, so an
                // inherited Awake is never patched; the first hit wins.
                string[] names = { "Awake", "Start", "OnEnable" };
                foreach (string n in names) if ((start = enemy.GetMethod(n, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly)) != null) break;
            }

            if (start == null)
            {
                Log.LogError("Could not find " + TargetEnemy.Value + ".Awake/Start; the mod does nothing.");
                return;
            }

            // The postfix runs after the original method, when the enemy's hierarchy is already
            // set up, so Attach can search it.
            new Harmony(Guid).Patch(start, postfix: new HarmonyMethod(typeof(Plugin), nameof(EnemyPostfix)));
            Log.LogInfo("Patched " + enemy.Name + "." + start.Name);
        }

        /// <summary>
        /// Typed as MonoBehaviour so any configured enemy class fits. Exceptions are logged and
        /// swallowed so a failure while building the ghost never propagates into the enemy's own
        /// startup method.
        /// </summary>
        private static void EnemyPostfix(MonoBehaviour __instance)
        {
            try { Ghost.Attach(__instance); }
            catch (Exception e) { Log.LogError(e); }
        }
    }

    // Assets shared by all instances, loaded on first use.
    internal static class Assets
    {
        /// <summary>
        /// Body is the normalized, one-unit-tall mesh; the shells are copies pushed outward along
        /// the normals by 0.015 and 0.04 of that height. At Height 1.8 this is about 2.7 cm and 7.2
        /// cm.
        /// </summary>
        public static Mesh Body, ShellNear, ShellFar;
        public static AudioClip Clip, Clip2;
        public static Texture2D GlowTex;
        public static Shader Opaque, Additive;
        /// <summary>
        /// Set before anything is loaded, so a failed load is never retried.
        /// </summary>
        private static bool loaded;

        /// <summary>
        /// Loads everything on the first call and reports whether the body mesh is usable; sounds
        /// and shaders may still be null.
        /// </summary>
        public static bool Ensure()
        {
            // Later calls return the cached outcome: true only if the first call produced Body.
            if (loaded) return Body != null;
            loaded = true;

            try
            {
                // A missing or malformed modelo.obj throws from the loader and stops the rest of
                // the setup.
                Body = ObjLoader.Load(System.IO.Path.Combine(Plugin.Dir, "modelo.obj"));
                ShellNear = ObjLoader.Inflate(Body, 0.015f);
                ShellFar = ObjLoader.Inflate(Body, 0.04f);
            }
            catch (Exception e)
            {
                Plugin.Log.LogError("Could not load modelo.obj: " + e);
                return false;
            }

            Clip = LoadClip("audio.wav");
            Clip2 = LoadClip("audio2.wav");

            // Each list is tried in order and the first shader present in the build is used.
            // Either may end up null, and Build then skips the body, or the shells and the halo.
            Opaque = FindShader("Unlit/Color", "Unlit/Texture", "Standard");
            Additive = FindShader("Legacy Shaders/Particles/Additive", "Particles/Additive", "Sprites/Default", "UI/Default");
            Plugin.Log.LogInfo("Shaders: body=" + (Opaque?.name ?? "NONE") + " halo=" + (Additive?.name ?? "NONE"));

            // Radial falloff texture for the halo, with alpha equal to (1 - distance from center)
            // squared. For example, a pixel halfway to an edge midpoint has a = 0.5, which squares
            // to 0.25 and gives byte 63; corners clamp to 0.
            GlowTex = new Texture2D(128, 128, TextureFormat.RGBA32, false) { wrapMode = TextureWrapMode.Clamp };
            Color32[] px = new Color32[128 * 128];
            for (int y = 0; y < 128; y++)
                for (int x = 0; x < 128; x++)
                {
                    // 63.5 lies between the two middle pixels of 128, so the falloff is symmetric;
                    // the distance is 1 at the edge midpoints.
                    float dx = (x - 63.5f) / 63.5f, dy = (y - 63.5f) / 63.5f;
                    float a = Mathf.Clamp01(1f - Mathf.Sqrt(dx * dx + dy * dy));
                    a *= a;
                    px[y * 128 + x] = new Color32(255, 255, 255, (byte)(a * 255));
                }
            GlowTex.SetPixels32(px);
            GlowTex.Apply();
            return true;
        }

        private static AudioClip LoadClip(string file)
        {
            string path = System.IO.Path.Combine(Plugin.Dir, file);
            if (!System.IO.File.Exists(path)) return null;
            try { return Wav.Load(path); }
            catch (Exception e) { Plugin.Log.LogError("Could not load " + file + ": " + e); return null; }
        }

        private static Shader FindShader(params string[] names)
        {
            foreach (string n in names) { Shader s = Shader.Find(n); if (s != null) return s; }
            return null;
        }

        /// <summary>
        /// Builds a white material; when only Standard was found, emission at 3x white is enabled
        /// so the body still appears self-lit under scene lighting.
        /// </summary>
        public static Material MakeOpaque()
        {
            Material m = new Material(Opaque) { color = Color.white };
            if (Opaque.name == "Standard")
            {
                m.EnableKeyword("_EMISSION");
                m.SetColor("_EmissionColor", Color.white * 3f);
            }
            return m;
        }

        /// <summary>
        /// Builds an additive material whose strength follows alpha. Shaders with _TintColor get a
        /// gray tint scaled by alpha times 2, clamped to 1, and other shaders get white with the
        /// raw alpha. Example: ShellNear at strength 1 has alpha 0.35, v = 0.7, and tint 0.35 in
        /// every channel.
        /// </summary>
        public static Material MakeGlow(float alpha, Texture tex)
        {
            Material m = new Material(Additive);
            if (tex != null) m.mainTexture = tex;
            float v = Mathf.Clamp01(alpha * 2f);
            if (m.HasProperty("_TintColor")) m.SetColor("_TintColor", new Color(0.5f, 0.5f, 0.5f, 0.5f) * v);
            else m.color = new Color(1f, 1f, 1f, alpha);
            // 3100 is after Unity's default transparent queue of 3000, so the glow draws over
            // ordinary transparent objects.
            m.renderQueue = 3100;
            return m;
        }
    }

    /// <summary>
    /// Scene object that stands in for one enemy. It is not parented to the enemy, so it places
    /// itself every frame and removes itself once its target or root is gone.
    /// </summary>
    internal class Ghost : MonoBehaviour
    {
        private Transform target;
        private GameObject enemyRoot;
        private GameObject visual;
        private Transform glowQuad;
        private Light lamp;
        private AudioSource audioSrc, audioSrc2;
        /// <summary>
        /// Starts empty so LateUpdate can loop over it before the first renderer scan.
        /// </summary>
        private Renderer[] enemyRenderers = new Renderer[0];
        private float nextRendererScan;
        private float lastYaw;
        private Camera cam;
        /// <summary>
        /// Component and enum field read by reflection to tell chase from idle; both stay null when
        /// FindState finds nothing.
        /// </summary>
        private object stateOwner;
        private FieldInfo stateField;
        private string lastState;
        private bool chasing;
        private float nextStateCheck;
        private string[] chaseWords;
        private PhotonView photonView;
        /// <summary>
        /// decided latches after the first decision. decideUntil is the deadline for waiting on a
        /// network id.
        /// </summary>
        private bool decided;
        private float decideUntil;

        /// <summary>
        /// Returns true once the ghost is kept. While the PhotonView's ViewID is still 0, it waits
        /// until three seconds after Attach and then decides with the root's local instance id
        /// instead.
        /// </summary>
        private bool Decide()
        {
            if (decided) return true;
            int viewId = photonView != null ? photonView.ViewID : 0;
            if (viewId == 0 && Time.time < decideUntil) return false;
            decided = true;
            // The id is multiplied by a fixed odd constant with wrapping overflow, which spreads
            // consecutive ids over the 0 to 99 buckets. Read as unsigned, a remainder below Chance
            // keeps the ghost, so Chance 100 keeps every enemy and Chance 0 none.
            int seed = (viewId != 0 ? viewId : enemyRoot.GetInstanceID()) * -1640531535;
            if ((uint)seed % 100 >= (uint)Plugin.Chance.Value)
            {
                // The GhostMarker stays on the enemy root, so this enemy is never offered again
                // and keeps its own model.
                Destroy(gameObject);
                return false;
            }
            Plugin.Log.LogInfo("Luminous entity spawned (view " + viewId + ", following " + target.name + ")");
            return true;
        }
        /// <summary>
        /// Creates the ghost for one enemy and leaves it hidden until Decide keeps it.
        /// </summary>
        public static void Attach(MonoBehaviour enemy)
        {
            if (!Assets.Ensure()) return;

            // The enclosing EnemyParent's object is used as root when there is one, otherwise the
            // patched component's own object. The marker stops a second ghost if the patched
            // method runs again for the same root.
            EnemyParent p = enemy.GetComponentInParent<EnemyParent>();
            GameObject root = p != null ? p.gameObject : enemy.gameObject;
            if (root.GetComponent<GhostMarker>() != null) return;
            root.AddComponent<GhostMarker>();

            // The EnemyRigidbody's transform is followed when one exists, even if it is inactive;
            // otherwise the patched component's transform is used.
            EnemyRigidbody rb = root.GetComponentInChildren<EnemyRigidbody>(true);
            Ghost g = new GameObject("LuminousEntity").AddComponent<Ghost>();
            g.target = rb != null ? rb.transform : enemy.transform;
            g.enemyRoot = root;
            g.FindState(enemy, root);
            g.Build(root);
            g.photonView = root.GetComponentInChildren<PhotonView>(true);
            g.decideUntil = Time.time + 3f;
            // The visual stays off until Decide keeps the ghost and LateUpdate matches it to the
            // target's active state.
            g.visual.SetActive(false);
        }

        /// <summary>
        /// Searches the patched component and, when a type named Enemy exists, the first such
        /// component under root. It walks each class up to MonoBehaviour, looking for enum fields
        /// whose type name contains State. The first match is kept unless a later one is named
        /// CurrentState, which always replaces it; every candidate is logged at debug level.
        /// </summary>
        private void FindState(MonoBehaviour enemy, GameObject root)
        {
            System.Collections.Generic.List<Component> owners = new System.Collections.Generic.List<Component>();
            owners.Add(enemy);
            Type t = AccessTools.TypeByName("Enemy");
            if (t != null) { Component c = root.GetComponentInChildren(t, true); if (c != null) owners.Add(c); }

            foreach (Component owner in owners)
            {
                for (Type oType = owner.GetType(); oType != null && oType != typeof(MonoBehaviour); oType = oType.BaseType)
                    foreach (FieldInfo f in oType.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                        if (f.FieldType.IsEnum && f.FieldType.Name.IndexOf("State", StringComparison.OrdinalIgnoreCase) >= 0)
                        {
                            Plugin.Log.LogDebug("State field: " + oType.Name + "." + f.Name + " (" + f.FieldType.Name + ") = [" + string.Join(", ", Enum.GetNames(f.FieldType)) + "]");
                            if (stateField == null || f.Name == "CurrentState") { stateField = f; stateOwner = owner; }
                        }
            }

            if (stateField == null)
            {
                Plugin.Log.LogWarning("Enemy state not found: only the idle sound will play.");
                return;
            }
            Plugin.Log.LogInfo("Using state " + stateField.DeclaringType.Name + "." + stateField.Name);
        }

        /// <summary>
        /// Polls at most every 0.1 s and reruns the chase test only when the state's text changes.
        /// chasing is true when the enum name equals a configured name after trimming, ignoring
        /// case; for example, " chase" matches Chase, but ChaseEnd does not.
        /// </summary>
        private void UpdateState()
        {
            if (stateField == null || Time.time < nextStateCheck) return;
            nextStateCheck = Time.time + 0.1f;
            // A null value gives null, which never counts as chasing.
            string cur = stateField.GetValue(stateOwner)?.ToString();
            if (cur == lastState) return;
            lastState = cur;

            // Split once per ghost, so later edits to ChaseStates do not reach an existing ghost;
            // empty entries from doubled commas are dropped.
            if (chaseWords == null)
                chaseWords = Plugin.ChaseStates.Value.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);

            chasing = false;
            foreach (string s in chaseWords)
                if (cur != null && string.Equals(cur, s.Trim(), StringComparison.OrdinalIgnoreCase)) { chasing = true; break; }
            Plugin.Log.LogDebug("State -> " + cur + " (" + (chasing ? "chase" : "idle") + ")");
        }

        /// <summary>
        /// All visible parts sit under one child, so showing or hiding them is a single SetActive.
        /// The audio sources sit on the ghost itself, so fading keeps running while the visual is
        /// off.
        /// </summary>
        private void Build(GameObject root)
        {
            visual = new GameObject("Visual");
            visual.transform.SetParent(transform, false);

            if (Assets.Opaque != null) AddMesh("Body", Assets.Body, Assets.MakeOpaque());
            if (Assets.Additive != null)
            {
                AddMesh("ShellNear", Assets.ShellNear, Assets.MakeGlow(0.35f * Plugin.GlowStrength.Value, null));
                AddMesh("ShellFar", Assets.ShellFar, Assets.MakeGlow(0.15f * Plugin.GlowStrength.Value, null));

                GameObject halo = GameObject.CreatePrimitive(PrimitiveType.Quad);
                // The primitive's collider is removed so the halo takes no part in physics.
                Destroy(halo.GetComponent<Collider>());
                halo.name = "Halo";
                halo.transform.SetParent(visual.transform, false);
                halo.transform.localPosition = new Vector3(0f, 0.5f, 0f);
                // The base size of 0.9 by 1.4 is multiplied by HaloSize and then again by the
                // ghost's Height scale. A local Y of 0.5 is mid-body because the mesh spans 0 to
                // 1.
                halo.transform.localScale = new Vector3(0.9f, 1.4f, 1f) * Plugin.GlowSize.Value;
                MeshRenderer mr = halo.GetComponent<MeshRenderer>();
                mr.sharedMaterial = Assets.MakeGlow(0.6f * Plugin.GlowStrength.Value, Assets.GlowTex);
                mr.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
                mr.receiveShadows = false;
                glowQuad = halo.transform;
            }

            GameObject lg = new GameObject("Lamp");
            lg.transform.SetParent(visual.transform, false);
            lg.transform.localPosition = new Vector3(0f, 0.6f, 0f);
            lamp = lg.AddComponent<Light>();
            lamp.type = LightType.Point;
            lamp.color = Color.white;
            lamp.shadows = LightShadows.None;

            audioSrc = MakeSource(Assets.Clip, root);
            audioSrc2 = MakeSource(Assets.Clip2, root);
        }

        /// <summary>
        /// Returns null when the clip is missing, and every caller checks for that. The first mixer
        /// group found on the enemy's own audio sources is reused, so these sounds route through
        /// the same group.
        /// </summary>
        private AudioSource MakeSource(AudioClip clip, GameObject root)
        {
            if (clip == null) return null;
            AudioSource a = gameObject.AddComponent<AudioSource>();
            a.clip = clip;
            a.loop = true;
            a.spatialBlend = 1f;
            a.rolloffMode = AudioRolloffMode.Linear;
            a.minDistance = 1.5f;
            a.dopplerLevel = 0f;
            a.playOnAwake = false;
            foreach (AudioSource src in root.GetComponentsInChildren<AudioSource>(true))
                if (src.outputAudioMixerGroup != null) { a.outputAudioMixerGroup = src.outputAudioMixerGroup; break; }
            return a;
        }

        /// <summary>
        /// Starts a stopped source from silence when turned on, then moves its volume toward the
        /// target at 4 per second, so a fade from 0 to 1 takes 0.25 s. A source faded to zero is
        /// stopped, so it restarts from the beginning next time.
        /// </summary>
        private static void Fade(AudioSource a, bool on, float vol)
        {
            if (a == null) return;
            if (on && !a.isPlaying) { a.volume = 0f; a.time = 0f; a.Play(); }
            if (!a.isPlaying) return;
            a.volume = Mathf.MoveTowards(a.volume, on ? vol : 0f, Time.deltaTime * 4f);
            if (!on && a.volume <= 0f) a.Stop();
        }

        private void AddMesh(string name, Mesh mesh, Material mat)
        {
            GameObject go = new GameObject(name);
            go.transform.SetParent(visual.transform, false);
            go.AddComponent<MeshFilter>().sharedMesh = mesh;
            MeshRenderer r = go.AddComponent<MeshRenderer>();
            r.sharedMaterial = mat;
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            r.receiveShadows = false;
        }

        /// <summary>
        /// LateUpdate runs after every Update, so the ghost reads the enemy's position for this
        /// frame.
        /// </summary>
        private void LateUpdate()
        {
            // Unity's null check also catches destroyed objects, so the ghost removes itself along
            // with its enemy.
            if (target == null || enemyRoot == null) { Destroy(gameObject); return; }
            if (!Decide()) return;

            // When the followed object is inactive, the visual hides and both sounds fade out, but
            // the ghost itself stays.
            bool active = target.gameObject.activeInHierarchy;
            if (visual.activeSelf != active) visual.SetActive(active);
            if (active) UpdateState();
            Fade(audioSrc, active && chasing, Plugin.Volume.Value);
            Fade(audioSrc2, active && !chasing, Plugin.Volume2.Value);
            if (!active) return;

            // Yaw comes from the horizontal part of forward. When that part is shorter than 0.1,
            // as when facing straight up or down, the previous yaw is kept to avoid a sudden jump.
            Vector3 fwd = target.forward; fwd.y = 0f;
            if (fwd.sqrMagnitude > 0.01f) lastYaw = Mathf.Atan2(fwd.x, fwd.z) * Mathf.Rad2Deg;

            // The mesh's feet sit at its origin and it is one unit tall, so uniform scaling by
            // Height sets its size. Example: Height 1.8 and offset -1.2 place the feet 1.2 m below
            // the target and the head 0.6 m above it.
            transform.SetPositionAndRotation(
                target.position + Vector3.up * Plugin.VerticalOffset.Value,
                Quaternion.Euler(0f, lastYaw + Plugin.YawOffset.Value, 0f));
            transform.localScale = Vector3.one * Plugin.ModelHeight.Value;

            lamp.intensity = Plugin.LightIntensity.Value;
            lamp.range = Plugin.LightRange.Value;
            if (audioSrc != null) audioSrc.maxDistance = Plugin.MaxDistance.Value;
            if (audioSrc2 != null) audioSrc2.maxDistance = Plugin.MaxDistance.Value;

            if (glowQuad != null)
            {
                // Camera.main is looked up again only when the cached camera is gone or disabled.
                if (cam == null || !cam.isActiveAndEnabled) cam = Camera.main;
                // Pointing the forward axis away from the camera turns the quad's visible face
                // toward it, so the halo always faces the viewer.
                if (cam != null) glowQuad.rotation = Quaternion.LookRotation(glowQuad.position - cam.transform.position, Vector3.up);
            }

            if (Plugin.HideOriginal.Value)
            {
                // Renderers are collected again every 2 s to catch ones added later, and any the
                // game re-enables are turned off every frame. The ghost's own renderers are not
                // under enemyRoot, so they are never hidden.
                if (Time.time >= nextRendererScan)
                {
                    nextRendererScan = Time.time + 2f;
                    enemyRenderers = enemyRoot.GetComponentsInChildren<Renderer>(true);
                }
                foreach (Renderer r in enemyRenderers)
                    if (r != null && r.enabled) r.enabled = false;
            }
        }
    }

    /// <summary>
    /// Empty component that Attach adds to an enemy root to mark it as already handled.
    /// </summary>
    internal class GhostMarker : MonoBehaviour { }
}
