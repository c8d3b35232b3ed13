// Stand-in for the iTween tweening asset: each call tweens its target over its time through the frame loop (move, scale, rotate, punch, shake, colour, fade, value), then sends oncomplete.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public class iTween : MonoBehaviour
{
	/// <summary>
	/// Only these eases exist here; the real iTween has more, such as easeInQuad, easeOutQuad and
	/// easeInOutExpo, and an easetype name outside this list makes Ease throw through Enum.Parse.
	/// </summary>
	public enum EaseType { linear, spring, easeInSine, easeOutSine, easeInOutSine, easeInOutQuad, easeInCubic, easeOutCubic, easeInOutCubic, easeInQuint, easeOutExpo, easeOutCirc, easeInOutCirc, easeInBack, easeOutBack, easeInOutBack, easeOutBounce, easeInOutElastic }
	public enum LoopType { none, loop, pingPong }

	// The arguments of every running tween.
	public static List<Hashtable> tweens = new List<Hashtable>();

	Hashtable args;
	string type, method;
	float delay, elapsed;
	public float time;
	bool started, stopped;
	Func<Vector3> get;
	Action<Vector3> set;
	Vector3 from, to;
	Color colorFrom, colorTo;
	object valueFrom, valueTo;

	public static Hashtable Hash(params object[] pairs)
	{
		var table = new Hashtable();
		// An odd trailing argument is silently dropped here; the real Hash logs an error and
		// returns null.
		for (int i = 0; i + 1 < pairs.Length; i += 2) table[pairs[i]] = pairs[i + 1];
		return table;
	}

	public static void MoveTo(GameObject target, Hashtable args) { Launch(target, args, "move", "to", false); }
	public static void MoveTo(GameObject target, Vector3 position, float time) { MoveTo(target, Hash("position", position, "time", time)); }
	public static void MoveFrom(GameObject target, Hashtable args) { Launch(target, args, "move", "to", true); }
	public static void MoveFrom(GameObject target, Vector3 position, float time) { MoveFrom(target, Hash("position", position, "time", time)); }
	public static void MoveAdd(GameObject target, Hashtable args) { Launch(target, args, "move", "add", false); }
	public static void ScaleTo(GameObject target, Hashtable args) { Launch(target, args, "scale", "to", false); }
	public static void ScaleTo(GameObject target, Vector3 scale, float time) { ScaleTo(target, Hash("scale", scale, "time", time)); }
	public static void ScaleFrom(GameObject target, Hashtable args) { Launch(target, args, "scale", "to", true); }
	public static void ScaleFrom(GameObject target, Vector3 scale, float time) { ScaleFrom(target, Hash("scale", scale, "time", time)); }
	public static void RotateTo(GameObject target, Hashtable args) { Launch(target, args, "rotate", "to", false); }
	public static void RotateAdd(GameObject target, Hashtable args) { Launch(target, args, "rotate", "add", false); }
	public static void RotateBy(GameObject target, Hashtable args) { Launch(target, args, "rotate", "by", false); }
	public static void PunchScale(GameObject target, Hashtable args) { Launch(target, args, "punch", "scale", false); }
	public static void PunchScale(GameObject target, Vector3 amount, float time) { PunchScale(target, Hash("amount", amount, "time", time)); }
	public static void PunchPosition(GameObject target, Hashtable args) { Launch(target, args, "punch", "position", false); }
	public static void PunchRotation(GameObject target, Hashtable args) { Launch(target, args, "punch", "rotation", false); }
	public static void ShakeScale(GameObject target, Hashtable args) { Launch(target, args, "shake", "scale", false); }
	public static void ColorTo(GameObject target, Hashtable args) { Launch(target, args, "color", "to", false); }
	public static void ColorFrom(GameObject target, Hashtable args) { Launch(target, args, "color", "to", true); }
	public static void FadeTo(GameObject target, Hashtable args) { Launch(target, args, "color", "to", false); }
	public static void FadeFrom(GameObject target, float alpha, float time) { Launch(target, Hash("alpha", alpha, "time", time), "color", "to", true); }
	public static void ValueTo(GameObject target, Hashtable args) { Launch(target, args, "value", "to", false); }

	public static void Stop(GameObject target) { Kill(target, t => true); }
	public static void Stop(GameObject target, string type) { Kill(target, t => (t.type + t.method).StartsWith(type)); }
	public static void StopByName(GameObject target, string name) { Kill(target, t => name.Equals(t.args["name"])); }
	public static int Count(GameObject target) { return target.GetComponents<iTween>().Count(t => !t.stopped); }

	static void Kill(GameObject target, Func<iTween, bool> which)
	{
		foreach (var tween in target.GetComponents<iTween>().Where(t => !t.stopped && which(t))) tween.Dispose();
	}

	static void Launch(GameObject target, Hashtable callerArgs, string type, string method, bool fromCall)
	{
		// Keys are read in lower case, numbers as floats; the caller's table is left as it was.
		var args = new Hashtable();
		foreach (DictionaryEntry e in callerArgs)
			args[((string)e.Key).ToLowerInvariant()] = e.Value is int || e.Value is double ? Convert.ToSingle(e.Value) : e.Value;
		var tween = target.AddComponent<iTween>();
		tween.args = args;
		tween.type = type;
		tween.method = method;
		tween.time = args.ContainsKey("time") ? (float)args["time"] : 1f;
		tween.delay = args.ContainsKey("delay") ? (float)args["delay"] : 0f;
		tweens.Add(args);
		if (!fromCall) return;
		// A From call puts the target at the given state now and tweens it back to where it was.
		tween.Begin();
		var state = (tween.from, tween.to, tween.colorFrom, tween.colorTo);
		(tween.to, tween.from, tween.colorTo, tween.colorFrom) = state;
		tween.Apply(0f, 0f);
	}

	bool Flag(string key) { return args.ContainsKey(key) && (bool)args[key]; }

	Vector3 VectorArg(Vector3 basis, string key)
	{
		Vector3 v = args[key] is Vector2 v2 ? (Vector3)v2 : args[key] is Vector3 v3 ? v3 : basis;
		if (args.ContainsKey("x")) v.x = (float)args["x"];
		if (args.ContainsKey("y")) v.y = (float)args["y"];
		if (args.ContainsKey("z")) v.z = (float)args["z"];
		return v;
	}

	void Begin()
	{
		started = true;
		// A tween that starts takes over from a running one of the same kind on the object.
		if (type != "value") Kill(gameObject, t => t != this && t.started && t.type == type && t.method == method);
		Transform t = transform;
		bool local = Flag("islocal") || (method != "to" && !Equals(args["space"], Space.World));
		switch (type)
		{
			case "move":
				if (Flag("isrect")) { var rect = (RectTransform)t; get = () => rect.anchoredPosition; set = v => rect.anchoredPosition = v; }
				else if (local) { get = () => t.localPosition; set = v => t.localPosition = v; }
				else { get = () => t.position; set = v => t.position = v; }
				break;
			case "scale": get = () => t.localScale; set = v => t.localScale = v; break;
			case "rotate":
				if (local) { get = () => t.localEulerAngles; set = v => t.localEulerAngles = v; }
				else { get = () => t.eulerAngles; set = v => t.eulerAngles = v; }
				break;
			case "punch":
			case "shake":
				if (method == "scale") { get = () => t.localScale; set = v => t.localScale = v; }
				else if (method == "position") { get = () => t.localPosition; set = v => t.localPosition = v; }
				else { get = () => t.localEulerAngles; set = v => t.localEulerAngles = v; }
				break;
			case "color":
				colorFrom = colorTo = CurrentColor();
				if (args["color"] is Color c) colorTo = c;
				if (args.ContainsKey("alpha")) colorTo.a = (float)args["alpha"];
				return;
			case "value":
				valueFrom = args["from"];
				valueTo = args["to"];
				return;
		}
		from = to = get();
		if (type == "punch" || type == "shake") to = VectorArg(Vector3.zero, "amount");
		else if (method == "add") to = from + VectorArg(Vector3.zero, "amount");
		else if (method == "by") to = from + VectorArg(Vector3.zero, "amount") * 360f;
		else if (type == "rotate")
		{
			Vector3 goal = VectorArg(from, "rotation");
			to = from + new Vector3(Mathf.DeltaAngle(from.x, goal.x), Mathf.DeltaAngle(from.y, goal.y), Mathf.DeltaAngle(from.z, goal.z));
		}
		else to = VectorArg(from, type == "move" ? "position" : "scale");
	}

	void Update()
	{
		float dt = Flag("ignoretimescale") ? Time.unscaledDeltaTime : Time.deltaTime;
		if (delay > 0f) { delay -= dt; return; }
		// No onstart message is sent when the tween begins here, unlike the real iTween, which
		// sends one.
		if (!started) Begin();
		elapsed += dt;
		float p = time <= 0f ? 1f : Mathf.Clamp01(elapsed / time);
		float e = Ease(args["easetype"] ?? EaseType.easeOutExpo, p);
		Apply(p, e);
		// Tweens other than ValueTo send null here; the real iTween sends the caller's
		// onupdateparams.
		if (args["onupdate"] is string onUpdate) Target("onupdatetarget").SendMessage(onUpdate, type == "value" ? Value(e) : null, SendMessageOptions.DontRequireReceiver);
		if (p < 1f) return;
		var loop = args["looptype"] is LoopType l ? l : LoopType.none;
		if (loop == LoopType.none) Dispose();
		else
		{
			elapsed = 0f;
			if (loop == LoopType.pingPong && type != "punch" && type != "shake")
			{
				var state = (from, to, colorFrom, colorTo, valueFrom, valueTo);
				(to, from, colorTo, colorFrom, valueTo, valueFrom) = state;
			}
		}
		if (args["oncomplete"] is string onComplete) Target("oncompletetarget").SendMessage(onComplete, args["oncompleteparams"], SendMessageOptions.DontRequireReceiver);
	}

	GameObject Target(string key) { return args[key] as GameObject ?? gameObject; }

	void Apply(float p, float e)
	{
		switch (type)
		{
			case "value": return;
			case "color": SetColor(colorFrom + (colorTo - colorFrom) * e); return;
			case "punch": set(from + to * (p >= 1f ? 0f : Mathf.Sin(p * Mathf.PI * 4f) * (1f - p))); return;
			case "shake":
				set(from + Vector3.Scale(to, new Vector3(UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f), UnityEngine.Random.Range(-1f, 1f))) * (1f - p));
				return;
			default: set(from + (to - from) * e); return;
		}
	}

	object Value(float e)
	{
		switch (valueFrom)
		{
			case float f: return f + ((float)valueTo - f) * e;
			case Vector2 v2: return v2 + ((Vector2)valueTo - v2) * e;
			case Vector3 v3: return v3 + ((Vector3)valueTo - v3) * e;
			case Color c: return c + ((Color)valueTo - c) * e;
			// Other kinds, such as a Rect, jump straight to their end value here; the real ValueTo
			// tweens a Rect as well.
			default: return valueTo;
		}
	}

	IEnumerable<Graphic> Graphics() { return Flag("includechildren") || !args.ContainsKey("includechildren") ? GetComponentsInChildren<Graphic>() : GetComponents<Graphic>(); }
	IEnumerable<Renderer> Renderers() { return Flag("includechildren") || !args.ContainsKey("includechildren") ? GetComponentsInChildren<Renderer>() : GetComponents<Renderer>(); }

	Color CurrentColor()
	{
		var graphic = Graphics().FirstOrDefault();
		if (graphic != null) return graphic.color;
		var renderer = Renderers().FirstOrDefault();
		return renderer != null ? renderer.material.color : Color.white;
	}

	void SetColor(Color color)
	{
		foreach (var graphic in Graphics()) graphic.color = color;
		foreach (var renderer in Renderers()) renderer.material.color = color;
	}

	void OnDestroy() { tweens.Remove(args); }

	void Dispose()
	{
		stopped = true;
		enabled = false;
		tweens.Remove(args);
		Destroy(this);
	}

	static float Ease(object easeType, float p)
	{
		var ease = easeType is string name ? (EaseType)Enum.Parse(typeof(EaseType), name, true) : (EaseType)easeType;
		const float c1 = 1.70158f, c2 = c1 * 1.525f, c3 = c1 + 1f, c5 = 2f * Mathf.PI / 4.5f;
		switch (ease)
		{
			case EaseType.linear: return p;
			// This spring is a damped cosine of its own, not the real iTween spring curve; it
			// still gives 0 at p = 0 and 1 at p = 1.
			case EaseType.spring: return 1f - Mathf.Cos(p * Mathf.PI * 2.5f) * (1f - p) * (1f - p);
			case EaseType.easeInSine: return 1f - Mathf.Cos(p * Mathf.PI / 2f);
			case EaseType.easeOutSine: return Mathf.Sin(p * Mathf.PI / 2f);
			case EaseType.easeInOutSine: return (1f - Mathf.Cos(p * Mathf.PI)) / 2f;
			case EaseType.easeInOutQuad: return p < 0.5f ? 2f * p * p : 1f - Mathf.Pow(2f - 2f * p, 2f) / 2f;
			case EaseType.easeInCubic: return p * p * p;
			case EaseType.easeOutCubic: return 1f - Mathf.Pow(1f - p, 3f);
			case EaseType.easeInOutCubic: return p < 0.5f ? 4f * p * p * p : 1f - Mathf.Pow(2f - 2f * p, 3f) / 2f;
			case EaseType.easeInQuint: return Mathf.Pow(p, 5f);
			case EaseType.easeOutExpo: return p >= 1f ? 1f : 1f - Mathf.Pow(2f, -10f * p);
			case EaseType.easeOutCirc: return Mathf.Sqrt(1f - (p - 1f) * (p - 1f));
			case EaseType.easeInOutCirc: return p < 0.5f ? (1f - Mathf.Sqrt(1f - 4f * p * p)) / 2f : (Mathf.Sqrt(1f - Mathf.Pow(2f - 2f * p, 2f)) + 1f) / 2f;
			case EaseType.easeInBack: return c3 * p * p * p - c1 * p * p;
			case EaseType.easeOutBack: return 1f + c3 * Mathf.Pow(p - 1f, 3f) + c1 * Mathf.Pow(p - 1f, 2f);
			case EaseType.easeInOutBack:
				return p < 0.5f ? 2f * p * p * ((c2 + 1f) * 2f * p - c2) : (Mathf.Pow(2f * p - 2f, 2f) * ((c2 + 1f) * (2f * p - 2f) + c2) + 2f) / 2f;
			case EaseType.easeOutBounce:
				if (p < 1f / 2.75f) return 7.5625f * p * p;
				if (p < 2f / 2.75f) { p -= 1.5f / 2.75f; return 7.5625f * p * p + 0.75f; }
				if (p < 2.5f / 2.75f) { p -= 2.25f / 2.75f; return 7.5625f * p * p + 0.9375f; }
				p -= 2.625f / 2.75f;
				return 7.5625f * p * p + 0.984375f;
			default: // easeInOutElastic
				if (p <= 0f || p >= 1f) return p;
				return p < 0.5f ? -Mathf.Pow(2f, 20f * p - 10f) * Mathf.Sin((20f * p - 11.125f) * c5) / 2f
					: Mathf.Pow(2f, -20f * p + 10f) * Mathf.Sin((20f * p - 11.125f) * c5) / 2f + 1f;
		}
	}
}
