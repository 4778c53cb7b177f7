// Stand-in for UnityEngine.Resources and AsyncOperation (Unity engine): there is no asset database,
// so the host registers the assets under their paths; operations complete on the frame loop.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Resources
    {
        static readonly Dictionary<string, Object> s_Assets = new Dictionary<string, Object>();

        // Host part: the asset that loading this path (or an address, for Addressables) gives.
        public static void Register(string path, Object asset) => s_Assets[Normalize(path)] = asset;

        static string Normalize(string path) => (path ?? "").Replace('\\', '/').Trim('/');

        internal static Object Find(string path, Type type) => s_Assets.TryGetValue(Normalize(path), out Object asset) && asset != null && type.IsInstanceOfType(asset) ? asset : null;

        public static T[] LoadAll<T>(string path) where T : Object
        {
            string folder = Normalize(path);
            return s_Assets.Where(p => (folder.Length == 0 || p.Key == folder || p.Key.StartsWith(folder + "/")) && p.Value != null)
                .Select(p => p.Value).OfType<T>().ToArray();
        }

        public static Object[] FindObjectsOfTypeAll(Type type) => Object.FindObjectsOfType(type, true)
            .Concat(s_Assets.Values.Where(a => a != null && type.IsInstanceOfType(a))).Distinct().ToArray();

        public static T[] FindObjectsOfTypeAll<T>() where T : Object => FindObjectsOfTypeAll(typeof(T)).Cast<T>().ToArray();
    }

    public class AsyncOperation : YieldInstruction
    {
        static readonly List<(AsyncOperation op, int frame, Action run)> s_Pending = new List<(AsyncOperation, int, Action)>();

        static AsyncOperation()
        {
            EngineHost.FrameEnded += () =>
            {
                foreach (var pending in s_Pending.ToList())
                {
                    if (pending.frame < Time.frameCount && pending.op.allowSceneActivation)
                    {
                        s_Pending.Remove(pending);
                        pending.run?.Invoke();
                        pending.op.Complete();
                    }
                }
            };
            EngineHost.Reseted += () => s_Pending.Clear();
        }

        public bool isDone { get; private set; }

        public float progress => isDone ? 1f : 0.9f;

        public bool allowSceneActivation { get; set; } = true;

        internal override bool KeepWaiting => !isDone;

        // Runs the work at the end of the next frame (once activation is allowed), then completes.
        internal static AsyncOperation Schedule(Action run) => Schedule(new AsyncOperation(), run);

        internal static T Schedule<T>(T op, Action run) where T : AsyncOperation
        {
            s_Pending.Add((op, Time.frameCount, run));
            return op;
        }

        void Complete()
        {
            isDone = true;
        }
    }
}
