/*
 * Does the hosts' part for Luminous Entity and no more: as the mod loader it adds Plugin to a
 * GameObject, as the game it spawns one enemy of each class, and as the engine and the game it
 * runs frames in which the network assigns ViewIDs, the enemies move, turn, chase and hide, and
 * are finally destroyed. Once a game second it prints what each ghost is doing.
 */
using System;
using System.Globalization;
using System.Reflection;
using LuminousEntity;
using Photon.Pun;
using UnityEngine;
using UnityEngine.Audio;

public static class Program
{
    private const float Dt = 0.1f;

    public static void Main()
    {
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        new GameObject("BepInEx Manager").AddComponent<Plugin>();
        new GameObject("Main Camera").AddComponent<Camera>().transform.localPosition = new Vector3(0f, 1.6f, -8f);
        GameObject[] roots = { Spawn(typeof(EnemyHeadController)), Spawn(typeof(EnemyDuck)) };

        for (int frame = 1; UnityEngine.Object.FindObjectsOfType<Ghost>().Length > 0; frame++)
        {
            float t = frame * Dt;
            for (int i = 0; i < roots.Length; i++)
            {
                if (roots[i] == null) continue;
                Transform body = roots[i].GetComponentInChildren<EnemyRigidbody>(true).transform;
                // The network assigns ids a second after the spawn.
                if (frame == 10) body.gameObject.GetComponent<PhotonView>().ViewID = 1001 + i;
                body.localPosition = new Vector3(t, 1.2f, i * 5f);
                body.rotation = Quaternion.Euler(0f, 30f * t, 0f);
                body.gameObject.GetComponent<Enemy>().CurrentState = t >= 3f && t < 5f ? EnemyState.Chase : EnemyState.Roaming;
                body.gameObject.SetActive(t < 6f || t >= 7f);
                if (t >= 8f) UnityEngine.Object.Destroy(roots[i]);
            }
            Time.Frame(Dt);
            if (frame % 10 == 0) Report(t);
        }
        Console.WriteLine("No ghost left.");
        foreach (GameObject root in roots)
            if (root != null) Console.WriteLine($"{root.name} kept its own model, renderers enabled {Enabled(root)}");
    }

    // Builds one enemy as the game does; the enemy class comes last, so its patched Awake sees the rest.
    public static GameObject Spawn(Type enemyClass)
    {
        GameObject root = new GameObject(enemyClass.Name);
        root.AddComponent<EnemyParent>();
        GameObject body = new GameObject(enemyClass.Name + " Rigidbody");
        body.transform.SetParent(root.transform, false);
        body.AddComponent<EnemyRigidbody>();
        body.AddComponent<PhotonView>();
        body.AddComponent<Enemy>();
        body.AddComponent<MeshRenderer>();
        body.AddComponent<AudioSource>().outputAudioMixerGroup = new AudioMixerGroup();
        body.AddComponent(enemyClass);
        return root;
    }

    private static void Report(float t)
    {
        foreach (Ghost g in UnityEngine.Object.FindObjectsOfType<Ghost>())
        {
            Transform target = Field<Transform>(g, "target");
            Vector3 p = g.transform.position, f = g.transform.forward;
            Console.WriteLine($"t={t:0}s ghost following {target.name}: position ({p.x:0.00}, {p.y:0.00}, {p.z:0.00}) yaw {Mathf.Atan2(f.x, f.z) * Mathf.Rad2Deg:0}"
                + $", visual {(Field<GameObject>(g, "visual").activeSelf ? "on" : "off")}, chase {Sound(Field<AudioSource>(g, "audioSrc"))}"
                + $", idle {Sound(Field<AudioSource>(g, "audioSrc2"))}, enemy renderers enabled {Enabled(Field<GameObject>(g, "enemyRoot"))}");
        }
    }

    private static string Enabled(GameObject root)
    {
        Renderer[] all = root.GetComponentsInChildren<Renderer>(true);
        return Array.FindAll(all, r => r.enabled).Length + "/" + all.Length;
    }

    private static string Sound(AudioSource a) => a == null ? "none" : $"{a.volume:0.00} {(a.isPlaying ? "playing" : "stopped")}";

    private static T Field<T>(Ghost g, string name) => (T)typeof(Ghost).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(g);
}
