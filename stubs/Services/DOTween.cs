// Stand-in for the DOTween library (DG.Tweening): tweens that the frame loop advances, with ease,
// delay, loops (-1 for ever, Yoyo), OnComplete once at the end, ids, sequences, Catmull-Rom paths,
// and kill/pause/play by target or id. A tween whose target is destroyed stops.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace DG.Tweening
{
    public enum Ease { Unset, Linear, InQuad, OutQuad, InOutQuad, OutBack, InBack }
    public enum LoopType { Restart, Yoyo }
    public enum PathType { Linear, CatmullRom }
    public enum PathMode { Full3D }

    public delegate T DOGetter<out T>();
    public delegate void DOSetter<in T>(T _value);

    public class Tween
    {
        public object target;
        public object id;
        internal float duration, delay, elapsed;
        internal int loops = 1;
        internal LoopType loopType;
        internal Ease ease = Ease.OutQuad;
        internal Action onComplete, startup;
        internal Action<float> apply;
        internal bool isPlaying = true, started, killed, closed;

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : delay + duration * loops;

        // Puts the tween at _time from its creation; true once it has ended.
        internal bool Goto(float _time)
        {
            elapsed = _time;
            if (_time < delay)
            {
                return false;
            }
            if (!started)
            {
                started = true;
                startup?.Invoke();
            }
            float t = _time - delay;
            bool done = loops >= 0 && t >= duration * loops;
            float local = 1;
            if (done)
            {
                local = loopType == LoopType.Yoyo && loops % 2 == 0 ? 0 : 1;
            }
            else if (duration > 0)
            {
                int loop = (int)(t / duration);
                local = (t - loop * duration) / duration;
                if (loopType == LoopType.Yoyo && loop % 2 == 1)
                {
                    local = 1 - local;
                }
            }
            apply(Eased(local));
            return done;
        }

        float Eased(float _t)
        {
            const float c1 = 1.70158f, c3 = c1 + 1;
            switch (ease)
            {
                case Ease.InQuad: return _t * _t;
                case Ease.OutQuad: return 1 - (1 - _t) * (1 - _t);
                case Ease.InOutQuad: return _t < 0.5f ? 2 * _t * _t : 1 - 2 * (1 - _t) * (1 - _t);
                case Ease.OutBack: return 1 + c3 * (_t - 1) * (_t - 1) * (_t - 1) + c1 * (_t - 1) * (_t - 1);
                case Ease.InBack: return c3 * _t * _t * _t - c1 * _t * _t;
                default: return _t;
            }
        }

        public void Kill(bool _complete = false)
        {
            if (killed)
            {
                return;
            }
            killed = true;
            if (_complete && loops >= 0)
            {
                Goto(FullDuration);
                onComplete?.Invoke();
            }
        }

        public void Play() => isPlaying = true;
    }

    public class Tweener : Tween { }

    public class Sequence : Tween
    {
        List<(Tween tween, float offset)> children = new List<(Tween, float)>();

        public Sequence()
        {
            ease = Ease.Linear;
            apply = e =>
            {
                foreach ((Tween child, float offset) in children)
                {
                    child.Goto(Math.Max(0, Math.Min(e * duration - offset, child.FullDuration)));
                }
            };
        }

        public Sequence Append(Tween _tween)
        {
            DOTween.tweens.Remove(_tween);
            children.Add((_tween, duration));
            duration += _tween.FullDuration;
            return this;
        }
    }

    public static class DOTween
    {
        public static List<Tween> tweens = new List<Tween>();

        internal static T Add<T>(T _tween) where T : Tween
        {
            tweens.Add(_tween);
            return _tween;
        }

        public static Sequence Sequence() => Add(new Sequence());

        public static Tweener To(DOGetter<Vector2> _getter, DOSetter<Vector2> _setter, Vector2 _end, float _duration)
        {
            return Vector(null, _duration, () => _getter(), v => _setter(v), _end);
        }

        internal static Tweener Vector(object _target, float _duration, Func<Vector3> _get, Action<Vector3> _set, Vector3 _end)
        {
            Vector3 from = default;
            return Add(new Tweener { target = _target, duration = _duration, startup = () => from = _get(), apply = e => _set(Vector3.Lerp(from, _end, e)) });
        }

        internal static Tweener Float(object _target, float _duration, Func<float> _get, Action<float> _set, float _end)
        {
            float from = 0;
            return Add(new Tweener { target = _target, duration = _duration, startup = () => from = _get(), apply = e => _set(from + (_end - from) * e) });
        }

        /// <summary>
        /// Returns nothing; DOTween.Kill returns the number of tweens it killed.
        /// </summary>
        public static void Kill(object _id, bool _complete = false) => Where(t => Equals(t.id, _id), t => t.Kill(_complete));

        internal static void Where(Func<Tween, bool> _match, Action<Tween> _action)
        {
            foreach (Tween t in tweens.Where(_match).ToList())
            {
                _action(t);
            }
        }

        public static void Update(float _deltaTime)
        {
            foreach (Tween t in tweens.ToList())
            {
                if (t.killed || (t.target is UnityEngine.Object o && !o))
                {
                    tweens.Remove(t);
                }
                else if (t.isPlaying && t.Goto(t.elapsed + _deltaTime))
                {
                    tweens.Remove(t);
                    t.killed = true;
                    t.onComplete?.Invoke();
                }
            }
        }
    }

    public static class TweenSettingsExtensions
    {
        public static T SetEase<T>(this T _t, Ease _ease) where T : Tween { _t.ease = _ease; return _t; }
        public static T SetDelay<T>(this T _t, float _delay) where T : Tween { _t.delay = _delay; return _t; }
        public static T SetId<T>(this T _t, object _id) where T : Tween { _t.id = _id; return _t; }
        public static T SetOptions<T>(this T _t, bool _closePath) where T : Tween { _t.closed = _closePath; return _t; }
        public static T OnComplete<T>(this T _t, Action _action) where T : Tween { _t.onComplete = _action; return _t; }

        public static T SetLoops<T>(this T _t, int _loops, LoopType _loopType = LoopType.Restart) where T : Tween
        {
            _t.loops = _loops;
            _t.loopType = _loopType;
            return _t;
        }
    }

    public static class ShortcutExtensions
    {
        /// <summary>
        /// _snapping is ignored here and in DOAnchorPosX and DOAnchorPosY; DOTween rounds the
        /// values to whole numbers when it is true.
        /// </summary>
        public static Tweener DOMove(this Transform _t, Vector3 _end, float _duration, bool _snapping = false) => DOTween.Vector(_t, _duration, () => _t.position, v => _t.position = v, _end);
        public static Tweener DOMoveY(this Transform _t, float _end, float _duration) => DOTween.Float(_t, _duration, () => _t.position.y, y => _t.position = new Vector3(_t.position.x, y, _t.position.z), _end);
        public static Tweener DOLocalMoveY(this Transform _t, float _end, float _duration) => DOTween.Float(_t, _duration, () => _t.localPosition.y, y => _t.localPosition = new Vector3(_t.localPosition.x, y, _t.localPosition.z), _end);
        public static Tweener DOScale(this Transform _t, Vector3 _end, float _duration) => DOTween.Vector(_t, _duration, () => _t.localScale, v => _t.localScale = v, _end);
        public static Tweener DOScale(this Transform _t, float _end, float _duration) => _t.DOScale(new Vector3(_end, _end, _end), _duration);
        public static Tweener DOFade(this CanvasGroup _g, float _end, float _duration) => DOTween.Float(_g, _duration, () => _g.alpha, a => _g.alpha = a, _end);
        public static Tweener DOAnchorPosX(this RectTransform _t, float _end, float _duration, bool _snapping = false) => DOTween.Float(_t, _duration, () => _t.anchoredPosition.x, x => _t.anchoredPosition = new Vector2(x, _t.anchoredPosition.y), _end);
        public static Tweener DOAnchorPosY(this RectTransform _t, float _end, float _duration, bool _snapping = false) => DOTween.Float(_t, _duration, () => _t.anchoredPosition.y, y => _t.anchoredPosition = new Vector2(_t.anchoredPosition.x, y), _end);

        /// <summary>
        /// _randomness is ignored, and the scale swings on all axes together as a sine wave times
        /// _strength; DOTween shakes by random offsets of _strength, with their direction varied by
        /// _randomness.
        /// </summary>
        public static Tweener DOShakeScale(this Transform _t, float _duration, float _strength, int _vibrato, float _randomness, bool _fadeOut)
        {
            Vector3 from = default;
            return DOTween.Add(new Tweener
            {
                target = _t, duration = _duration, ease = Ease.Linear, startup = () => from = _t.localScale,
                apply = e => _t.localScale = from * (1 + (e >= 1 ? 0 : _strength * (_fadeOut ? 1 - e : 1) * Mathf.Sin(e * _vibrato * 2 * (float)Math.PI)))
            });
        }

        // A Catmull-Rom curve from the current position through the waypoints (back to the start
        // when SetOptions closes it), one equal share of the time for each segment.
        public static Tweener DOPath(this Transform _t, Vector3[] _path, float _duration, PathType _pathType, PathMode _pathMode, int _resolution, Color _gizmoColor)
        {
            var points = new List<Vector3>();
            var tween = new Tweener { target = _t, duration = _duration };
            tween.startup = () =>
            {
                points.Add(_t.position);
                points.AddRange(_path);
                if (tween.closed)
                {
                    points.Add(_t.position);
                }
            };
            // _pathType, _pathMode, _resolution and _gizmoColor are ignored: a Linear path still
            // curves, where DOTween moves in straight lines between the waypoints. DOTween also
            // divides the time by segment length to keep an even speed.
            tween.apply = e =>
            {
                int segments = points.Count - 1;
                float s = Mathf.Clamp01(e) * segments;
                int i = Math.Min((int)s, segments - 1);
                Vector3 p1 = points[i], p2 = points[i + 1];
                Vector3 p0 = i > 0 ? points[i - 1] : tween.closed ? points[segments - 1] : p1;
                Vector3 p3 = i + 2 <= segments ? points[i + 2] : tween.closed ? points[1] : p2;
                float u = s - i;
                _t.position = 0.5f * (2 * p1 + (p2 - p0) * u + (2 * p0 - 5 * p1 + 4 * p2 - p3) * (u * u) + (3 * p1 - p0 - 3 * p2 + p3) * (u * u * u));
            };
            return DOTween.Add(tween);
        }

        /// <summary>
        /// These return nothing; DOTween's DOKill, DOPause and DOPlay return how many tweens they
        /// affected.
        /// </summary>
        public static void DOKill(this Transform _t, bool _complete = false) => DOTween.Where(t => t.target == (object)_t, t => t.Kill(_complete));
        public static void DOPause(this Transform _t) => DOTween.Where(t => t.target == (object)_t, t => t.isPlaying = false);
        public static void DOPlay(this Transform _t) => DOTween.Where(t => t.target == (object)_t, t => t.isPlaying = true);
    }
}
