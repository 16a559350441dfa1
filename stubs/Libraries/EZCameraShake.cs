// Small working replacement of EZCameraShake: ShakeOnce starts a shake whose offset moves the
// camera for its fade-in and fade-out time, then the camera settles at its rest position.
using System.Collections.Generic;
using UnityEngine;

namespace EZCameraShake
{
    public class CameraShakeInstance
    {
        public float Magnitude, Roughness;
        public Vector3 PositionInfluence = new Vector3(0.15f, 0.15f, 0.15f);
        public Vector3 RotationInfluence = new Vector3(1f, 1f, 1f);
        internal float fadeIn, fadeOut, age;
        float tick;

        internal bool Done { get { return age >= fadeIn + fadeOut; } }

        internal float Amount()
        {
            if (age < fadeIn) return fadeIn > 0f ? age / fadeIn : 1f;
            return fadeOut > 0f ? Mathf.Clamp01(1f - (age - fadeIn) / fadeOut) : 0f;
        }

        /// <summary>A smooth wobble in -1..1 on each axis, faster with roughness.</summary>
        internal Vector3 Noise()
        {
            tick += Time.deltaTime * Roughness;
            // Sine waves here, where EZCameraShake draws Perlin noise.
            return new Vector3(Mathf.Sin(tick * 7.1f), Mathf.Sin(tick * 5.3f + 1f), Mathf.Sin(tick * 6.7f + 2f));
        }
    }

    public class CameraShaker : MonoBehaviour
    {
        public static CameraShaker Instance;
        public Vector3 RestPositionOffset;
        public Vector3 RestRotationOffset;
        readonly List<CameraShakeInstance> shakes = new List<CameraShakeInstance>();
        bool hasRest;

        void Awake() { Instance = this; }

        public CameraShakeInstance ShakeOnce(float magnitude, float roughness, float fadeInTime, float fadeOutTime)
        {
            // The rest pose is taken from the camera's own local pose at the first shake, and
            // Update moves nothing before that; in EZCameraShake the rest offsets start at zero
            // and are always applied.
            if (!hasRest)
            {
                RestPositionOffset = transform.localPosition;
                RestRotationOffset = transform.localEulerAngles;
                hasRest = true;
            }
            CameraShakeInstance s = new CameraShakeInstance { Magnitude = magnitude, Roughness = roughness, fadeIn = fadeInTime, fadeOut = fadeOutTime };
            shakes.Add(s);
            return s;
        }

        void Update()
        {
            if (!hasRest) return;
            Vector3 pos = Vector3.zero, rot = Vector3.zero;
            foreach (CameraShakeInstance s in shakes.ToArray())
            {
                s.age += Time.deltaTime;
                if (s.Done) { shakes.Remove(s); continue; }
                Vector3 n = s.Noise() * (s.Magnitude * s.Amount());
                pos += Vector3.Scale(n, s.PositionInfluence);
                rot += Vector3.Scale(n, s.RotationInfluence);
            }
            transform.localPosition = RestPositionOffset + pos;
            transform.localEulerAngles = RestRotationOffset + rot;
        }
    }
}
