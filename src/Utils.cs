using System;
using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace MyUtils {
    public static class Utils {
        /// <summary>
        /// A version such as "1.2.3" reads as 1.23: the digits after the first dot run on. What can't be
        /// read gives 0.
        /// </summary>
        public static float ToFloat(string version) {
            string[] parts = (version ?? "").Split('.');
            string number = parts[0] + (parts.Length > 1 ? "." + string.Concat(parts.Skip(1)) : "");
            float result;
            return float.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out result) ? result : 0;
        }

        /// <summary>
        /// Milliseconds since 1970-01-01 UTC, as the server's lastModified.
        /// </summary>
        public static double GetMilliseconds(DateTime dateTime) {
            return (dateTime - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
        }

        public static void OpenLink(string url) {
            Application.OpenURL(url);
        }

        public static int GetScreenWidth() {
            return Screen.width;
        }

        public static int GetScreenHeight() {
            return Screen.height;
        }

        // Height to width 16:8.
        public static bool Is1608ScreenRatio() {
            return GetScreenHeight() * 8 == GetScreenWidth() * 16;
        }

        // Height to width 4:3.
        public static bool Is0403ScreenRatio() {
            return GetScreenHeight() * 3 == GetScreenWidth() * 4;
        }

        /// <summary>
        /// The canvas's scale on this screen, as its scaler works it out from the reference resolution:
        /// the width's and the height's ratios on a log scale, weighted by match.
        /// </summary>
        public static float GetScale(Vector2 referenceResolution, float match) {
            double logWidth = Math.Log(GetScreenWidth() / referenceResolution.x, 2);
            double logHeight = Math.Log(GetScreenHeight() / referenceResolution.y, 2);
            return (float)Math.Pow(2, logWidth + (logHeight - logWidth) * match);
        }

        /// <summary>
        /// Keeps the image at its texture's aspect ratio; with no texture yet, the ratio is left.
        /// </summary>
        public static void PreserveAspectRatioRawImage(this RawImage image, AspectRatioFitter.AspectMode aspectMode) {
            AspectRatioFitter fitter = image.GetComponent<AspectRatioFitter>();
            if (fitter == null) {
                fitter = image.gameObject.AddComponent<AspectRatioFitter>();
            }
            fitter.aspectMode = aspectMode;
            if (image.texture != null) {
                fitter.aspectRatio = (float)image.texture.width / image.texture.height;
            }
        }
    }
}
