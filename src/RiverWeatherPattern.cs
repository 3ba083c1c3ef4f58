/*
 * Gives fog, wind force, wind direction and a wind warning as pure functions of level and distance
 * flown, repeating every 360 distance units, so every caller sees the same schedule.
 */
using UnityEngine;

namespace RiverStrike
{
    // Shared deterministic weather schedule by distance flown.
    public static class RiverWeatherPattern
    {
        public static float Fog(int level, float distance)
        {
            // Fog starts above level 30 from distance 180. Within each cycle it ramps up over
            // 0..60, fades over 130..200, and is zero for the rest. Its strength is .45 up to
            // level 60, .65 up to level 80, and 1 above that.
            if (level <= 30 || distance < 180) return 0;
            float q = Mathf.Repeat(distance - 180, 360);
            return Mathf.SmoothStep(0, 1, Mathf.Clamp01(q / 60)) *
                   (1 - Mathf.SmoothStep(0, 1, Mathf.Clamp01((q - 130) / 70))) *
                   (level <= 60 ? .45f : level <= 80 ? .65f : 1);
        }
        public static float Wind(int level, float distance)
        {
            // Wind starts above level 60 from distance 240. The pulse rises over 0..60 and falls
            // over 120..180, with a peak force of 1.8 up to level 80 and 3.2 above.
            if (level <= 60 || distance < 240) return 0;
            float q = Mathf.Repeat(distance - 240, 360),
                  pulse = Mathf.SmoothStep(0, 1, Mathf.Clamp01(q / 60)) *
                          (1 - Mathf.SmoothStep(0, 1, Mathf.Clamp01((q - 120) / 60)));
            // Forecast: sign of the force. Runtime direction changes only in calm air.
            return Direction(level, distance) * pulse * (level <= 80 ? 1.8f : 3.2f);
        }
        public static int Direction(int level, float distance)
        {
            // The cycle index goes up every 360 units, so the direction flips each cycle; even
            // levels start at +1.
            int turn = Mathf.FloorToInt(Mathf.Max(0, distance - 240) / 360);
            return (level + turn) % 2 == 0 ? 1 : -1;
        }
        public static bool Warning(int level, float distance, float speed)
        {
            // The warning is true during the last speed*2.5 units before a wind cycle starts. At
            // speed 20 that is the final 50 units, and before the first cycle it runs from just
            // after 190 up to 240.
            if (level <= 60 || distance < 240 - speed * 2.5f) return false;
            return Mathf.Repeat(distance - 240, 360) > 360 - speed * 2.5f;
        }
    }
}
