// The host part of the Unity engine stand-in: what Unity's player does and scripts never call. The
// start and the tests step the frame loop through it, in Unity's order: Start, FixedUpdate (with the
// physics step), Update, invokes and coroutines, LateUpdate, the cameras' render messages (nothing is
// drawn), end of frame, then pending destroys.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class EngineHost
    {
        internal struct PendingInvoke
        {
            public MonoBehaviour Owner;
            public string Method;
            public float At;
            public float Repeat;
        }

        static readonly List<MonoBehaviour> s_Enabled = new List<MonoBehaviour>();
        static readonly List<MonoBehaviour> s_StartQueue = new List<MonoBehaviour>();
        internal static readonly List<Coroutine> s_Coroutines = new List<Coroutine>();
        internal static readonly List<PendingInvoke> s_Invokes = new List<PendingInvoke>();
        static readonly List<(Object obj, float at)> s_Destroys = new List<(Object, float)>();
        static float s_FixedAccumulator;

        // Other parts of the stand-in (physics) hook their per-step work here.
        internal static event Action FixedStep;

        // Raised at the end of each frame (animators step, input clears its one-frame states).
        internal static event Action FrameEnded;

        // The length of one simulated frame, in unscaled seconds.
        public static float FrameTime { get; set; } = 1f / 60f;

        // Every line that Debug writes, with its type, for the start and the tests to read.
        public static event Action<string, LogType> Logged;

        internal static void RaiseLogged(string message, LogType type) => Logged?.Invoke(message, type);

        // By reference: a script's own Equals (SpawnPoint's) is not the engine's.
        internal static void Register(MonoBehaviour behaviour)
        {
            if (!s_Enabled.Exists(b => ReferenceEquals(b, behaviour)))
            {
                s_Enabled.Add(behaviour);
            }
            if (!behaviour.m_Started && !s_StartQueue.Exists(b => ReferenceEquals(b, behaviour)))
            {
                s_StartQueue.Add(behaviour);
            }
        }

        internal static void Unregister(MonoBehaviour behaviour)
        {
            s_Enabled.RemoveAll(b => ReferenceEquals(b, behaviour));
        }

        internal static void AddInvoke(MonoBehaviour owner, string method, float time, float repeat)
        {
            s_Invokes.Add(new PendingInvoke { Owner = owner, Method = method, At = Time.time + time, Repeat = repeat });
        }

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            s_Destroys.Add((obj, Time.time + delay));
        }

        // A prefab: an asset GameObject outside every scene, whose scripts don't run; Instantiate makes
        // live copies of it, as it does of the prefabs that a scene's fields point at.
        public static GameObject CreatePrefab(string name)
        {
            return new GameObject(name, true, true) { m_IsAsset = true };
        }

        // Activates inactive root objects as Unity activates a loaded scene's objects: all of them are active
        // before the first one wakes, so that each finds the others in its Awake and OnEnable.
        public static void ActivateTogether(params GameObject[] roots)
        {
            foreach (GameObject root in roots)
            {
                root.m_ActiveSelf = true;
            }
            foreach (GameObject root in roots)
            {
                root.Activate();
            }
        }

        // Steps the frame loop the given number of frames.
        public static void Step(int frames = 1)
        {
            for (int i = 0; i < frames; i++)
            {
                StepFrame();
            }
        }

        // Steps frames until the given simulated seconds have passed, in unscaled time, as a player waits
        // (while the game is paused its time stands still).
        public static void Run(float seconds)
        {
            float end = Time.unscaledTime + seconds;
            while (Time.unscaledTime < end)
            {
                StepFrame();
            }
        }

        static void StepFrame()
        {
            Time.BeginFrame(FrameTime);
            RunStarts();
            s_FixedAccumulator += Time.deltaTime;
            while (s_FixedAccumulator >= Time.fixedDeltaTime && Time.fixedDeltaTime > 0f)
            {
                s_FixedAccumulator -= Time.fixedDeltaTime;
                Time.inFixedTimeStep = true;
                Time.fixedTime += Time.fixedDeltaTime;
                CallAll("FixedUpdate");
                FixedStep?.Invoke();
                ResumeCoroutines(ResumePhase.FixedUpdate);
                Time.inFixedTimeStep = false;
            }
            RunStarts();
            CallAll("Update");
            RunInvokes();
            ResumeCoroutines(ResumePhase.Update);
            CallAll("LateUpdate");
            Render();
            ResumeCoroutines(ResumePhase.EndOfFrame);
            // Pending destroys run here, after the render messages and end-of-frame coroutines.
            // Unity carries out a delayed Destroy before rendering.
            RunDestroys();
            FrameEnded?.Invoke();
        }

        static void RunStarts()
        {
            while (s_StartQueue.Count > 0)
            {
                List<MonoBehaviour> queue = s_StartQueue.ToList();
                s_StartQueue.Clear();
                foreach (MonoBehaviour mb in queue)
                {
                    if (mb != null && !mb.m_Started && mb.isActiveAndEnabled)
                    {
                        mb.m_Started = true;
                        mb.Call("Start");
                    }
                }
            }
        }

        static void CallAll(string message)
        {
            foreach (MonoBehaviour mb in s_Enabled.ToList())
            {
                if (mb != null && mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.Call(message);
                }
            }
        }

        // Each enabled camera, by depth, sends its scripts the messages of its render, which draws nothing.
        static void Render()
        {
            foreach (Camera camera in Camera.allCameras.Where(c => c.isActiveAndEnabled))
            {
                RenderTexture source = RenderTexture.GetTemporary(camera.scaledPixelWidth, camera.scaledPixelHeight, 24);
                CallOn(camera, "OnPreRender");
                CallOn(camera, "OnPostRender");
                // Every script gets the same untouched source and the camera's target texture.
                // Unity chains image effects, each one reading the previous one's output.
                CallOn(camera, "OnRenderImage", source, camera.targetTexture);
                RenderTexture.ReleaseTemporary(source);
            }
        }

        static void CallOn(Camera camera, string message, params object[] args)
        {
            foreach (MonoBehaviour mb in camera.GetComponents<MonoBehaviour>())
            {
                if (mb.m_Started && mb.isActiveAndEnabled)
                {
                    mb.Call(message, args);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (PendingInvoke invoke in s_Invokes.ToList())
            {
                if (invoke.At > Time.time)
                {
                    continue;
                }
                s_Invokes.Remove(invoke);
                if (invoke.Owner == null)
                {
                    continue;
                }
                if (invoke.Repeat >= 0f)
                {
                    s_Invokes.Add(new PendingInvoke { Owner = invoke.Owner, Method = invoke.Method, At = invoke.At + Math.Max(invoke.Repeat, 0.0001f), Repeat = invoke.Repeat });
                }
                // CallMessage also accepts a one-parameter method and passes it null. Unity
                // invokes only parameterless methods and logs this error for the others.
                if (invoke.Owner.gameObject.activeInHierarchy && !invoke.Owner.CallMessage(invoke.Method, null))
                {
                    Debug.LogError($"Trying to Invoke method: {invoke.Owner.GetType().Name}.{invoke.Method} couldn't be called.");
                }
            }
        }

        static void ResumeCoroutines(ResumePhase phase)
        {
            foreach (Coroutine c in s_Coroutines.ToList())
            {
                if (c.Ready(phase))
                {
                    c.Advance();
                }
            }
            s_Coroutines.RemoveAll(c => c.m_Finished);
        }

        static void RunDestroys()
        {
            foreach (var (obj, at) in s_Destroys.ToList())
            {
                if (at <= Time.time)
                {
                    s_Destroys.Remove((obj, at));
                    if (obj != null)
                    {
                        obj.DestroyNow();
                    }
                }
            }
        }

        // Destroys every object in every scene, clears the loop's queues and sets time back to zero:
        // a fresh player, for the start and for each test.
        public static void Reset()
        {
            // What the destroyed objects' OnDisable/OnDestroy create (a singleton's Instance) goes too.
            for (int pass = 0; pass < 8 && SceneManagement.SceneManager.AllRoots().Any(); pass++)
            {
                foreach (GameObject root in SceneManagement.SceneManager.AllRoots().ToList())
                {
                    root.DestroyNow();
                }
            }
            foreach (ScriptableObject so in ScriptableObject.s_Live.ToList())
            {
                so.DestroyNow();
            }
            ScriptableObject.s_Live.Clear();
            s_Enabled.Clear();
            s_StartQueue.Clear();
            s_Coroutines.Clear();
            s_Invokes.Clear();
            s_Destroys.Clear();
            s_FixedAccumulator = 0f;
            Time.ResetClock();
            SceneManagement.SceneManager.ResetScenes();
            Reseted?.Invoke();
        }

        // Other parts of the stand-in (physics, input) clear their own state here.
        internal static event Action Reseted;
    }
}
