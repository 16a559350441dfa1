// Stand-in for Rewired (a controller input library): one player whose buttons and axes the host
// sets. No controller is attached unless the host attaches one.
using System.Collections.Generic;

namespace Rewired
{
    public class Player
    {
        readonly Dictionary<string, float> now = new Dictionary<string, float>();
        readonly Dictionary<string, float> before = new Dictionary<string, float>();

        float Value(Dictionary<string, float> d, string action) { float v; return d.TryGetValue(action, out v) ? v : 0f; }

        public float GetAxis(string action) { return Value(now, action); }
        public bool GetButton(string action) { return Value(now, action) != 0f; }
        public bool GetButtonDown(string action) { return Value(now, action) != 0f && Value(before, action) == 0f; }
        public bool GetButtonUp(string action) { return Value(now, action) == 0f && Value(before, action) != 0f; }

        /// <summary>For the host: holds (value not 0) or releases a button or axis.</summary>
        public void Set(string action, float value) { now[action] = value; }

        internal void EndFrame()
        {
            before.Clear();
            foreach (KeyValuePair<string, float> p in now) before[p.Key] = p.Value;
        }
        internal void Clear() { now.Clear(); before.Clear(); }
    }

    public class PlayerHelper
    {
        internal readonly Player player = new Player();
        public Player GetPlayer(int id) { return player; }
    }

    public class ControllerHelper
    {
        public int joystickCount { get; internal set; }
    }

    public static class ReInput
    {
        public static readonly PlayerHelper players = new PlayerHelper();
        public static readonly ControllerHelper controllers = new ControllerHelper();
        public static bool isReady { get { return true; } }

        static ReInput() { UnityEngine.Engine.FrameEnded += () => players.player.EndFrame(); }

        /// <summary>For the host: plugs a controller in.</summary>
        public static void AttachController() { controllers.joystickCount = 1; }

        internal static void Reset() { controllers.joystickCount = 0; players.player.Clear(); }
    }
}
