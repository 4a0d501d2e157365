/*
 * Turns a hair color asset name into a display Color by substring matching. The lowercased name is
 * checked first for the two-digit codes 01 through 36 and then for five color words, and the first
 * hit returns a fixed RGB triple built with Utils.ColorInt. A name that matches nothing is logged
 * as a warning and gets the same value as the white entry.
 */
using UnityEngine;

public class HairColor
{
    /// <summary>
    /// Needs a non-null name, since ToLower is called on it before any check. Lowercasing only
    /// matters for the color words, because digits are unaffected. Matching uses Contains, not
    /// equality, so the code may sit anywhere in the name, as in "Hair_07_b".
    /// </summary>
    public static Color NameToColor(string colorName)
    {
        colorName = colorName.ToLower();

        // The chain returns on the first substring match, so order decides ties. "hair_red_03"
        // hits "03" and never reaches "red". A name holding several codes, such as "c_110",
        // matches the earliest branch that fits ("10"), not the one its final digits suggest.
        if (colorName.Contains("01"))
        {
            return Utils.ColorInt(66, 60, 50);
        }
        else if (colorName.Contains("02"))
        {
            return Utils.ColorInt(225, 212, 178);
        }
        else if (colorName.Contains("03"))
        {
            return Utils.ColorInt(214, 190, 154);
        }
        else if (colorName.Contains("04"))
        {
            return Utils.ColorInt(164, 152, 126);
        }
        else if (colorName.Contains("05"))
        {
            return Utils.ColorInt(101, 85, 60);
        }
        else if (colorName.Contains("06"))
        {
            return Utils.ColorInt(93, 69, 43);
        }
        else if (colorName.Contains("07"))
        {
            return Utils.ColorInt(179, 135, 90);
        }
        else if (colorName.Contains("08"))
        {
            return Utils.ColorInt(229, 186, 133);
        } 
        else if (colorName.Contains("09"))
        {
            return Utils.ColorInt(189, 104, 84);
        }
        else if (colorName.Contains("10"))
        {
            return Utils.ColorInt(90, 97, 105);
        }
        else if (colorName.Contains("11"))
        {
            return Utils.ColorInt(101, 116, 85);
        }
        else if (colorName.Contains("12"))
        {
            return Utils.ColorInt(75, 72, 63);
        }
        else if (colorName.Contains("13"))
        {
            return Utils.ColorInt(222, 214, 201);
        }
        else if (colorName.Contains("14"))
        {
            return Utils.ColorInt(219, 169, 194);
        }
        else if (colorName.Contains("15"))
        {
            return Utils.ColorInt(191, 158, 169);
        }
        else if (colorName.Contains("16"))
        {
            return Utils.ColorInt(166, 154, 154);
        }
        else if (colorName.Contains("17"))
        {
            return Utils.ColorInt(144, 115, 99);
        }
        else if (colorName.Contains("18"))
        {
            return Utils.ColorInt(61, 42, 48);
        }
        else if (colorName.Contains("19"))
        {
            return Utils.ColorInt(69, 63, 63);
        }
        else if (colorName.Contains("20"))
        {
            return Utils.ColorInt(155, 183, 169);
        }
        else if (colorName.Contains("21"))
        {
            return Utils.ColorInt(150, 192, 142);
        }
        else if (colorName.Contains("22"))
        {
            return Utils.ColorInt(204, 153, 108);
        }
        else if (colorName.Contains("23"))
        {
            return Utils.ColorInt(159, 130, 174);
        }
        else if (colorName.Contains("24"))
        {
            return Utils.ColorInt(129, 94, 100);
        }
        else if (colorName.Contains("25"))
        {
            return Utils.ColorInt(167, 98, 101);
        }
        else if (colorName.Contains("26"))
        {
            return Utils.ColorInt(169, 211, 161);
        }
        else if (colorName.Contains("27"))
        {
            return Utils.ColorInt(171, 152, 171);
        }
        else if (colorName.Contains("28"))
        {
            return Utils.ColorInt(195, 227, 226);
        }
        else if (colorName.Contains("29"))
        {
            return Utils.ColorInt(189, 192, 171);
        }
        else if (colorName.Contains("30"))
        {
            return Utils.ColorInt(144, 174, 122);
        }
        else if (colorName.Contains("31"))
        {
            return Utils.ColorInt(58, 75, 65);
        }
        else if (colorName.Contains("32"))
        {
            return Utils.ColorInt(45, 33, 40);
        }
        else if (colorName.Contains("33"))
        {
            return Utils.ColorInt(38, 35, 44);
        }
        else if (colorName.Contains("34"))
        {
            return Utils.ColorInt(44, 45, 47);
        }
        else if (colorName.Contains("35"))
        {
            return Utils.ColorInt(219, 136, 146);
        }
        else if (colorName.Contains("36"))
        {
            return Utils.ColorInt(223, 190, 27);
        }
        else if (colorName.Contains("white"))
        {
            return Utils.ColorInt(160, 160, 160);
        }
        else if (colorName.Contains("yellow"))
        {
            return Utils.ColorInt(130, 110, 10);
        }
        else if (colorName.Contains("red"))
        {
            return Utils.ColorInt(100, 25, 25);
        }
        else if (colorName.Contains("green"))
        {
            return Utils.ColorInt(10, 65, 5);
        }
        else if (colorName.Contains("blue"))
        {
            return Utils.ColorInt(15, 40, 70);
        }
        // This is the fallback for unmatched names, an empty string included. The warning records
        // the lowercased name, and the returned value equals the white entry's.
        TELSAVAN.LogWarning("haircolor = " + colorName);
        return Utils.ColorInt(160, 160, 160);
    }
}
