// Stand-in for Unity's sound and animation: AudioSource plays nothing but keeps its clip, volume
// and isPlaying for the clip's length; Animation plays clips of a given length and, as Unity's
// animation events do, sends each clip's end events when it ends.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class AudioClip : Object
    {
        public float length = 1f;
    }

    public class AudioListener : Behaviour
    {
    }

    public enum AudioRolloffMode
    {
        Logarithmic,
        Linear,
        Custom
    }

    public class AudioSource : Behaviour
    {
        private float endsAt = -1f;

        public AudioRolloffMode rolloffMode;
        public AudioClip clip;
        public float volume = 1f;
        public bool loop;

        public bool isPlaying
        {
            get { return endsAt >= 0f && (loop || Time.time < endsAt); }
        }

        public void Play()
        {
            endsAt = clip != null ? Time.time + clip.length : -1f;
        }

        public void Stop()
        {
            endsAt = -1f;
        }

        /// <summary>
        /// Does nothing here, unlike Unity, which plays the clip once on this source alongside
        /// whatever it is already playing.
        /// </summary>
        public void PlayOneShot(AudioClip oneShot)
        {
        }
    }

    public enum WrapMode
    {
        Default = 0,
        Once = 1,
        Clamp = 1,
        Loop = 2,
        PingPong = 4,
        ClampForever = 8
    }

    public sealed class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class AnimationClip : Object
    {
        public float length = 1f;
        public WrapMode wrapMode;
        public readonly List<AnimationEvent> events = new List<AnimationEvent>();

        public void AddEvent(AnimationEvent evt)
        {
            events.Add(evt);
        }
    }

    [Serializable]
    public class AnimationState
    {
        internal AnimationClip clipValue;

        public string name;
        public float time;
        public float speed = 1f;
        public bool enabled;
        public WrapMode wrapMode;

        private AnimationState()
        {
        }

        internal AnimationState(string name, AnimationClip clip)
        {
            this.name = name;
            clipValue = clip;
            wrapMode = clip.wrapMode;
        }

        public AnimationClip clip
        {
            get { return clipValue; }
        }

        public float length
        {
            get { return clipValue.length; }
        }
    }

    public class Animation : Behaviour, IEnumerable
    {
        /// <summary>Instantiate gives a copy its own states (clips, times, speeds and whether
        /// they play).</summary>
        private List<AnimationState> states = new List<AnimationState>();

        public AnimationClip clip;
        public WrapMode wrapMode;

        public AnimationState this[string name]
        {
            get { return states.Find(s => s.name == name); }
        }

        public void AddClip(AnimationClip clip, string newName)
        {
            states.RemoveAll(s => s.name == newName);
            states.Add(new AnimationState(newName, clip));
            if (this.clip == null)
                this.clip = clip;
        }

        public int GetClipCount()
        {
            return states.Count;
        }

        public IEnumerator GetEnumerator()
        {
            return states.ToArray().GetEnumerator();
        }

        public bool isPlaying
        {
            get { return states.Exists(s => s.enabled); }
        }

        public bool Play()
        {
            return clip != null && Play(clip.name);
        }

        /// <summary>Stops the other clips: all states are on one layer.</summary>
        public bool Play(string animation)
        {
            AnimationState s = this[animation];
            if (s == null)
                return false;
            foreach (AnimationState other in states)
                if (other != s)
                    other.enabled = false;
            if (!s.enabled)
                s.time = s.speed < 0f ? s.length : 0f;
            s.enabled = true;
            return true;
        }

        /// <summary>
        /// fadeLength is ignored: the clip starts at once and the other clips stop at once, unlike
        /// Unity, which fades this clip in and the others out over fadeLength seconds.
        /// </summary>
        public void CrossFade(string animation, float fadeLength)
        {
            Play(animation);
        }

        public void Blend(string animation)
        {
            Blend(animation, 1f);
        }

        public void Blend(string animation, float targetWeight)
        {
            AnimationState s = this[animation];
            if (s == null)
                return;
            if (!s.enabled)
                s.time = 0f;
            s.enabled = true;
        }

        public void Stop()
        {
            foreach (AnimationState s in states)
                s.enabled = false;
        }

        public void Stop(string name)
        {
            AnimationState s = this[name];
            if (s != null)
                s.enabled = false;
        }

        public void Rewind()
        {
            foreach (AnimationState s in states)
                s.time = 0f;
        }

        /// <summary>Advances the playing clips by one frame and sends the events passed.</summary>
        internal void Tick()
        {
            foreach (AnimationState s in states.ToArray())
            {
                if (!s.enabled)
                    continue;
                float from = s.time;
                s.time += Time.deltaTime * s.speed;
                WrapMode mode = s.wrapMode != WrapMode.Default ? s.wrapMode : wrapMode;
                bool ended = s.speed >= 0f ? s.time >= s.length : s.time <= 0f;
                foreach (AnimationEvent e in s.clip.events)
                {
                    bool passed = s.speed >= 0f ? e.time > from && e.time <= s.time || (from == 0f && e.time == 0f) : e.time < from && e.time >= s.time;
                    if (passed || (ended && e.time >= s.length && s.speed >= 0f && from < e.time))
                        gameObject.SendMessage(e.functionName, null, SendMessageOptions.DontRequireReceiver);
                }
                if (!ended)
                    continue;
                if (mode == WrapMode.Loop)
                {
                    s.time = s.speed >= 0f ? s.time - s.length : s.time + s.length;
                }
                else if (mode == WrapMode.ClampForever)
                {
                    s.time = s.speed >= 0f ? s.length : 0f;
                }
                else
                {
                    // PingPong ends up here and stops like Once, unlike Unity, which plays such a
                    // clip back and forth.
                    s.time = s.speed >= 0f ? s.length : 0f;
                    s.enabled = false;
                }
            }
        }
    }

    [Serializable]
    public struct Keyframe
    {
        public float time;
        public float value;

        public Keyframe(float time, float value)
        {
            this.time = time;
            this.value = value;
        }
    }

    /// <summary>Evaluated by straight lines between its keys.</summary>
    [Serializable]
    public class AnimationCurve
    {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] keys)
        {
            this.keys = keys;
        }

        public int length
        {
            get { return keys.Length; }
        }

        /// <summary>
        /// Unity's curves interpolate with each key's tangents, so between keys these values match
        /// Unity's only where Unity's segment is also a straight line.
        /// </summary>
        public float Evaluate(float time)
        {
            if (keys == null || keys.Length == 0)
                return 0f;
            if (time <= keys[0].time)
                return keys[0].value;
            for (int i = 1; i < keys.Length; i++)
            {
                if (time <= keys[i].time)
                {
                    Keyframe a = keys[i - 1], b = keys[i];
                    return Mathf.Lerp(a.value, b.value, (time - a.time) / Mathf.Max(b.time - a.time, 1e-6f));
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
