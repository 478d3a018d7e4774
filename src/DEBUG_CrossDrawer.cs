/*
 * Debug drawing helpers reached through one static instance: a hue that cycles over time in
 * Update, randomly jittered three-dimensional crosses drawn with Debug.DrawLine, an evenly spaced
 * hue palette and a position-to-color mapping. The first instance to wake becomes Instance. Later
 * instances only log a warning, so callers going through Instance always get the first object's
 * rainbow color.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class DEBUG_CrossDrawer : MonoBehaviour
{
    [HideInInspector]public static DEBUG_CrossDrawer Instance;

    [HideInInspector] public Color timedRainbowColor;
    /// <summary>
    /// Seconds for one full trip round the hue wheel; for example 2 puts progress at 0.5 after one
    /// second.
    /// </summary>
    [SerializeField] private float timedRainbowCycleLength;
    private float timedRainbowCycleProgress;

    private void Awake()
    {
        if (Instance == null)
        {
            Instance = this;
        }
        else
        {
            Debug.LogWarning("More than one Cross Drawer");
        }
    }

    private void Update()
    {
        timedRainbowCycleProgress += Time.deltaTime / timedRainbowCycleLength;
        // Wraps by subtracting 1 rather than resetting to 0, so the overshoot carries over: 0.98
        // plus 0.05 becomes 0.03.
        if (timedRainbowCycleProgress >= 1f)
        {
            timedRainbowCycleProgress -= 1f;
        }
        timedRainbowColor = Color.HSVToRGB(timedRainbowCycleProgress, 1f, 1f);
    }

    /// <summary>
    /// Each axis gets a uniform offset within plus or minus relativeRandomFactor times length; with
    /// the defaults of 0.1 and 0.1 the center moves up to 0.01 per axis, so repeated crosses at one
    /// point do not sit exactly on top of each other.
    /// </summary>
    public void DEBUG_DrawVariablePointCross(Vector3 position, Color color, bool plusNotCross = false, float relativeRandomFactor = .1f, float length = .1f, float duration = 10f)
    {
        Vector3 internalPosition = position + new Vector3
        {
            x = UnityEngine.Random.Range(-(relativeRandomFactor * length), (relativeRandomFactor * length)),
            y = UnityEngine.Random.Range(-(relativeRandomFactor * length), (relativeRandomFactor * length)),
            z = UnityEngine.Random.Range(-(relativeRandomFactor * length), (relativeRandomFactor * length))
        };

        // The plus form draws three axis-aligned segments, each 2·length long; the other form
        // draws the four diagonals of a cube whose half-size is length.
        if (plusNotCross)
        {
            Debug.DrawLine(new Vector3(internalPosition.x - length, internalPosition.y, internalPosition.z),
                new Vector3(internalPosition.x + length, internalPosition.y, internalPosition.z), color, duration);
            Debug.DrawLine(new Vector3(internalPosition.x, internalPosition.y - length, internalPosition.z),
                new Vector3(internalPosition.x, internalPosition.y + length, internalPosition.z), color, duration);
            Debug.DrawLine(new Vector3(internalPosition.x, internalPosition.y, internalPosition.z - length),
                new Vector3(internalPosition.x, internalPosition.y, internalPosition.z + length), color, duration);
        }
        else
        {
            Debug.DrawLine(new Vector3(internalPosition.x - length, internalPosition.y - length, internalPosition.z - length),
                new Vector3(internalPosition.x + length, internalPosition.y + length, internalPosition.z + length), color, duration);
            Debug.DrawLine(new Vector3(internalPosition.x + length, internalPosition.y - length, internalPosition.z - length),
                new Vector3(internalPosition.x - length, internalPosition.y + length, internalPosition.z + length), color, duration);
            Debug.DrawLine(new Vector3(internalPosition.x - length, internalPosition.y - length, internalPosition.z + length),
                new Vector3(internalPosition.x + length, internalPosition.y + length, internalPosition.z - length), color, duration);
            Debug.DrawLine(new Vector3(internalPosition.x + length, internalPosition.y - length, internalPosition.z + length),
                new Vector3(internalPosition.x - length, internalPosition.y + length, internalPosition.z - length), color, duration);
        }
    }
    

    /// <summary>
    /// Entry i gets hue i/desiredLength, so hues run from 0 up to but not including 1, and red is
    /// not repeated at the end; a length of zero or less gives an empty list.
    /// </summary>
    public List<Color> RainbowColorPalette(int desiredLength)
    {
        List<Color> colorPalette = new List<Color>();
        for (int i = 0; i < desiredLength; i++)
        {
            colorPalette.Add(Color.HSVToRGB((float)i / desiredLength, 1f, 1f));
        }

        return colorPalette;
    }

    /// <summary>
    /// Each channel is the position divided by the matching maximum, so halfway gives 0.5; values
    /// outside 0..maximum are passed on without clamping.
    /// </summary>
    public Color DEBUG_ConvertVectorToColor(Vector3 currentPosition, Vector3 maximumPosition, float alpha = 1f)
    {
        return new Color
        {
            r = currentPosition.x / maximumPosition.x,
            g = currentPosition.y / maximumPosition.y,
            b = currentPosition.z / maximumPosition.z,
            a = alpha
        };
    }
}
