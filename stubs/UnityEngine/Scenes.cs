// Stand-in for UnityEngine.SceneManagement: the host registers a builder for each scene name;
// LoadScene replaces the current scene at the end of the frame, LoadSceneAsync over a few frames.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AsyncOperation
    {
        public float progress;
        public bool isDone;
        internal string scene;
    }
}

namespace UnityEngine.SceneManagement
{
    public static class SceneManager
    {
        public static Dictionary<string, Action> scenes = new Dictionary<string, Action>();
        public static string activeScene;
        static AsyncOperation pending;
        static string next;

        public static void LoadScene(string _name) => next = _name;

        public static AsyncOperation LoadSceneAsync(string _name)
        {
            pending = new AsyncOperation { scene = _name };
            return pending;
        }

        // Loading takes ten frames; progress stops at 0.9 until the scene is switched, as Unity's does.
        internal static void EndFrame()
        {
            if (pending != null)
            {
                pending.progress = Math.Min(0.9f, pending.progress + 0.09f);
                if (pending.progress >= 0.9f)
                {
                    pending.progress = 1;
                    pending.isDone = true;
                    next = pending.scene;
                    pending = null;
                }
            }
            if (next != null)
            {
                activeScene = next;
                next = null;
                Engine.Load(scenes[activeScene]);
            }
        }
    }
}
