/*
 * Represents a colour as hue in degrees, saturation, lightness and alpha, and converts to and from
 * Unity's Color through FromRGBA and ToRGBA. The implicit operators call those two methods, so
 * either type can be used where the other is expected. ToRGBA rebuilds each channel with Value,
 * sampling one piecewise-linear curve at the hue shifted by +120, 0 and -120 degrees.
 */
using UnityEngine;

public struct HSLColor
{
    public float h;
    public float s;
    public float l;
    public float a;

    public HSLColor(float h, float s, float l, float a)
    {
        this.h = h;
        this.s = s;
        this.l = l;
        this.a = a;
    }

    public HSLColor(float h, float s, float l)
    {
        this.h = h;
        this.s = s;
        this.l = l;
        a = 1f;
    }

    public HSLColor(Color c)
    {
        HSLColor hslColor = FromRGBA(c);
        h = hslColor.h;
        s = hslColor.s;
        l = hslColor.l;
        a = hslColor.a;
    }

    public static HSLColor FromRGBA(Color c)
    {
        float hue;
        float saturation;
        float min = Mathf.Min(Mathf.Min(c.r, c.g), c.b);
        float max = Mathf.Max(Mathf.Max(c.r, c.g), c.b);
        float lightness = (min + max) / 2f;
        // Grey inputs have no defined hue, so hue and saturation are pinned to zero instead of
        // dividing by a zero delta.
        if (min == max)
        {
            saturation = 0f;
            hue = 0f;
        }
        else
        {
            float delta = max - min;
            saturation = lightness <= 0.5f ? delta / (max + min) : delta / (2f - (max + min));
            hue = 0f;
            // On ties red wins over green, then blue. Example: magenta (1,0,1) takes the red
            // branch, hue = (0-1)/1 = -1, times 60 is -60, and Mathf.Repeat wraps it to 300.
            if (c.r == max)
            {
                hue = (c.g - c.b) / delta;
            }
            else if (c.g == max)
            {
                hue = 2f + (c.b - c.r) / delta;
            }
            else if (c.b == max)
            {
                hue = 4f + (c.r - c.g) / delta;
            }
            hue = Mathf.Repeat(hue * 60f, 360f);
        }
        return new HSLColor(hue, saturation, lightness, c.a);
    }

    public Color ToRGBA()
    {
        // q and p are the upper and lower channel levels; pure red with l=0.5 and s=1 gives q=1
        // and p=0, so Value returns 1 for red at hue 120 and 0 for green at 0 and blue at -120
        // (wrapped to 240).
        float q = l <= 0.5f ? l * (1f + s) : l + s - l * s;
        float p = 2f * l - q;
        float r;
        float g;
        float b;
        if (s == 0f)
        {
            r = g = b = l;
        }
        else
        {
            r = Value(p, q, h + 120f);
            g = Value(p, q, h);
            b = Value(p, q, h - 120f);
        }
        return new Color(r, g, b, a);
    }

    private static float Value(float n1, float n2, float hue)
    {
        // Wrapping first lets callers pass hue ± 120 without range checks; the curve rises over
        // 0..60, holds n2 to 180, falls to 240 and holds n1 after.
        hue = Mathf.Repeat(hue, 360f);
        if (hue < 60f)
        {
            return n1 + (n2 - n1) * hue / 60f;
        }
        if (hue < 180f)
        {
            return n2;
        }
        if (hue < 240f)
        {
            return n1 + (n2 - n1) * (240f - hue) / 60f;
        }
        return n1;
    }

    public static implicit operator HSLColor(Color src)
    {
        return FromRGBA(src);
    }

    public static implicit operator Color(HSLColor src)
    {
        return src.ToRGBA();
    }
}
