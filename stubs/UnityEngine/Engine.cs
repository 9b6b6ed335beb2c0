// Stand-in for the Unity engine's player loop: the frame loop that a host steps (Start, FixedUpdate
// with 2D physics, Update, Invoke, coroutines, tweens, OnGUI, visibility, end-of-frame Destroy),
// and the loading of a scene built in code.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public static class Engine
    {
        /// <summary>
        /// Every frame lasts exactly 1/60 s; in Unity the frame time varies.
        /// </summary>
        public const float frameTime = 1f / 60f;
        public static List<GameObject> roots = new List<GameObject>();
        internal static List<Behaviour> behaviours = new List<Behaviour>();
        internal static List<Component> registered = new List<Component>();
        internal static List<Object> destroyQueue = new List<Object>();
        internal static bool loading;
        static float fixedTime;

        internal class Invocation
        {
            public string method;
            public float time;
            public float repeat;
        }

        internal class Routine
        {
            public IEnumerator body;
            public float resumeAt;
            public bool atEndOfFrame;
        }

        // Replaces whatever is loaded by the objects that _build creates; they wake up together.
        public static void Load(Action _build)
        {
            foreach (GameObject g in roots.ToList())
            {
                Object.DestroyImmediate(g);
            }
            roots.Clear();
            behaviours.Clear();
            registered.Clear();
            destroyQueue.Clear();
            DG.Tweening.DOTween.tweens.Clear();
            Physics2D.Reset();
            loading = true;
            try
            {
                _build();
            }
            finally
            {
                loading = false;
            }
            foreach (GameObject g in roots.ToList())
            {
                if (g.activeInHierarchy)
                {
                    g.Activate();
                }
            }
        }

        public static void Step()
        {
            Time.time += frameTime;
            fixedTime += frameTime;
            while (fixedTime >= Time.fixedDeltaTime - 1e-5f)
            {
                fixedTime -= Time.fixedDeltaTime;
                // Time.time keeps the frame's value during these steps; in Unity, Time.time
                // returns Time.fixedTime inside FixedUpdate.
                Time.deltaTime = Time.fixedDeltaTime;
                Send("FixedUpdate");
                Physics2D.Simulate(Time.fixedDeltaTime);
            }
            Time.deltaTime = frameTime;
            Lean.Touch.LeanTouch.RaiseFingers();
            // No LateUpdate is sent after Update, as Unity does.
            Send("Update");
            RunInvokes();
            RunRoutines(false);
            DG.Tweening.DOTween.Update(frameTime);
            // Sent once a frame; Unity calls OnGUI several times a frame, once for each GUI event.
            Send("OnGUI");
            foreach (SpriteRenderer r in Live<SpriteRenderer>())
            {
                r.CheckVisibility();
            }
            foreach (ParticleSystem p in Live<ParticleSystem>())
            {
                p.CheckStopped();
            }
            RunRoutines(true);
            while (destroyQueue.Count > 0)
            {
                Object o = destroyQueue[0];
                destroyQueue.RemoveAt(0);
                Object.DestroyImmediate(o);
            }
            Input.EndFrame();
            SceneManagement.SceneManager.EndFrame();
        }

        public static void Run(float _seconds)
        {
            for (int i = 0; i < Math.Round(_seconds / frameTime); i++)
            {
                Step();
            }
        }

        internal static IEnumerable<T> Live<T>() where T : Component
        {
            return registered.OfType<T>().Where(c => !c.destroyed && c.gameObject.activeInHierarchy).ToList();
        }

        static void Send(string _message)
        {
            foreach (MonoBehaviour b in behaviours.OfType<MonoBehaviour>().ToList())
            {
                if (!b.isActiveAndEnabled)
                {
                    continue;
                }
                if (!b.started)
                {
                    b.started = true;
                    b.SendMessage("Start");
                }
                if (b.isActiveAndEnabled)
                {
                    b.SendMessage(_message);
                }
            }
        }

        static void RunInvokes()
        {
            foreach (MonoBehaviour b in behaviours.OfType<MonoBehaviour>().ToList())
            {
                foreach (Invocation i in b.invokes.ToList())
                {
                    if (i.time > Time.time + 1e-4f || b.destroyed || !b.invokes.Contains(i))
                    {
                        continue;
                    }
                    if (i.repeat < 0)
                    {
                        b.invokes.Remove(i);
                    }
                    else
                    {
                        i.time += Math.Max(i.repeat, frameTime);
                    }
                    b.SendMessage(i.method);
                }
            }
        }

        static void RunRoutines(bool _endOfFrame)
        {
            foreach (MonoBehaviour b in behaviours.OfType<MonoBehaviour>().ToList())
            {
                foreach (Routine r in b.routines.ToList())
                {
                    if (r.atEndOfFrame == _endOfFrame && r.resumeAt <= Time.time + 1e-4f && b.isActiveAndEnabled && b.routines.Contains(r))
                    {
                        Advance(b, r);
                    }
                }
            }
        }

        internal static void Advance(MonoBehaviour _owner, Routine _routine)
        {
            if (!_routine.body.MoveNext())
            {
                _owner.routines.Remove(_routine);
                return;
            }
            object current = _routine.body.Current;
            _routine.atEndOfFrame = current is WaitForEndOfFrame;
            _routine.resumeAt = current is WaitForSeconds w ? Time.time + w.seconds : _routine.atEndOfFrame ? Time.time : Time.time + frameTime / 2;
        }
    }

    public static class Time
    {
        /// <summary>
        /// time and deltaTime are writable fields here; in Unity they are read-only.
        /// </summary>
        public static float time;
        public static float deltaTime = Engine.frameTime;
        public static float fixedDeltaTime = 0.02f;
    }
}
