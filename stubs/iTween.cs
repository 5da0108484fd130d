// Replacement for the iTween tween library, which no registry serves: real tweens of position,
// local position, scale and rotation. A tween is a script on its object that takes the value from
// where it is to the target over the time (scaled) and ends exactly on it; a new tween of the same
// kind on that object replaces the old one.
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class iTween : MonoBehaviour {
    enum Kind { Move, Scale, Rotate }

    static readonly List<iTween> running = new List<iTween>();
    Kind _kind;
    bool _isLocal;
    Vector3 _from, _to;
    float _time, _elapsed;

    /// <summary>Name, value, name, value, ...</summary>
    public static Hashtable Hash(params object[] args) {
        var hash = new Hashtable();
        for (int i = 0; i + 1 < args.Length; i += 2) hash[args[i]] = args[i + 1];
        return hash;
    }

    public static void MoveTo(GameObject target, Hashtable args) =>
        Launch(target, Kind.Move, (Vector3)args["position"], (float)args["time"], args["isLocal"] is true);
    public static void MoveTo(GameObject target, Vector3 position, float time) => Launch(target, Kind.Move, position, time, false);
    public static void ScaleTo(GameObject target, Hashtable args) => Launch(target, Kind.Scale, (Vector3)args["scale"], (float)args["time"], true);
    public static void ScaleTo(GameObject target, Vector3 scale, float time) => Launch(target, Kind.Scale, scale, time, true);
    public static void RotateTo(GameObject target, Vector3 rotation, float time) => Launch(target, Kind.Rotate, rotation, time, true);

    /// <summary>Stops every tween where it is.</summary>
    public static void Stop() {
        foreach (iTween tween in running.ToArray()) tween.Finish();
    }

    static void Launch(GameObject target, Kind kind, Vector3 to, float time, bool isLocal) {
        foreach (iTween old in target.GetComponents<iTween>()) {
            if (old._kind == kind) old.Finish();
        }
        iTween tween = target.AddComponent<iTween>();
        tween._kind = kind;
        tween._isLocal = isLocal;
        tween._to = to;
        tween._time = time;
        tween._from = tween.Value;
        running.Add(tween);
    }

    Vector3 Value {
        get => _kind == Kind.Scale ? transform.localScale : _kind == Kind.Rotate ? transform.eulerAngles
            : _isLocal ? transform.localPosition : transform.position;
        set {
            if (_kind == Kind.Scale) transform.localScale = value;
            else if (_kind == Kind.Rotate) transform.eulerAngles = value;
            else if (_isLocal) transform.localPosition = value;
            else transform.position = value;
        }
    }

    void Update() {
        _elapsed += Time.deltaTime;
        float t = _time > 0f && _elapsed < _time ? _elapsed / _time : 1f;
        Value = Vector3.Lerp(_from, _to, t);
        if (t >= 1f) Finish();
    }

    void Finish() {
        running.Remove(this);
        DestroyImmediate(this);
    }
}
