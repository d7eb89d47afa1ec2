// Stand-in for the Unity player's frame loop (the engine can't be had here): scenes built by registered
// code, frames stepped in game time with Unity's order of callbacks. Used by the host and the tests.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public static class GameLoop
    {
        internal static readonly List<GameObject> gameObjects = new List<GameObject>();
        internal static readonly List<Component> components = new List<Component>();
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> coroutines = new List<Coroutine>();
        static readonly List<(Object obj, double due)> pendingDestroys = new List<(Object, double)>();
        static readonly List<(string name, Action build)> scenes = new List<(string, Action)>();
        internal static string pendingLevel;
        internal static string loadedLevel = "";
        internal static int fixedSteps;

        public static bool quitRequested;

        public static void RegisterScene(string name, Action build) => scenes.Add((name, build));

        public static void Start(Assembly game)
        {
            var inits = game.GetTypes()
                .SelectMany(t => t.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(RuntimeInitializeOnLoadMethodAttribute)));
            foreach (var m in inits.ToArray()) m.Invoke(null, null);
            if (scenes.Count > 0) LoadScene(scenes[0].name);
        }

        // Empties the scene (objects marked DontDestroyOnLoad stay) and builds the named one.
        public static void LoadScene(string name)
        {
            int i = scenes.FindIndex(s => s.name == name);
            if (i < 0) { Debug.LogError("Level '" + name + "' couldn't be loaded because it has not been registered."); return; }
            foreach (var go in GameObject.Roots())
                if (!go.dontDestroyOnLoad) Object.DestroyNow(go);
            Compact();
            loadedLevel = name;
            scenes[i].build();
        }

        public static void Step()
        {
            Input.NextFrame();
            Time.frameCount++;
            Time.frameDelta = Time.frameLength * Time.timeScale;
            Time.timeDouble += Time.frameDelta;

            RunStarts();
            while (Time.fixedDeltaTime > 0 && Time.fixedTimeDouble + Time.fixedDeltaTime <= Time.timeDouble + 1e-7)
            {
                Time.fixedTimeDouble += Time.fixedDeltaTime;
                Time.inFixedStep = true;
                fixedSteps++;
                RunStarts();
                foreach (var mb in behaviours.ToArray()) if (Ready(mb)) mb.CallScript(mb.Methods.FixedUpdate);
                Physics.Simulate(Time.fixedDeltaTime);
                RunCoroutines(Coroutine.Phase.Fixed);
                Time.inFixedStep = false;
            }

            RunStarts();
            foreach (var mb in behaviours.ToArray()) if (Ready(mb)) mb.CallScript(mb.Methods.Update);
            RunStarts(); // as Unity, scripts made in Update start before the coroutines can call into them
            RunCoroutines(Coroutine.Phase.Frame);
            RunStarts();
            foreach (var mb in behaviours.ToArray()) if (Ready(mb)) mb.CallScript(mb.Methods.LateUpdate);
            RunCoroutines(Coroutine.Phase.EndOfFrame);

            var due = pendingDestroys.Where(d => d.due <= Time.timeDouble).ToArray();
            pendingDestroys.RemoveAll(d => d.due <= Time.timeDouble);
            foreach (var d in due) Object.DestroyNow(d.obj);
            if (pendingLevel != null)
            {
                string level = pendingLevel;
                pendingLevel = null;
                LoadScene(level);
            }
            Compact();
        }

        // Steps frames until that much game time has passed (frames still pass while the game is paused);
        // after each frame, the time passed so far goes to afterFrame.
        public static void RunFor(float seconds, Action<double> afterFrame = null)
        {
            double elapsed = 0;
            while (elapsed < seconds - 1e-6)
            {
                Step();
                elapsed += Time.timeScale > 0 ? Time.frameDelta : Time.frameLength;
                afterFrame?.Invoke(elapsed);
            }
        }

        public static void Reset()
        {
            foreach (var go in GameObject.Roots()) Object.DestroyNow(go);
            foreach (var go in gameObjects.ToArray()) Object.DestroyNow(go);
            gameObjects.Clear();
            components.Clear();
            behaviours.Clear();
            coroutines.Clear();
            pendingDestroys.Clear();
            scenes.Clear();
            pendingLevel = null;
            loadedLevel = "";
            fixedSteps = 0;
            quitRequested = false;
            Time.Reset();
            Input.ResetInputAxes();
            Random.seed = 0;
        }

        internal static void QueueDestroy(Object obj, float delay) => pendingDestroys.Add((obj, Time.timeDouble + Math.Max(0f, delay)));

        static bool Ready(MonoBehaviour mb) => mb.engineActive && mb.started && !mb.destroyed;

        static void RunStarts()
        {
            foreach (var mb in behaviours.ToArray())
                if (mb.engineActive && !mb.started && !mb.destroyed) mb.RunStart();
        }

        static void RunCoroutines(Coroutine.Phase phase)
        {
            foreach (var c in coroutines.ToArray())
            {
                if (!c.done && !Object.Alive(c.owner)) c.done = true;
                if (c.Ready(phase)) c.Advance();
            }
            coroutines.RemoveAll(c => c.done);
        }

        static void Compact()
        {
            gameObjects.RemoveAll(g => g.destroyed);
            components.RemoveAll(c => c.destroyed);
            behaviours.RemoveAll(b => b.destroyed);
        }
    }
}
