using UnityEngine;

public class Mathfx {
    // ease in and out between start and end
    public static float Hermite(float start, float end, float value) {
        // Smoothstep 3v² - 2v³: a value of 0.25 gives 0.15625 of the way.
        return Mathf.Lerp(start, end, value * value * (3.0f - 2.0f * value));
    }
}
