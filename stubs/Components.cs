// Stand-in for the UnityEngine components the game's scripts use: camera, canvases, sprites, UI
// graphics, particles, the animator and pointer clicks. Nothing is drawn: each keeps the state a
// player would see, for the host's `show`.
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine {
    public class Camera : Behaviour {
        public float orthographicSize = 5f;
        public float aspect = 16f / 9f;

        public static Camera main => SceneLoop.behaviours.OfType<Camera>().FirstOrDefault(c => c.enabled);

        /// <summary>Viewport (0..1) to world, for an orthographic camera looking down z.</summary>
        public Vector3 ViewportToWorldPoint(Vector3 p) {
            Vector3 at = transform.position;
            return new Vector3(at.x + (p.x * 2f - 1f) * orthographicSize * aspect, at.y + (p.y * 2f - 1f) * orthographicSize, at.z + p.z);
        }
    }

    public class Canvas : Behaviour {
        public int sortingOrder;
    }

    public class Texture2D : Object {
        public int width, height;
        public Texture2D(int width, int height) { this.width = width; this.height = height; }
    }

    public class Sprite : Object {
        public Texture2D texture;
    }

    public class SpriteRenderer : Component {
        public Sprite sprite;
        public bool enabled = true;
        public int sortingOrder;
    }

    public class ParticleSystem : Component {
        public bool isPlaying;
        public void Play() => isPlaying = true;
    }

    /// <summary>
    /// The clips are art that is not here. The scene states, as data, which method each clip calls
    /// on this object's scripts at its end and after how many seconds; playing a clip replaces the
    /// clip that was playing.
    /// </summary>
    public class Animator : Behaviour {
        /// <summary>Stand-in only: a state or trigger, with the integer parameter it needs (or null).</summary>
        public List<(string state, string parameter, int value, float seconds, string method)> clipEvents =
            new List<(string, string, int, float, string)>();
        [System.NonSerialized] readonly Dictionary<string, int> _integers = new Dictionary<string, int>();
        [System.NonSerialized] string _pendingMethod;
        [System.NonSerialized] float _pendingTime;

        public void SetInteger(string name, int value) => _integers[name] = value;
        public void SetTrigger(string name) => Play(name);

        public void Play(string stateName) {
            var clip = clipEvents.FirstOrDefault(e => e.state == stateName &&
                (e.parameter == null || _integers.GetValueOrDefault(e.parameter) == e.value));
            _pendingMethod = clip.method;
            _pendingTime = Time.time + clip.seconds;
        }

        void Update() {
            if (_pendingMethod != null && Time.time >= _pendingTime) {
                string method = _pendingMethod;
                _pendingMethod = null;
                foreach (MonoBehaviour script in gameObject.GetComponents<MonoBehaviour>()) SceneLoop.Call(script, method);
            }
        }
    }
}

namespace UnityEngine.UI {
    public class Graphic : Behaviour {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic {
        public Sprite sprite;
    }

    public class Text : Graphic {
        public string text = "";
    }
}

namespace UnityEngine.EventSystems {
    public class PointerEventData { }

    public interface IPointerClickHandler {
        void OnPointerClick(PointerEventData eventData);
    }
}
