// Stand-in for Unity's coroutines and yield instructions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public class YieldInstruction { }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour owner;
        internal IEnumerator root;
        internal string method;
        internal readonly Stack<IEnumerator> stack = new Stack<IEnumerator>();
        internal object waiting;
        internal bool done;
        internal int stepped_frame = -1;
    }

    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float seconds;
        internal float until = -1;
        public WaitForSeconds(float seconds) { this.seconds = seconds; }
    }

    public sealed class WaitForEndOfFrame : YieldInstruction { }

    public abstract class CustomYieldInstruction : IEnumerator
    {
        public abstract bool keepWaiting { get; }
        public object Current { get { return null; } }
        public bool MoveNext() { return keepWaiting; }
        public virtual void Reset() { }
    }

    public class WaitForSecondsRealtime : CustomYieldInstruction
    {
        float until = -1;
        public float waitTime { get; set; }
        public WaitForSecondsRealtime(float time) { waitTime = time; }
        public override bool keepWaiting
        {
            get
            {
                if (until < 0) until = Time.realtimeSinceStartup + waitTime;
                if (Time.realtimeSinceStartup < until) return true;
                until = -1;
                return false;
            }
        }
    }

    public sealed class WaitUntil : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitUntil(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return !predicate(); } }
    }

    public sealed class WaitWhile : CustomYieldInstruction
    {
        readonly Func<bool> predicate;
        public WaitWhile(Func<bool> predicate) { this.predicate = predicate; }
        public override bool keepWaiting { get { return predicate(); } }
    }

    public class AsyncOperation : YieldInstruction
    {
        internal volatile bool is_done;
        public bool isDone { get { return is_done; } }
        /// <summary>
        /// Progress is only ever 0 or 1 in this stub and jumps when Finish runs, whereas Unity
        /// reports fractional progress while the operation is under way.
        /// </summary>
        public float progress { get { return is_done ? 1f : 0f; } }
        /// <summary>
        /// A handler added after Finish has run is never called here, whereas Unity calls at once a
        /// handler that is registered on an operation that has already completed.
        /// </summary>
        public event Action<AsyncOperation> completed;
        internal void Finish() { is_done = true; completed?.Invoke(this); }
    }

    internal static partial class Runtime
    {
        static readonly List<Coroutine> coroutines = new List<Coroutine>();

        internal static Coroutine StartCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            if (routine == null) throw new NullReferenceException("routine is null");
            if (!owner.gameObject.activeInHierarchy)
            {
                Debug.LogError("Coroutine couldn't be started because the the game object '" + owner.name + "' is inactive!");
                return null;
            }
            var co = new Coroutine { owner = owner, root = routine };
            co.stack.Push(routine);
            coroutines.Add(co);
            Step(co, false, true);
            return co;
        }

        internal static void StopCoroutine(MonoBehaviour owner, Coroutine co)
        {
            if (co == null) return;
            co.done = true;
            coroutines.Remove(co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, IEnumerator routine)
        {
            foreach (var co in coroutines.Where(c => ReferenceEquals(c.owner, owner) && ReferenceEquals(c.root, routine)).ToList())
                StopCoroutine(owner, co);
        }

        internal static void StopCoroutine(MonoBehaviour owner, string methodName)
        {
            foreach (var co in coroutines.Where(c => ReferenceEquals(c.owner, owner) && c.method == methodName).ToList())
                StopCoroutine(owner, co);
        }

        internal static void StopAllCoroutines(MonoBehaviour owner)
        {
            foreach (var co in coroutines.Where(c => ReferenceEquals(c.owner, owner)).ToList())
                StopCoroutine(owner, co);
        }

        static void StepCoroutines(bool end_of_frame)
        {
            foreach (var co in coroutines.ToList())
            {
                if (co.done) continue;
                if (!co.owner || !co.owner.gameObject.activeInHierarchy) { StopCoroutine(co.owner, co); continue; }
                Step(co, end_of_frame, false);
            }
        }

        static bool Ready(Coroutine co, bool end_of_frame, bool first)
        {
            if (first) return true;
            object w = co.waiting;
            switch (w)
            {
                case null: return co.stepped_frame != Time.frameCount;
                case WaitForEndOfFrame _: return end_of_frame;
                case WaitForSeconds s:
                    if (s.until < 0) s.until = Time.time + s.seconds;
                    return Time.time >= s.until && co.stepped_frame != Time.frameCount;
                case AsyncOperation op: return op.isDone;
                case Coroutine other: return other.done;
                default: return co.stepped_frame != Time.frameCount;
            }
        }

        static void Step(Coroutine co, bool end_of_frame, bool first)
        {
            if (!Ready(co, end_of_frame, first)) return;
            if (co.waiting is WaitForSeconds ws) ws.until = -1;
            co.waiting = null;
            co.stepped_frame = Time.frameCount;
            while (!co.done)
            {
                IEnumerator top = co.stack.Peek();
                bool more;
                try { more = top.MoveNext(); }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    co.done = true;
                    coroutines.Remove(co);
                    return;
                }
                if (!more)
                {
                    co.stack.Pop();
                    if (co.stack.Count == 0) { co.done = true; coroutines.Remove(co); return; }
                    continue;
                }
                object cur = top.Current;
                if (top is CustomYieldInstruction) { co.waiting = null; return; }
                if (cur is IEnumerator nested) { co.stack.Push(nested); continue; }
                co.waiting = cur;
                if (cur is WaitForSeconds s) s.until = Time.time + s.seconds;
                if (cur is Coroutine c2 && c2.done) continue;
                if (cur is AsyncOperation op && op.isDone) { co.waiting = null; return; }
                return;
            }
        }
    }
}
