/*
 * Draws an IMGUI "return to river" label, with a pointing arrow, next to the projected shore
 * point. Draw gets the shore and river-centre points from the game, projects them through the
 * flight camera and converts to GUI space. It then places the label with LabelRect and draws a
 * dark backdrop, the text, and an outlined arrow. It uses immediate-mode GUI calls, so it runs
 * inside an OnGUI pass.
 */
using UnityEngine;

namespace RiverStrike
{
    // Keeps a screen-space direction cue beside the aircraft.
    public sealed class RiverFlightCue
    {
        /// <summary>
        /// The style is created lazily on the first Draw, and its font size is reset on every call.
        /// </summary>
        GUIStyle text;
        // Longest legible label without creating a banner. It is tried below the
        // aircraft first and moved above it when it would cover a control.
        public static Rect LabelRect(Vector2 aircraft, Rect bounds, float size,
                                     Rect left, Rect right, Rect bomb)
        {
            // At size 1 the label is 156 by 24, no wider than the bounds, and starts 32 below the
            // aircraft, clamped horizontally inside the bounds.
            float width = Mathf.Min(156f * size, bounds.width), height = 24f * size;
            Rect label = new Rect(Mathf.Clamp(aircraft.x - width * .5f,
                bounds.xMin, bounds.xMax - width), aircraft.y + 32f * size, width, height);
            if (label.Overlaps(left) || label.Overlaps(right) || label.Overlaps(bomb) ||
                label.yMax > bounds.yMax)
                label.y = aircraft.y - 58f * size;
            // The Max keeps the clamp range valid when the bounds are shorter than the label.
            label.y = Mathf.Clamp(label.y, bounds.yMin, Mathf.Max(bounds.yMin, bounds.yMax - height));
            // Each obstacle is checked in turn, and any overlap moves the label above that
            // obstacle.
            Avoid(ref label, left, bounds, size);
            Avoid(ref label, right, bounds, size);
            Avoid(ref label, bomb, bounds, size);
            return label;
        }
        static void Avoid(ref Rect label, Rect obstacle, Rect bounds, float size)
        {
            // The label is placed 6*size above the obstacle's top edge, but not above the top of
            // the bounds.
            if (label.Overlaps(obstacle))
                label.y = Mathf.Max(bounds.yMin, obstacle.yMin - label.height - 6f * size);
        }
        public void Draw(RiverGame game, Rect bounds, float size,
                         Rect left = default, Rect right = default, Rect bomb = default)
        {
            Vector3 shore, riverCenter;
            if (!game.TryGetShoreCue(out shore, out riverCenter)) return;
            Vector3 screen = game.flightCamera.WorldToScreenPoint(shore);
            // A z of zero or less means the shore point is behind the camera, so nothing is drawn.
            if (screen.z <= 0) return;
            // Screen y runs bottom-up while GUI y runs top-down, so y is flipped before undoing
            // any GUI scaling.
            Vector2 point = GUI.matrix.inverse.MultiplyPoint3x4(
                new Vector3(screen.x, Screen.height - screen.y, 0));
            // The arrow points left (-1) when the river centre is left of the shore point on
            // screen, otherwise right.
            float direction = game.flightCamera.WorldToScreenPoint(riverCenter).x < screen.x ? -1 : 1;
            Rect labelArea = LabelRect(point, bounds, size, left, right, bomb);
            if (text == null)
                text = new GUIStyle
                {
                    font = Resources.GetBuiltinResource<Font>("LegacyRuntime.ttf"),
                    alignment = TextAnchor.MiddleCenter,
                    wordWrap = false
                };
            text.fontSize = Mathf.RoundToInt(11 * size);
            text.fontStyle = FontStyle.Bold;
            Color color = game.ReturningToRiver
                ? new Color(.40f, .94f, .83f)
                : new Color(1, .79f, .37f);
            string label = game.ReturningToRiver
                ? game.L("ROTAYA DÖNÜYOR", "RETURN ASSIST")
                : game.L("NEHRE DÖN", "RETURN TO RIVER");
            Color baseColor = GUI.color;
            GUI.color = new Color(.015f, .035f, .045f, .78f);
            GUI.DrawTexture(labelArea, Texture2D.whiteTexture);
            GUI.color = Color.white;
            text.normal.textColor = color;
            // The text is inset 20*size on each side to leave room for the arrow.
            GUI.Label(new Rect(labelArea.x + 20f * size, labelArea.y, labelArea.width - 40f * size, labelArea.height),
                      label, text);
            Vector2 arrowCenter = new Vector2(labelArea.center.x + direction * (labelArea.width * .5f - 11f * size),
                                              labelArea.center.y);
            // The dark arrow is drawn first at 1.25 times the size, so it shows as an outline
            // around the coloured one.
            Arrow(arrowCenter, direction, size + size * .25f, new Color(.01f, .025f, .03f, .95f));
            Arrow(arrowCenter, direction, size, color);
            GUI.color = baseColor;
        }
        /// <summary>
        /// Draws a chevron from seven pairs of squares. Square i steps back from the tip by i*size
        /// and spreads by i*size above and below. With direction 1 and size 1, the tip is at x+4
        /// and the outer pair is at x-2, ±6.
        /// </summary>
        static void Arrow(Vector2 center, float direction, float size, Color color)
        {
            GUI.color = color;
            for (int i = 0; i < 7; i++)
            {
                float x = center.x + direction * (4 - i) * size;
                GUI.DrawTexture(new Rect(x - size, center.y - i * size - size, 2f * size, 2f * size),
                                Texture2D.whiteTexture);
                GUI.DrawTexture(new Rect(x - size, center.y + i * size - size, 2f * size, 2f * size),
                                Texture2D.whiteTexture);
            }
        }
    }
}
