/*
 * Stamps a watermark image onto a screenshot texture, blending each watermark pixel over the
 * matching pixel of the screenshot. Nothing changes unless Constants.WATERMARK_ENABLED is set, and
 * the same texture object is returned after being edited in place.
 */
using System;

using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;
using UnityEngine.UI;

using Vuforia;

using System.Runtime.CompilerServices;
using Object = UnityEngine.Object;

namespace belvevik
{
    public class ScreenShotProvider : MonoBehaviour
    {


        public static Texture2D AddWatermark(Texture2D background)
        {

            if (Constants.WATERMARK_ENABLED)
            {
                var foreground = Resources.Load("Common/watermark") as Texture2D;
                // Both loops start at zero, so the watermark sits at Unity's pixel origin, the
                // bottom-left corner.
                int width = 0, height = 0;
                for (int x = width; x < foreground.width; x++)
                {
                    for (int y = height; y < foreground.height; y++)
                    {
                        var color = background.GetPixel(x, y);
                        var wcolor = foreground.GetPixel(x, y);
                        // The watermark alpha is the blend weight: at alpha 0.25 the pixel is 75%
                        // screenshot and 25% watermark.
                        var finalColor = Color.Lerp(color, wcolor, wcolor.a);
                        background.SetPixel(x, y, finalColor);

                    }
                }

            }
            return background;
        }

    }

}
