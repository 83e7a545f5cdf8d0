// Stand-in for the FMOD Studio API (FMOD.Studio) and its Unity integration (FMODUnity): only what
// src/ calls. There is no sound: each call prints what changed. One Bus is kept a path, and every
// event instance is kept until it is released and stopped, so that a bus can stop the playing ones.
using System;
using System.Collections.Generic;
using System.Linq;
using FMOD.Studio;

namespace FMOD.Studio
{
    public enum STOP_MODE { ALLOWFADEOUT }

    public enum PLAYBACK_STATE { PLAYING, STOPPED }

    public class Bus
    {
        internal string path;

        public void setMute(bool mute) => Console.WriteLine($"FMOD: {path} {(mute ? "muted" : "unmuted")}");

        public void setPaused(bool paused) => Console.WriteLine($"FMOD: {path} {(paused ? "paused" : "resumed")}");

        public void stopAllEvents(STOP_MODE mode)
        {
            EventInstance[] playing = FMODUnity.RuntimeManager.instances.Where(e => e.state == PLAYBACK_STATE.PLAYING).ToArray();
            foreach (EventInstance e in playing) e.state = PLAYBACK_STATE.STOPPED;
            FMODUnity.RuntimeManager.instances.RemoveAll(e => e.released);
            Console.WriteLine($"FMOD: {path} stopped {playing.Length} playing events");
        }
    }

    public class EventInstance
    {
        internal string path;
        internal int number;
        internal PLAYBACK_STATE state = PLAYBACK_STATE.STOPPED;
        internal bool released;

        public void start()
        {
            state = PLAYBACK_STATE.PLAYING;
            Console.WriteLine($"FMOD: {path} instance #{number} started");
        }

        public void getPlaybackState(out PLAYBACK_STATE state) => state = this.state;

        // A released instance plays on and is freed once it stops.
        public void release()
        {
            released = true;
            if (state == PLAYBACK_STATE.STOPPED) FMODUnity.RuntimeManager.instances.Remove(this);
        }
    }
}

namespace FMODUnity
{
    [AttributeUsage(AttributeTargets.Field)]
    public class EventRefAttribute : Attribute { }

    public static class RuntimeManager
    {
        static readonly Dictionary<string, Bus> buses = new Dictionary<string, Bus>();
        internal static readonly List<EventInstance> instances = new List<EventInstance>();
        static int created;

        public static Bus GetBus(string path) =>
            buses.TryGetValue(path, out Bus bus) ? bus : buses[path] = new Bus { path = path };

        public static EventInstance CreateInstance(string path)
        {
            var instance = new EventInstance { path = path, number = ++created };
            instances.Add(instance);
            return instance;
        }
    }

    public class StudioEventEmitter : UnityEngine.MonoBehaviour
    {
        public void SetParameter(string name, float value) => Console.WriteLine($"FMOD: {this.name} parameter {name} = {value}");
    }
}
