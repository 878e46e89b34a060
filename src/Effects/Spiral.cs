/*
 * Spins the object's RectTransform about Z at Speed degrees per second, so 120 gives one full turn
 * every 3 seconds; the angle accumulates without wrapping.
 */
using UnityEngine;

namespace DALTETEC.Photobomb.Effects
{
    public class Spiral : MonoBehaviour
    {
        public float Speed = 120.0f;

        private RectTransform _rectTransform;
        private float _zRotation;

        void Awake()
        {
            _rectTransform = gameObject.GetComponent<RectTransform>();
        }

        void Update()
        {
            _zRotation -= Time.deltaTime * Speed;
            _rectTransform.localRotation = Quaternion.Euler(0, 0, _zRotation);
        }
    }
}
