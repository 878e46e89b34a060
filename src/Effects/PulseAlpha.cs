/*
 * Drives Target's alpha each frame as a sine of accumulated time, with Frequency scaling the time
 * step and Amplitude the peak; with Bounce the negative half is folded up by Abs.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DALTETEC.Photobomb.Effects
{
    public class PulseAlpha : MonoBehaviour
    {
        public Image Target;
        public float Frequency = 1.0f;
        public float Amplitude = 1.0f;
        public bool Bounce = false;

        private float _timer;

        void Awake()
        {
            _timer = 0.0f;
        }

        void Update()
        {
            _timer += Time.deltaTime * Frequency;
            float alpha = Mathf.Sin(_timer) * Amplitude;

            if (Bounce)
                alpha = Mathf.Abs(alpha);

            Target.color = new Color(Target.color.r, Target.color.g, Target.color.b, alpha);
        }
    }
}
